using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Base;
using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Components;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid.Fragments
{
    /// <summary>
    /// Shows the server forms of one running function: each form is built from its description by
    /// the component renderers into the content area, below a breadcrumb bar; full-screen panels
    /// and FAB menus go on top of the whole fragment (_rootContent). The form's commands become
    /// menu items of the action bar. SyvatecActivity places the fragment and hands it every form
    /// to display.
    /// </summary>
    [Register("DynamicFragment")]
    public class DynamicFragment : MvxFragment<DynamicViewModel>, IDynamicView, IDynamicViewFormat, IBindable
    {
        public ISyvatecService _syvatecService = Mvx.Resolve<ISyvatecService>();
        public string _title;
        public BreadcrumbView _breadcrumb;
        public ScrollView _scrollview { get; set; }
        public LinearLayout _filler;
        public ViewGroup _rootContent;

        private LinearLayout _content;
        private bool _pending;
        private string _pendingName;
        private readonly ConcurrentQueue<MenuItemEx> _menuItems = new ConcurrentQueue<MenuItemEx>();
        private readonly Dictionary<ModelView, Dictionary<string, IParcelable>> _savedStates = new Dictionary<ModelView, Dictionary<string, IParcelable>>();
        private string _pictureBind;
        private Android.Net.Uri _pictureUri;

        public bool Closing { get; set; }

        /// <summary>
        /// The form's read-only filter; read-only forms disable every field.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Landscape when the screen is wider than high.
        /// </summary>
        public SyvatecService.DeviceOrientation DeviceOrientation => Resources.DisplayMetrics.WidthPixels > Resources.DisplayMetrics.HeightPixels
            ? SyvatecService.DeviceOrientation.landscape : SyvatecService.DeviceOrientation.portrait;

        #region Views

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.fragment_dynamic, null);
            _rootContent = view.FindViewById<RelativeLayout>(Resource.Id.dynamic_root);
            _breadcrumb = view.FindViewById<BreadcrumbView>(Resource.Id.dynamic_breadcrumb);
            _breadcrumb.Scroll = view.FindViewById<HorizontalScrollView>(Resource.Id.dynamic_breadcrumb_scroll);
            _breadcrumb.LabelColor = new Android.Graphics.Color(230, 230, 230);
            _breadcrumb.TextColor = new Android.Graphics.Color(0, 0, 0, 138);
            _content = view.FindViewById<LinearLayout>(Resource.Id.dynamic_content);

            // A form handed over before the view existed is shown now.
            if (_pending)
                Activity.RunOnUiThread(() => Display(_pendingName));

            return view;
        }

        /// <summary>
        /// Drops the views of the form on screen; the breadcrumb bar and the content area stay.
        /// </summary>
        private void ClearForm()
        {
            _content?.RemoveAllViews();
            while (_rootContent?.ChildCount > 1)
                _rootContent.RemoveViewAt(1);
            _scrollview = null;
            _filler = null;
            while (_menuItems.TryDequeue(out _)) { }
        }

        /// <summary>
        /// Builds the current form of the view model. The core waits for the display: binding is
        /// switched back on, the values are pushed, and DisplayDynamicViewCompleted and
        /// ActiveFunctionCompleted are always called, even when building fails.
        /// </summary>
        public void Display(string viewName)
        {
            if (_content == null)
            {
                _pending = true;
                _pendingName = viewName ?? _pendingName;
                return;
            }
            _pending = false;
            Closing = false;
            var current = ViewModel?.Current;
            try
            {
                if (current == null)
                    return;
                if (viewName != null)
                    current.ViewName = viewName;

                DynamicController.DisableBind = true;
                BindingContext?.ClearAllBindings();
                current.ClearBind();
                ComponentBase.Clear();
                ClearForm();
                _breadcrumb.Visibility = ViewStates.Visible;

                ComponentBase._bindingSet = this.CreateBindingSet<DynamicFragment, DynamicViewModel>();
                ComponentBase._bindingContext = new MvxAndroidBindingContext(Activity, new MvxSimpleLayoutInflaterHolder(Activity.LayoutInflater), ViewModel);
                ComponentBase._savedState = new ConcurrentDictionary<string, ISavedState>();
                ComponentBase._edgeMargin = (int)Resources.GetDimension(Resource.Dimension.dynamic_panel_edge_distance);
                ComponentBase._internalEdge = (int)Resources.GetDimension(Resource.Dimension.dynamic_panel_internal_edge_distance);

                current.Dynamic.View(this, _content, null);

                // The bag lists its items newest first; the post actions run in the order they were
                // added.
                foreach (var action in ComponentBase._postActions.Reverse())
                    action();
                // The expansion panels, built into the form, take their places and open or close as defined.
                while (ComponentBase._stackExpansionPanel.TryPop(out var panel))
                    panel.InitPanel();
                // FAB menus cover the whole fragment, so their sheets can open over the form.
                foreach (var menu in ComponentBase._fabMenus)
                    _rootContent.AddView(menu, new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                ComponentBase._bindingSet.Apply();

                current.View = this;
                if (_savedStates.TryGetValue(current, out var saved))
                {
                    _savedStates.Remove(current);
                    foreach (var state in ComponentBase._savedState)
                        if (saved.TryGetValue(state.Key, out var parcel))
                            state.Value.Restore(parcel);
                }

                DynamicController.DisableBind = false;
                current.ApplyBind();
            }
            catch (Exception ex)
            {
                DynamicController.DisableBind = false;
                LogEx.Error(ex.ToString());
                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", ex.Message, "OK");
            }
            finally
            {
                ShowMenu();
                _syvatecService.DisplayDynamicViewCompleted();
                _syvatecService.ActiveFunctionCompleted();
            }
        }

        /// <summary>
        /// Runs at once on the main thread, else posts and waits for it.
        /// </summary>
        private static void RunOnMainThread(Action action)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                action();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Android.App.Application.SynchronizationContext.Post(_ =>
                {
                    try { action(); }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
        }

        #endregion

        #region IDynamicView

        public void Form(jsonComponent_Form form, object parent, object format) => MainApplication._Form.Add(form, this, parent, format);
        public void Text(jsonItemEdit_String text, object parent, object format) => MainApplication._Text.Add(text, this, parent, format);
        public void TextArea(jsonItemEdit_String textArea, object parent, object format) => MainApplication._TextArea.Add(textArea, this, parent, format);
        public void Number(jsonItemEdit_Integer number, object parent, object format) => MainApplication._Number.Add(number, this, parent, format);
        public void Number(jsonItemEdit_Currency number, object parent, object format) => MainApplication._Number.Add(number, this, parent, format);
        public void Date(jsonItemEdit_Date date, object parent, object format) => MainApplication._Date.Add(date, this, parent, format);
        public void DateTime(jsonItemEdit_DateTime dateTime, object parent, object format) => MainApplication._DateTime.Add(dateTime, this, parent, format);
        public void Time(jsonItemEdit_Time time, object parent, object format) => MainApplication._Time.Add(time, this, parent, format);
        public void Switch(jsonItemEdit_Bool boolean, object parent, object format) => MainApplication._Switch.Add(boolean, this, parent, format);
        public void Switch(jsonItemSelector enumerated, object parent, object format) => MainApplication._SwitchSelector.Add(enumerated, this, parent, format);
        public void Enumerated(jsonItemSelector combo, object parent, object format) => MainApplication._Enumerated.Add(combo, this, parent, format);
        public void Combo(jsonObjectSelector combo, object parent, object format) => MainApplication._Combo.Add(combo, this, parent, format);
        public void Autocomplete(jsonObjectSelector combo, object parent, object format) => MainApplication._Autocomplete.Add(combo, this, parent, format);
        public void Panel(jsonComponent_Panel panel, object parent, object format) => MainApplication._Panel.Add(panel, this, parent, format);
        public void ListView(jsonObjectList listView, object parent, object format) => MainApplication._ViewList.Add(listView, this, parent, format);
        public void MultiAutocomplete(jsonMultiObjectSelector combo, object parent, object format) => MainApplication._MultiAutocomplete.Add(combo, this, parent, format);
        public void CheckedListView(jsonMultiObjectSelector checkedListView, object parent, object format) => MainApplication._CheckedViewList.Add(checkedListView, this, parent, format);
        public void ComboListView(jsonMultiObjectSelector comboListView, object parent, object format) => MainApplication._ComboViewList.Add(comboListView, this, parent, format);
        public void AttachmentView(jsonAttachment attachment, object parent, object format) => MainApplication._Attachment.Add(attachment, this, parent, format);

        /// <summary>
        /// A command of the form becomes an action bar item; its visible filter is evaluated when
        /// the menu is prepared.
        /// </summary>
        public void ActionLink(jsonComponent_Command actionLink, object parent, object format)
        {
            _menuItems.Enqueue(new MenuItemEx()
            {
                Id = _menuItems.Count + 1,
                Action = actionLink,
                Visible = actionLink.visible != null ? new SyvatecFilter<bool>(actionLink.visible.ToString(), ViewModel.Current.Value) : null
            });
        }

        /// <summary>
        /// Stops the bindings before the core pushes or pops a form, keeping the state of the
        /// form's lists and panels when it will be shown again; WaitSaveState is always released.
        /// </summary>
        public void SaveStateAndDisableBinding(bool saveState)
        {
            try
            {
                RunOnMainThread(() =>
                {
                    DynamicController.DisableBind = true;
                    var current = ViewModel?.Current;
                    if (saveState && current != null && ComponentBase._savedState != null)
                        _savedStates[current] = ComponentBase._savedState.ToDictionary(i => i.Key, i => i.Value.Save());
                    BindingContext?.ClearAllBindings();
                    ComponentBase._bindingContext?.Dispose();
                    ComponentBase._bindingContext = null;
                });
            }
            finally
            {
                ViewModel?.WaitSaveState.Set();
            }
        }

        /// <summary>
        /// The form's views go; when it was the last form, the fragment goes too.
        /// </summary>
        public void Close(bool lastView)
        {
            RunOnMainThread(() =>
            {
                ClearForm();
                if (lastView)
                    SyvatecActivity.Activity?.RemoveDynamicFragment(this);
            });
        }

        /// <summary>
        /// With onlyRaiseProp the values are pushed again, which also reloads lists whose server
        /// buffer was dropped; otherwise the whole form is built again.
        /// </summary>
        public Task Update(bool onlyRaiseProp)
        {
            if (Closing)
                return Task.CompletedTask;
            RunOnMainThread(() =>
            {
                if (onlyRaiseProp)
                {
                    ViewModel.Current?.ApplyBind();
                    ViewModel.RaiseAllPropertiesChanged();
                }
                else
                {
                    SaveStateAndDisableBinding(true);
                    Display(null);
                }
            });
            return Task.CompletedTask;
        }

        #endregion

        #region IDynamicViewFormat

        /// <summary>
        /// Adds a container of a device layout under parent: a column, a row, or a cell that takes
        /// its element's width as weight and its margins, paddings and style.
        /// </summary>
        public object CreateFormattedLayout(ELayoutStyle style, object parent, jsonElement element, int height = 0)
        {
            var group = parent as ViewGroup;
            var layout = new LinearLayout(group.Context);
            switch (style)
            {
                case ELayoutStyle.vertical:
                    layout.Orientation = Orientation.Vertical;
                    layout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    break;
                case ELayoutStyle.horizontal:
                    // Rows take the height of their cells.
                    layout.Orientation = Orientation.Horizontal;
                    layout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    break;
                default:
                    layout.Orientation = Orientation.Vertical;
                    layout.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, element.width > 0 ? element.width : 1)
                    {
                        LeftMargin = group.DipsToPixels(element.marginleft),
                        TopMargin = group.DipsToPixels(element.margintop),
                        RightMargin = group.DipsToPixels(element.marginright),
                        BottomMargin = group.DipsToPixels(element.marginbottom)
                    };
                    layout.SetPadding(group.DipsToPixels(element.paddingleft), group.DipsToPixels(element.paddingtop),
                        group.DipsToPixels(element.paddingright), group.DipsToPixels(element.paddingbottom));
                    break;
            }
            group.AddView(layout);
            if (style == ELayoutStyle.cell && !string.IsNullOrEmpty(element.style))
                layout.ApplyStyle(element.style);
            return layout;
        }

        #endregion

        #region IBindable

        /// <summary>
        /// The form's info reference changed: it becomes the crumb of this form.
        /// </summary>
        public void DirectBind(EBindingProperties property, object value, bool force = false)
        {
            if (DynamicController.DisableBind || Closing || property != EBindingProperties.BreadCrumb)
                return;
            DynamicController.Sync++;
            Android.App.Application.SynchronizationContext.Post(_ =>
            {
                try
                {
                    var stack = _syvatecService.ActiveFunction?.BreadCrumbStack;
                    if (stack != null && stack.Count > 0 && !(stack.Peek()?.StartsWith("^") ?? false))
                    {
                        stack.Pop();
                        stack.Push(value as string ?? string.Empty);
                    }
                    UpdateBreadcrumb();
                }
                catch { }
                DynamicController.Sync--;
            }, null);
        }

        /// <summary>
        /// The breadcrumb is never written back, so nothing is kept.
        /// </summary>
        public void SetBind(EBindingProperties property, string bind)
        {
        }

        private void UpdateBreadcrumb()
        {
            var path = ViewModel.BreadCrumb?.Replace("^", string.Empty);
            _breadcrumb.Visibility = string.IsNullOrEmpty(path) ? ViewStates.Gone : ViewStates.Visible;
            if (!string.IsNullOrEmpty(path))
                _breadcrumb.Path = path;
        }

        #endregion

        #region Menu

        /// <summary>
        /// Shows the form's commands in the action bar again.
        /// </summary>
        public void ShowMenu()
        {
            Activity?.InvalidateOptionsMenu();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            foreach (var item in _menuItems)
            {
                item.MenuItem = menu.Add(0, item.Id, item.Id, item.Title);
                if (item.IconRes.HasValue)
                    item.MenuItem.SetIcon(item.IconRes.Value);
                item.MenuItem.SetShowAsAction(item.Action.showinmenu ? ShowAsAction.Never : ShowAsAction.IfRoom);
            }
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            foreach (var item in _menuItems)
                item.IsVisible = item.Visible == null || (bool)item.Visible;
            base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem menuItem)
        {
            var item = _menuItems.FirstOrDefault(i => i.Id == menuItem.ItemId);
            if (item == null)
                return base.OnOptionsItemSelected(menuItem);
            DoAction(item.Action);
            return true;
        }

        #endregion

        #region Helpers of the components

        public void DoAction(jsonComponent_Command command)
        {
            HideKeyboard();
            ViewModel.ActionCommand.Execute(command);
        }

        public void HideKeyboard()
        {
            var manager = Activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            var token = Activity?.CurrentFocus?.WindowToken ?? View?.WindowToken;
            if (manager != null && token != null)
                manager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
        }

        public void ShowKeyboard(View view)
        {
            view.RequestFocus();
            (Activity?.GetSystemService(Context.InputMethodService) as InputMethodManager)?.ShowSoftInput(view, ShowFlags.Implicit);
        }

        /// <summary>
        /// Scrolls the form so the view can be seen; toTop brings it to the top, with the filler
        /// giving room below when the form is short (e.g. for a drop-down under the field).
        /// </summary>
        public void ScrollToView(View view, bool toTop)
        {
            if (_scrollview == null)
                return;
            int top = 0;
            for (var v = view; v != null && v != _scrollview; v = v.Parent as View)
                top += v.Top;

            if (_filler != null)
            {
                _filler.LayoutParameters.Height = toTop ? _scrollview.Height : 0;
                _filler.Visibility = toTop ? ViewStates.Visible : ViewStates.Gone;
            }
            if (toTop || top < _scrollview.ScrollY || top + view.Height > _scrollview.ScrollY + _scrollview.Height)
                _scrollview.Post(() => _scrollview?.SmoothScrollTo(0, top));
        }

        /// <summary>
        /// A panel shown full screen adds a crumb ("^" and its label) and takes the title.
        /// </summary>
        public void PushExpansionPanel(string crumb)
        {
            _syvatecService.ActiveFunction?.BreadCrumbStack.Push(crumb);
            Activity.Title = crumb.TrimStart('^');
            UpdateBreadcrumb();
        }

        public void PopExpansionPanel()
        {
            var stack = _syvatecService.ActiveFunction?.BreadCrumbStack;
            if (stack != null && stack.Count > 0 && (stack.Peek()?.StartsWith("^") ?? false))
                stack.Pop();
            Activity.Title = stack != null && stack.Count > 0 && (stack.Peek()?.StartsWith("^") ?? false) ? stack.Peek().TrimStart('^') : _title;
            UpdateBreadcrumb();
        }

        #endregion

        #region Files and pictures

        /// <summary>
        /// Saves a file the server sent and opens it in the app that views its type.
        /// </summary>
        public async Task ShowAsync(string fileName, string extension, Stream stream)
        {
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                fileName = $"{fileName}.{extension}";
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), fileName);
            using (var file = File.Create(path))
                await stream.CopyToAsync(file);

            Activity.RunOnUiThread(() =>
            {
                var intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(Android.Net.Uri.Parse("file://" + path), MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension));
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
                try
                {
                    StartActivity(intent);
                }
                catch (Exception)
                {
                    Toast.MakeText(Context, ViewModel.TextSource.GetText("No application can open this file."), ToastLength.Short).Show();
                }
            });
        }

        public void ChoosePictureFromLibrary(string bind)
        {
            _pictureBind = bind;
            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType("image/*");
            Activity.StartActivityForResult(intent, (int)MvxIntentRequestCode.PickFromFile);
        }

        /// <summary>
        /// The camera writes into a new entry of the image store; without the camera permission
        /// it is asked for and the user starts again.
        /// </summary>
        public void TakePicture(string bind)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M && !SyvatecActivity.Activity.RequestPermission(Android.Manifest.Permission.Camera))
                return;
            _pictureBind = bind;
            _pictureUri = Activity.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, new ContentValues());
            var intent = new Intent(MediaStore.ActionImageCapture);
            intent.PutExtra(MediaStore.ExtraOutput, _pictureUri);
            Activity.StartActivityForResult(intent, (int)MvxIntentRequestCode.PickFromCamera);
        }

        /// <summary>
        /// Uploads the picked or taken picture; the field's bound value becomes its server path.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            var uri = requestCode == (int)MvxIntentRequestCode.PickFromCamera ? _pictureUri : data?.Data;
            var bind = _pictureBind;
            if (resultCode != (int)Result.Ok || uri == null || bind == null || ViewModel?.Current == null)
                return;

            var name = uri.LastPathSegment ?? "picture";
            if (!Path.HasExtension(name))
                name += ".jpg";
            var messenger = Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new SetIsBusyMessage(this, true));
            var record = ViewModel.Current.Value;
            _syvatecService.UploadFileAsync(name, Activity.ContentResolver.OpenInputStream(uri), url =>
            {
                record[bind] = url;
                ViewModel.RaiseAllPropertiesChanged();
                messenger.Publish(new SetIsBusyMessage(this, false));
            }).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    messenger.Publish(new SetIsBusyMessage(this, false));
                    Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", t.Exception.InnerException.Message, "OK");
                }
            });
        }

        #endregion

        public override void OnDestroyView()
        {
            BindingContext?.ClearAllBindings();
            if (SyvatecActivity.Activity?.CurrentDynamicFragment == this)
                ComponentBase.Clear();
            _content = null;
            _breadcrumb = null;
            _rootContent = null;
            _scrollview = null;
            _filler = null;
            base.OnDestroyView();
        }
    }
}
