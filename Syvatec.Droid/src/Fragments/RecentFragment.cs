/*
 * Shows recent connections for RecentViewModel, with play and add buttons and swipeable rows.
 * OnCreateView fills the shared App.Colors4Converter palette if it is empty, attaches a
 * GroupedConnectionItemListAdapter and a swipe touch listener that is given both floating buttons,
 * and subscribes to the view model's CloseContextMenu; OnDestroyView undoes these steps. Once the
 * view is returned, a saved crash report, if one exists, is shown in a dialog. Search text from
 * the options menu goes to ViewModel.Filter.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Syvatec.Core;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Listeners;

namespace Syvatec.Droid.Fragments
{
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.content_frame,
        false
    )]
    [Register("RecentFragment")]
    public class RecentFragment : MvxFragment<RecentViewModel>
    {
        private SearchView _searchView;
        private MvxListView _listView;
        private SwipeDismissListViewTouchListener _touchListener;
        private FloatingActionButton _fab_play;
        private FloatingActionButton _fab_add;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.RecentFragment, null);

            // The palette is filled only while empty, so the first fragment to run keeps its theme
            // colors; "normal" is the foreground color with alpha 138 of 255, about 54% opacity.
            if (App.Colors4Converter.Count == 0)
            {
                var normal = this.Context.GetColorFromAttribute(Android.Resource.Attribute.ColorForeground);
                normal.A = 138;

                App.Colors4Converter.Add("normal", normal);
                App.Colors4Converter.Add("accent", this.Context.GetColorFromAttribute(Android.Resource.Attribute.ColorAccent));
            }

            _listView = view.FindViewById<MvxListView>(Resource.Id.list);

            var adapter = new GroupedConnectionItemListAdapter(Activity, (IMvxAndroidBindingContext)BindingContext, null);
            _listView.Adapter = adapter;

            _touchListener = new SwipeDismissListViewTouchListener(_listView, null);
            
            _fab_play = view.FindViewById<FloatingActionButton>(Resource.Id.fab_play);
            _fab_play.Click += Fab_play_Click;
            _fab_add = view.FindViewById<FloatingActionButton>(Resource.Id.fab_add);
            _fab_add.Click += Fab_add_Click;

            _touchListener.FloatingActionButtons.Add(_fab_play);
            _touchListener.FloatingActionButtons.Add(_fab_add);

            ViewModel.CloseContextMenu += swipe_CloseContextMenu;

            // Posting defers the crash check until after the view has been returned and handed to
            // the fragment.
            view.Post(() => ShowCrashReportDebug());

            return view;
        }

        /// <summary>
        /// Returns quietly when no error file exists. Clear deletes the file so the report is not
        /// shown again, while Close leaves it in place, so it reappears the next time the view is
        /// created.
        /// </summary>
        public void ShowCrashReportDebug()
        {
            var docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            var errorFilePath = System.IO.Path.Combine(docsFolder, MainApplication.ErrorFileName);

            if (!System.IO.File.Exists(errorFilePath))
            {
                return;
            }

            var errMessage = File.ReadAllText(errorFilePath);

            // display error message to user on startup
            new Android.App.AlertDialog.Builder(this.Context)
                   .SetPositiveButton("Clear", delegate {
                       File.Delete(errorFilePath);
                   })
                   .SetNegativeButton("Close", delegate {
                       
                   })
                   .SetMessage(errMessage)
                   .SetTitle("Crash Report")
                   .Show();
        }

        public override void OnDestroyView()
        {
            ViewModel.CloseContextMenu -= swipe_CloseContextMenu;
            _fab_play.Click -= Fab_play_Click;
            _fab_play = null;
            _fab_add.Click -= Fab_add_Click;
            _fab_add = null;

            _touchListener.Dispose();
            _touchListener = null;
            _listView = null;
            _searchView = null;

            base.OnDestroyView();
        }

        private async Task swipe_CloseContextMenu(object sender, EventArgs e)
        {
            // Task.Run only queues a Post from a pool thread; CloseSwipe itself runs later on the
            // list view's UI thread, so the awaited task may complete before the swipe closes.
            await Task.Run(() => _listView.Post(() =>
            {
                _touchListener.CloseSwipe();
            }));
        }

        private void Fab_add_Click(object sender, EventArgs e)
        {
            ViewModel.AddCommand.Execute();
        }

        private void Fab_play_Click(object sender, EventArgs e)
        {
            ViewModel.PlayCommand.Execute();
        }

        public override void OnCreate(Bundle savedState)
        {
            try
            {
                base.OnCreate(savedState);

                // Needed so that OnCreateOptionsMenu is called to wire the search view.
                HasOptionsMenu = true;
            }
            catch (Exception e)
            {
                var errorMessage = e.Message;
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
        {
            // Inflates the app bar menu into the supplied menu; the search item must have an
            // action view that can be cast to the support SearchView.
            menuInflater.Inflate(Resource.Menu.appbar, menu);
            View view = menu.FindItem(Resource.Id.menu_search).ActionView;
            _searchView = view.JavaCast<SearchView>();
            _searchView.QueryTextChange += (s, e) =>
            {
                ViewModel.Filter = e.NewText;
            };

            base.OnCreateOptionsMenu(menu, menuInflater);
        }
    }
}
