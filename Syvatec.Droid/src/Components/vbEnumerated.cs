/*
 * Renders an enumerated selector field as a spinner wrapped in a TextInputLayoutEx. The wrapper is
 * attached to its container at once: the parent, the Contents of an IContents parent, or the
 * view-format cell named by formatref. The spinner and its binding are built later, by a delegate
 * queued on _postActions.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.Fragments;
using Android.Text;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Droid.Views;
using Syvatec.Core.Filters;

namespace Syvatec.Droid.Components {
    public class vbEnumerated : Families.ItemSelector {
        protected override void AddComponent(jsonComponent field, object parent, object format, int index) {
            ViewGroup _parent = (parent as ViewGroup);
            if(parent is IContents icontents) {
                _parent = icontents.Contents;
            }

            var view_format = format as Dictionary<string, jsonViewformatdevice.ObjectLayout>;
            var enumerated = field as jsonItemSelector;

            TextInputLayoutEx layout = new TextInputLayoutEx(SyvatecActivity.Activity) {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,LinearLayout.LayoutParams.WrapContent) {
                    LeftMargin = _edgeMargin,
                    TopMargin = 0,
                    RightMargin = _edgeMargin
                }
            };

            // A null format means no grid layout applies. Otherwise the cell is looked up by
            // formatref, and the dictionary indexer throws if that key is absent.
            if(view_format == null) {
                _parent.AddView(layout);
            } else {
                (view_format[enumerated.formatref].View as ViewGroup).AddView(layout);
            }

            // The spinner's choices come from enumerated.values through SpinnerAdapterEx.
            // SetBinding links spinner, layout, index and any IContents parent only when post
            // actions run.
            _postActions.Add(delegate () {
                SpinnerView text = new SpinnerView(SyvatecActivity.Activity);
                text.Primitive = enumerated.primitive;
                text.Adapter = new SpinnerAdapterEx(text, _bindingContext, enumerated.values);
                text.InitActions(enumerated.actions);
                text.SetMaxLines(1);
                text.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                layout.AddView(text);

                SetBinding(enumerated, layout, layout, text, index, parent as IContents);
            });

            // This check runs as AddComponent returns, before the queued spinner and binding
            // exist. With no error line, the zero top margin becomes _internalEdge above and
            // below.
            if(!layout.ErrorEnabled) {
                (layout.LayoutParameters as LinearLayout.LayoutParams).TopMargin = _internalEdge;
                (layout.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = _internalEdge;
            }
        }
    }
}
