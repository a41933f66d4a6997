/*
 * Places a plain list for a jsonObjectList field. InternalListView.Init builds the list view and
 * its wrapping layout in View mode and returns both through out parameters, and SetBinding
 * connects them to the field at index. Unlike the checked list, no items reload is queued.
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
    public class vbViewList : ObjectList
    {
        protected override void AddComponent(jsonComponent field, object parent, object format, int index)
        {
            jsonObjectList _field = field as jsonObjectList;

            // Init receives the shared _dynamicView, the current activity and _syvatecService, and
            // fills v and layout.
            InternalListView.Init(
                jsonObjectList.EObjectSelectorType.View,
                _field,
                ComponentBase._dynamicView,
                parent,
                format,
                SyvatecActivity.Activity,
                _syvatecService,
                out View v,
                out LinearLayout layout);

            // The layout is passed as the container, with null as the second layout argument.
            SetBinding(_field, layout, null, v, index, parent as IContents);
        }
    }
}
