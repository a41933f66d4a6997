/*
 * Places a checked list for a jsonMultiObjectSelector field. InternalListView.Init builds the list
 * view and its wrapping layout in CheckedView mode and returns both through out parameters.
 * SetBinding then ties them to the field at index, and a queued action reloads the list adapter's
 * items.
 */
using Android.Content;
using Android.Widget;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;

using Syvatec.Core;
using Syvatec.Core.Rest.Objects;
using static Syvatec.Core.Rest.Objects.jsonViewformatdevice;

using Syvatec.Droid.Adapter;
using Syvatec.Droid.Bindings;
using Syvatec.Droid.Components.Families;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid.Components
{
    public class vbCheckedViewList : MultiObjectSelector
    {
        protected override void AddComponent(jsonComponent field, object parent, object format, int index)
        {
            jsonMultiObjectSelector _field = field as jsonMultiObjectSelector;

            InternalListView.Init(
                jsonObjectList.EObjectSelectorType.CheckedView,
                _field,
                ComponentBase._dynamicView,
                parent,
                format,
                SyvatecActivity.Activity,
                _syvatecService,
                out View v,
                out LinearLayout layout);

            SetBinding(_field, layout, null, v, index, parent as IContents);

            // The reload is queued, not called now. The casts expect Init to return a ListViewEx
            // whose Adapter is a ListAdapterEx.
            ComponentBase._postActions.Add(() =>
            {
                ((v as ListViewEx).Adapter as ListAdapterEx).ReloadItemsSource();
            });
        }
    }
}
