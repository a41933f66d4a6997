/*
 * Sets a TextView's text color from a bound value as a one-way MvvmCross target named "TextColor".
 * A bool picks the "accent" or "normal" entry from the shared color table, and an MvxColor is
 * converted through its packed ARGB value. Any other value, including null, falls back to
 * "normal".
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.UI;
using Syvatec.Core;

namespace Syvatec.Droid.Bindings
{
    public class TextViewTextColorBinding : MvxAndroidTargetBinding
    {
        /// <summary>
        /// Null when the target is not a TextView.
        /// </summary>
        protected TextView TextView => Target as TextView;

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<TextView>(
                "TextColor", view => new TextViewTextColorBinding(view));
        }

        /// <summary>
        /// A null view is logged, but construction still goes ahead.
        /// </summary>
        public TextViewTextColorBinding(TextView view) : base(view)
        {
            if (view == null)
                LogEx.Error("TextViewTextColorBinding : view is null");
        }

        protected override void SetValueImpl(object target, object value)
        {
            // A bool selects the "accent" color when true and the "normal" color when false from
            // the shared color table.
            if (value is bool)
            {
                ((TextView)target).SetTextColor((Color)App.Colors4Converter[(bool)value ? "accent" : "normal"]);
                return;
            }
            // ARGB packs alpha, red, green and blue into one int, which the Android Color
            // constructor takes in the same layout.
            if (value is MvxColor)
            {
                ((TextView)target).SetTextColor(new Color(((MvxColor)value).ARGB));
                return;
            }
            ((TextView)target).SetTextColor((Color)App.Colors4Converter["normal"]);
            return;
        }

        public override Type TargetType => typeof(Color);
        /// <summary>
        /// One-way, so the view never reports color changes back to the source.
        /// </summary>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
