/*
 * Date-and-time edit item that View passes to the view's DateTime method and that offers its
 * bounds to range validation through IRangeValidator. A bound still at DateTime.MinValue or
 * DateTime.MaxValue counts as unset, so Clone fills it from the template and CheckRange stays
 * false until at least one bound moves off its marker.
 */
using System;
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("itemEdit_DateTime")]
    public class jsonItemEdit_DateTime : jsonItemEdit, IRangeValidator
    {
        public DateTime minValue { get; set; } = DateTime.MinValue;
        public DateTime maxValue { get; set; } = DateTime.MaxValue;


        public override void View(IDynamicView view, object parent, object format)
        {
            view.DateTime(this, parent, format);
        }

        public void Clone(jsonItemEdit_DateTime other)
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
