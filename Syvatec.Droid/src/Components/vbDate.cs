using System.Collections.Generic;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Filters;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Droid.Components.Families;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid.Components
{
    public class vbDate : ItemEdit
    {
        #region Methods

        protected override void AddComponent(jsonComponent field, object parent, object format, int index = -1)
        {
            #region Variables

            var viewgroup = parent as ViewGroup;

            if (parent is IContents thiscontent)
                viewgroup = thiscontent.Contents;

            var objectformat = format as Dictionary<string, jsonViewformatdevice.ObjectLayout>;
            var fieldext = field as jsonItemEdit_Date;

            #endregion
            #region Contents

            var textinputlayoutex = new TextInputLayoutEx(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent) { LeftMargin = _edgeMargin, TopMargin = 0, RightMargin = _edgeMargin, BottomMargin = 0 }
            };

            if (objectformat == null)
            {
                viewgroup.AddView(textinputlayoutex);
            }
            else
            {
                // When the layout map has no slot for this field, the new layout is disposed and
                // nothing is added.
                if (!objectformat.ContainsKey(fieldext.formatref))
                {
                    textinputlayoutex.Dispose();

                    textinputlayoutex = default;

                    return;
                }


                (objectformat[fieldext.formatref].View as ViewGroup).AddView(textinputlayoutex);
            }

            #endregion
            #region BodyView

            var dtpview = new DatePickerView(SyvatecActivity.Activity);
            dtpview.InitActions(fieldext.actions);
            dtpview.SetMaxLines(1);
            dtpview.SetTextSize(ComplexUnitType.Sp, 16);

            textinputlayoutex.AddView(dtpview);

            #endregion
            #region BindingSet

            // index is -1 for a single field, or 0 and 1 for the halves of a range built through
            // ComponentBase.Add.
            SetBinding(fieldext, textinputlayoutex, textinputlayoutex, dtpview, index, parent as IContents);

            // Vertical margins start at 0 and become _internalEdge only when binding left the
            // error area off, so a layout that shows validation errors keeps zero vertical margin.
            if (!textinputlayoutex.ErrorEnabled)
            {
                (textinputlayoutex.LayoutParameters as LinearLayout.LayoutParams).TopMargin = _internalEdge;
                (textinputlayoutex.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = _internalEdge;
            }

            #endregion
        }

        #endregion
    }

}
