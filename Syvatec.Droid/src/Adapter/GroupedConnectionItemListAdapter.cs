using Android.Content;
using Android.Views;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using System;
using MvvmCross.Commands;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Utils;

namespace Syvatec.Droid.Adapter
{
    /// <summary>
    /// The recent or favourite connection groups: connection rows, with their edit and delete
    /// swipe buttons, under their group headers.
    /// </summary>
    public class GroupedConnectionItemListAdapter : GroupedListAdapter<ConnectionItem>
    {
        public GroupedConnectionItemListAdapter(Context context, IMvxAndroidBindingContext bindingContext, IMvxValueConverter keyConverter) : base(context, bindingContext, keyConverter)
        {
        }

        //use extra GetBindableView method here to get the correct layout
        protected override View GetBindableView(
            View convertView,
            object dataContext,
            ViewGroup parent,
            int templateId)
        {
            if (!(dataContext is ConnectionItem item))
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.recent_item_header);

            var view = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.recent_item);
            // The swipe buttons run the list's edit and delete commands on the row's connection.
            // The row's connection is kept in the button's tag, so a recycled row wires its
            // buttons only once.
            WireButton(view.FindViewById(Resource.Id.recent_edit), item, vm => vm.EditCommand);
            WireButton(view.FindViewById(Resource.Id.recent_delete), item, vm => vm.DeleteCommand);
            return view;
        }

        private void WireButton(View button, ConnectionItem item, Func<RecentViewModel, MvxCommand<ConnectionItem>> command)
        {
            if (button == null)
                return;
            if (button.Tag == null)
                button.Click += (s, e) =>
                {
                    if (BindingContext?.DataContext is RecentViewModel vm)
                        command(vm).Execute((button.Tag as JavaWrapper<ConnectionItem>)?.Item);
                };
            button.Tag = new JavaWrapper<ConnectionItem>(item);
        }
    }
}
