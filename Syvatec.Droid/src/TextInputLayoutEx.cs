/*
 * Extends TextInputLayout so the floating label's color follows the field's state. The label
 * switches between a primary color, a grey disabled color and an error color as Enabled and the
 * error text change, and the color is written by reflection into the base class's private field.
 * Model changes arrive through DirectBind, which posts hint, error, visibility, enabled and
 * mandatory updates to the main thread while DynamicController.Sync counts pending ones. Margin
 * layout parameters are reduced by the input padding when assigned.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang.Reflect;
using Syvatec.Core;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using Class = Java.Lang.Class;
using Object = Java.Lang.Object;

namespace Syvatec.Droid
{
    public class TextInputLayoutEx : TextInputLayout, IBindable
    {
        /// <summary>
        /// Builds a ColorStateList with one empty state set, which matches every state, so the
        /// single color always applies. The color is written into TextInputLayout's private
        /// mDefaultTextColor field, and updateLabelState(true) is invoked so the label is redrawn
        /// with it. Any reflection failure is caught and ignored, leaving the label color as it
        /// was.
        /// </summary>
        void SetInputTextLayoutColor(int color)
        {
            try
            {
                int[][] states =
                {
                new int[0]
            };

                var colors = new[] { color };

                ColorStateList csl = new ColorStateList(states, colors);
                Field mDefaultTextColorField = Class.FromType(typeof(TextInputLayout)).GetDeclaredField("mDefaultTextColor");
                mDefaultTextColorField.Accessible = true;
                mDefaultTextColorField.Set(this, csl);
                Method mUpdateLabelState = Class.FromType(typeof(TextInputLayout)).GetDeclaredMethod("updateLabelState", Java.Lang.Boolean.Type);
                mUpdateLabelState.Accessible = true;
                mUpdateLabelState.Invoke(this, true);
                states = null;
                colors = null;
                csl = null;
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

        int _primaryTextColor;
        int _disabledTextColor;
        int _errorTextColor;

        private void GetDefaultTextColor()
        {
            _primaryTextColor = ContextCompat.GetColor(Context, Resource.Color.primary_text_light);
            // The disabled color is mid grey at about half opacity, with alpha 0x80 out of 0xFF.
            _disabledTextColor = (new Color(0x99, 0x99, 0x99, 0x80)).ToArgb();
            _errorTextColor = ContextCompat.GetColor(Context, Resource.Color.red);
        }

        /// <summary>
        /// Colors are loaded before the first SetInputTextLayoutColor call, which reads
        /// _primaryTextColor; error display is switched on for later Error values.
        /// </summary>
        public TextInputLayoutEx(Context context) : base(context)
        {
            ErrorEnabled = true;
            GetDefaultTextColor();
            SetInputTextLayoutColor(_primaryTextColor);
        }

        public TextInputLayoutEx(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ErrorEnabled = true;
            GetDefaultTextColor();
            SetInputTextLayoutColor(_primaryTextColor);
        }

        private bool disposed;

        /// <summary>
        /// Only records disposal; nothing is released here beyond the base call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
            base.Dispose(disposing);
        }

        ~TextInputLayoutEx()
        {
            Dispose(false);
        }

        /// <summary>
        /// Hint animation is turned off for every added child. An EditText that already has text is
        /// attached with its text cleared and gets the text back right after, so the base layout
        /// attaches it while it is empty.
        /// </summary>
        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            HintAnimationEnabled = false;
            if (child is EditText)
            {
                var editText = (EditText)child;
                var hint = editText.Text;
                if (!string.IsNullOrEmpty(hint))
                {
                    editText.Text = string.Empty;
                    base.AddView(child, index, @params);
                    editText.Text = hint;
                    return;
                }
            }
            base.AddView(child, index, @params);
        }        

        /// <summary>
        /// Every case except IsMandatory skips a value equal to the current one unless force is
        /// set. Each posted update increments DynamicController.Sync first and decrements it after
        /// the assignment, even when the assignment throws.
        /// </summary>
        public void DirectBind(EBindingProperties property, object value, bool force = false)
        {
            if (DynamicController.DisableBind)
                return;
            switch (property)
            {
                case EBindingProperties.Title:
                    if (!force && Hint == (string)value)
                        return;
                    DynamicController.Sync++;
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            // The literal string "null" is shown as an empty hint.
                            Hint = (string)value == "null" ? string.Empty : (string)value;
                        }
                        catch { }
                        DynamicController.Sync--;
                    }, null);
                    break;
                case EBindingProperties.Error:
                    // The value must be a string or null for this cast.
                    if (!force && Error == (string)value)
                        return;
                    DynamicController.Sync++;
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            Error = (string)value;
                        }
                        catch { }
                        DynamicController.Sync--;
                    }, null);
                    break;
                case EBindingProperties.Visibility:
                    ViewStates visible = (bool)value ? ViewStates.Visible : ViewStates.Gone;
                    if (!force && Visibility == visible)
                        return;
                    DynamicController.Sync++;
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            Visibility = visible;
                        }
                        catch { }
                        DynamicController.Sync--;
                    }, null);
                    break;
                case EBindingProperties.IsEnabled:
                    if (!force && Enabled == (bool)value)
                        return;
                    DynamicController.Sync++;
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            Enabled = (bool)value;
                        }
                        catch { }
                        DynamicController.Sync--;
                    }, null);
                    break;
                case EBindingProperties.IsMandatory:
                    // Mandatory updates are posted with no unchanged-value check, whatever force
                    // is; the suffix checks keep a repeated true from adding a second marker.
                    DynamicController.Sync++;
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        try
                        {
                            // True appends " *" once; false trims every trailing space and
                            // asterisk, so "Name *" becomes "Name".
                            if ((bool)value)
                            {
                                if (!Hint.EndsWith(" *"))
                                    Hint += " *";
                            }
                            else if (Hint.EndsWith(" *"))
                                Hint = Hint.TrimEnd(' ', '*');
                        }
                        catch { }
                        DynamicController.Sync--;
                    }, null);
                    break;
            }
        }

        public void SetBind(EBindingProperties property, string value)
        {
        }

        public override ViewGroup.LayoutParams LayoutParameters
        {
            get => base.LayoutParameters;
            set
            {
                // Margin-style parameters get their left and right margins reduced by the
                // inputFieldPadding dimension and their bottom margin set to zero before being
                // applied; for example, 16px margins with 8px padding become 8px.
                if (value is MarginLayoutParams params_)
                {
                    var inputFieldPadding = (int)Resources.GetDimension(Resource.Dimension.inputFieldPadding);
                    params_.LeftMargin = params_.LeftMargin - inputFieldPadding;
                    params_.RightMargin = params_.RightMargin - inputFieldPadding;
                    params_.BottomMargin = 0;
                }

                base.LayoutParameters = value;
            }
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                // The label color is applied on every assignment, even when Enabled doesn't
                // change, and before the base value; the base setter runs only on an actual
                // change.
                if (value)
                    SetInputTextLayoutColor(_primaryTextColor);
                else
                    SetInputTextLayoutColor(_disabledTextColor);

                if (base.Enabled != value)
                    base.Enabled = value;
            }
        }

        public override Java.Lang.ICharSequence ErrorFormatted
        {
            get => base.ErrorFormatted;
            set
            {
                // A non-empty error switches the label to the error color; clearing it returns the
                // label to the primary or disabled color, depending on Enabled, and only then is
                // the error passed to the base.
                if (value != null && value.Length() > 0)
                    SetInputTextLayoutColor(_errorTextColor);
                else
                    if (Enabled)
                    SetInputTextLayoutColor(_primaryTextColor);
                else
                    SetInputTextLayoutColor(_disabledTextColor);

                base.ErrorFormatted = value;
            }
        }
    }
}
