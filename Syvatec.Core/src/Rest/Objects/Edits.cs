/*
 * Describes edit items for string and integer fields, which are deserialized by name. Each picks
 * the IDynamicView control that renders it and can fill its settings from another instance through
 * Clone. The string edit holds two SyvatecFilter objects and releases them on Dispose. The integer
 * edit treats Int32.MinValue and Int32.MaxValue as "no bound" markers and exposes them for range
 * validation.
 */
using System;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
    public class jsonItemEdit : jsonSearchable
    {
        public Boolean mask { get; set; }

        public void Clone(jsonItemEdit other)
        {
            base.Clone(other);
            // mask is copied unconditionally, unlike the subclasses, which fill only the settings
            // they lack.
            mask = other.mask;
        }
    }

    [Newtonsoft.Json.JsonObject("itemEdit_String")]
    public class jsonItemEdit_String : jsonItemEdit
    {
        public SyvatecFilter length { get; set; }
        public SyvatecFilter regex { get; set; }
        public String regextext { get; set; }

        bool disposed;

        public override void View(IDynamicView view, Object parent, Object format)
        {
            // Any other component, including null, renders as a single-line text control.
            if (component == "textarea")
            {
                view.TextArea(this, parent, format);
            }
            else
            {
                view.Text(this, parent, format);
            }
        }

        /// <summary>
        /// Fills only the values this instance lacks; filters are copied through
        /// SyvatecFilter.Clone, never shared with the other instance.
        /// </summary>
        public void Clone(jsonItemEdit_String other)
        {       
            base.Clone(other);
            if (String.IsNullOrEmpty(regextext))
                regextext = other.regextext;
            if (length == null && other.length != null)
                length = SyvatecFilter.Clone(other.length);
            if (regex == null && other.regex != null)
                regex = SyvatecFilter.Clone(other.regex);
        }

        protected override void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                // Filters are disposed only on an explicit dispose; on the finalizer path the
                // references are just dropped. The disposed flag stops this block from running
                // twice, but base.Dispose is still called every time.
                if (disposing)
                {
                    length?.Dispose();
                    regex?.Dispose();
                }
                length = null;
                regex = null;
                regextext = null;
                disposed = true;
            }
            base.Dispose(disposing);
        }
    }

    [Newtonsoft.Json.JsonObject("itemEdit_Integer")]
    public class jsonItemEdit_Integer : jsonItemEdit, IRangeValidator
    {

        public int minValue { get; set; } = Int32.MinValue;
        public int maxValue { get; set; } = Int32.MaxValue;

        public override void View(IDynamicView view, Object parent, Object format)
        {
            // The switch has only a default branch, so every component value renders as a number.
            switch (component)
            {
                default:
                    view.Number(this, parent, format);
                    break;
            }
        }

        public void Clone(jsonItemEdit_Integer other)
        {
            base.Clone(other);
            // The extremes mean "unset". With minValue at Int32.MinValue and other.minValue 5,
            // minValue becomes 5, while a maxValue of 10 stays 10.
            if (minValue == Int32.MinValue) minValue = other.minValue;
            if (maxValue == Int32.MaxValue) maxValue = other.maxValue;
        }

        /// <summary>
        /// CheckRange is true once either bound is set, e.g. min 0 with max still at
        /// Int32.MaxValue.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool CheckRange { get { return (minValue != Int32.MinValue || maxValue != Int32.MaxValue); } }
        [Newtonsoft.Json.JsonIgnore]
        public IComparable MinValue { get { return minValue; } }
        [Newtonsoft.Json.JsonIgnore]
        public IComparable MaxValue { get { return maxValue; } }
    }
}
