/*
 * Currency edit item rendered through the view's Number method, supplying decimal bounds to range
 * validation through IRangeValidator. The defaults 2, decimal.MinValue and decimal.MaxValue act as
 * unset markers: Clone replaces any field still holding its default with the template's value, and
 * CheckRange reports true once either bound differs from its marker.
 */
using System;
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using MvvmCross;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("itemEdit_Currency")]
    public class jsonItemEdit_Currency : jsonItemEdit, IRangeValidator
    {
        public int decimals { get; set; } = 2;
        public decimal minValue { get; set; } = decimal.MinValue;
        public decimal maxValue { get; set; } = decimal.MaxValue;

        public override void View(IDynamicView view, object parent, object format)
        {
            view.Number(this, parent, format);
        }

        public void Clone(jsonItemEdit_Currency other)
        {
            base.Clone(other);

            // A local value explicitly set to 2 looks unset, so a template with 4 decimals turns
            // it into 4.
            if (decimals==2)
                decimals = other.decimals;
            if (minValue==decimal.MinValue)
                minValue = other.minValue;
            if (maxValue==decimal.MaxValue)
                maxValue = other.maxValue;
        }

        [JsonIgnore]
        public bool CheckRange => minValue!=decimal.MinValue || maxValue != decimal.MaxValue;

        [JsonIgnore]
        public IComparable MinValue => minValue;

        [JsonIgnore]
        public IComparable MaxValue => maxValue;
    }
}
