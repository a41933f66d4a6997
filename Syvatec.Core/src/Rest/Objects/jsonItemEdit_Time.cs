/*
 * Time-of-day edit item rendered by the view's Time method, with bounds of the Time type offered
 * to range validation through IRangeValidator. Time.MinValue and Time.MaxValue mark an unset
 * bound: Clone copies the template's bound into any side still at its marker, and CheckRange is
 * true once either side differs from it.
 */
using System;
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Services.DataStore;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("itemEdit_Time")]
    public class jsonItemEdit_Time : jsonItemEdit, IRangeValidator
    {
        public Time minValue { get; set; } = Time.MinValue;
        public Time maxValue { get; set; } = Time.MaxValue;

        public override void View(IDynamicView view, object parent, object format)
        {
            view.Time(this, parent, format);
        }

        public void Clone(jsonItemEdit_Time other)
        {
            base.Clone(other);

            if (minValue == Time.MinValue)
                minValue = other.minValue;
            if (maxValue == Time.MaxValue)
                maxValue = other.maxValue;
        }

        [JsonIgnore]
        public bool CheckRange => minValue != Time.MinValue || maxValue != Time.MaxValue;

        [JsonIgnore]
        public IComparable MinValue => minValue;

        [JsonIgnore]
        public IComparable MaxValue => maxValue;
    }
}
