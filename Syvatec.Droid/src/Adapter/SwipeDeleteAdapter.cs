using System;
using Android.Content;
using Android.Views;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Messenger;
using Syvatec.Droid.Utils;

namespace Syvatec.Droid.Adapter
{
    /// <summary>
    /// Adapter of a list whose rows carry a swipe menu with a swipe_delete button. The button
    /// publishes the delete message made from the row's item; the view model that listens asks
    /// for confirmation and deletes it.
    /// </summary>
    public class SwipeDeleteAdapter<T> : MvxAdapter where T : class
    {
        readonly Func<T, MvxMessage> _message;

        public SwipeDeleteAdapter(Context context, IMvxAndroidBindingContext bindingContext, Func<T, MvxMessage> message) : base(context, bindingContext)
        {
            _message = message;
        }

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            var view = base.GetBindableView(convertView, dataContext, parent, templateId);
            var button = view.FindViewById(Resource.Id.swipe_delete);
            if (button != null)
            {
                // The row's item is kept in the button's tag, so a recycled row wires its button
                // only once.
                if (button.Tag == null)
                    button.Click += (s, e) =>
                    {
                        if ((button.Tag as JavaWrapper<T>)?.Item is T item)
                            Mvx.Resolve<IMvxMessenger>().Publish(_message(item));
                    };
                button.Tag = new JavaWrapper<T>(dataContext as T);
            }
            return view;
        }
    }
}
