/*
 * Builds a multi-line text field: a TextInputLayoutEx wrapping an EditTextEx. The field is placed
 * either in the parent, or its panel's Contents, or in the format view named by the field's
 * formatref, and is then bound through ItemEdit.SetBinding. Its vertical margins are set only
 * after binding.
 */
using System.Collections.Generic;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Syvatec.Core.Rest.Objects;
using Syvatec.Droid.Components.Families;

namespace Syvatec.Droid.Components
{
    public class vbTextArea : ItemEdit
    {
        protected override void AddComponent(jsonComponent field, object parent, object format, int index)
        {

            // When the parent is an IContents panel, children go into its Contents view rather
            // than the panel itself.
            ViewGroup _parent = parent as ViewGroup;
            Syvatec.Droid.Interfaces.IContents _panel = parent as Syvatec.Droid.Interfaces.IContents;
            if (_panel != null)
            {
                _parent = _panel.Contents;
            }
            // A non-null format dictionary maps formatref names to layout views. When it is null,
            // the layout is added straight to the parent.
            Dictionary<string, jsonViewformatdevice.ObjectLayout> _formats = format as Dictionary<string, jsonViewformatdevice.ObjectLayout>;

            var _f = field as jsonItemEdit_String;

            TextInputLayoutEx _layout = new TextInputLayoutEx(SyvatecActivity.Activity);
            // Horizontal margins use the shared edge margin. The vertical margins start at zero
            // and are only changed after binding.
            _layout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            {
                LeftMargin = ComponentBase._edgeMargin,
                TopMargin = 0,
                RightMargin = ComponentBase._edgeMargin,
                BottomMargin = 0
            };
            if (_formats == null)
                _parent.AddView(_layout);
            else
            {
                var _layout_parent = _formats[_f.formatref].View;
                (_layout_parent as ViewGroup).AddView(_layout);
            }

            // Multi-line plain text with suggestions off. The IME shows a Next action, and the
            // text size is 16sp.
            EditText _item = new EditTextEx(SyvatecActivity.Activity)
            {
                InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine | InputTypes.TextFlagNoSuggestions,
                ImeOptions = ImeAction.Next
            };
            _item.SetTextSize(ComplexUnitType.Sp, 16);
            _layout.AddView(_item);
            // The same layout serves as the container and as the label and error layout that
            // SetBinding configures.
            SetBinding(_f, _layout, _layout, _item, index, parent as Syvatec.Droid.Interfaces.IContents);

            // ErrorEnabled is read after SetBinding, so the binding's result decides the spacing.
            // When error is off, internal top and bottom margins are applied; otherwise they stay
            // zero.
            if (!_layout.ErrorEnabled)
            {
                (_layout.LayoutParameters as LinearLayout.LayoutParams).TopMargin = ComponentBase._internalEdge;
                (_layout.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = ComponentBase._internalEdge;
            }
        }
    }
}
