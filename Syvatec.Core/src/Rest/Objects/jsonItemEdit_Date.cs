/*
 * Date edit item rendered with the view's Date method, exposing its bounds to range validation
 * through IRangeValidator. DateTime.MinValue and DateTime.MaxValue mark an unset bound: Clone
 * takes the template's bound only where the local one still holds its marker, and CheckRange is
 * true when either bound is set.
 */
using System;
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("itemEdit_Date")]
    public class jsonItemEdit_Date : jsonItemEdit, IRangeValidator
    {
        public DateTime minValue { get; set; } = DateTime.MinValue;
        public DateTime maxValue { get; set; } = DateTime.MaxValue;


        public override void View(IDynamicView view, object parent, object format)
        {
            view.Date(this, parent, format);
        }

        public void Clone(jsonItemEdit_Date other)
        {
            base.Clone(other);

            if (minValue==DateTime.MinValue)
                minValue = other.minValue;
            if (maxValue==DateTime.MaxValue)
                maxValue = other.maxValue;
        }

        [JsonIgnore]
        public bool CheckRange => minValue!=DateTime.MinValue || maxValue != DateTime.MaxValue;

        [JsonIgnore]
        public IComparable MinValue => minValue;

        [JsonIgnore]
        public IComparable MaxValue => maxValue;
    }
}
