// Replacement for MvvmCross written for this project: bindable list views and adapters. Rows are inflated
// from the item template with the item as the row's data context; ItemClick / ItemLongClick are ICommands
// run with the row's item; collection changes refresh the list.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.Binding.Extensions
{
    /// <summary>Counting, indexing and searching non-generic sequences (lists directly, others by enumeration).</summary>
    public static class MvxEnumerableExtensions
    {
        public static int Count(this IEnumerable items)
        {
            if (items == null) return 0;
            if (items is ICollection c) return c.Count;
            var n = 0;
            foreach (var _ in items) n++;
            return n;
        }

        public static object ElementAt(this IEnumerable items, int position)
        {
            if (items is IList list) return list[position];
            var i = 0;
            foreach (var item in items)
                if (i++ == position) return item;
            throw new ArgumentOutOfRangeException(nameof(position));
        }

        public static int GetPosition(this IEnumerable items, object item)
        {
            if (items == null) return -1;
            if (items is IList list) return list.IndexOf(item);
            var i = 0;
            foreach (var x in items)
            {
                if (Equals(x, item)) return i;
                i++;
            }
            return -1;
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public interface IMvxAdapter : IListAdapter, ISpinnerAdapter
    {
        IEnumerable ItemsSource { get; set; }
        int ItemTemplateId { get; set; }
        int DropDownItemTemplateId { get; set; }
        object GetRawItem(int position);
        int GetPosition(object value);
        void NotifyDataSetChanged();
    }

    public interface IMvxListItemView
    {
        int TemplateId { get; }
        View Content { get; }
        object DataContext { get; set; }
    }

    /// <summary>A row: the item template inflated into a frame with its own binding context (the item).
    /// A template without bindings (e.g. android simple_list_item_1) shows the item's text in its TextView.</summary>
    public class MvxListItemView : FrameLayout, IMvxListItemView, IMvxBindingContextOwner
    {
        readonly TextView _plainText;

        public MvxListItemView(Context context, IMvxLayoutInflaterHolder layoutInflaterHolder, object dataContext, ViewGroup parent, int templateId)
            : base(context)
        {
            TemplateId = templateId;
            var bindingContext = new MvxAndroidBindingContext(context, layoutInflaterHolder, dataContext);
            BindingContext = bindingContext;
            bindingContext.BindingInflate(templateId, this, true);
            Content = ChildCount > 0 ? GetChildAt(0) : null;
            // Any template whose inflation makes no bindings shows the item's ToString in its
            // TextView (the root or text1) in this stub. MvvmCross falls back to ToString only for
            // the built-in simple row it uses when no template is set.
            if (bindingContext.BindingCount == 0)
                _plainText = Content as TextView ?? Content?.FindViewById<TextView>(global::Android.Resource.Id.Text1);
            if (_plainText != null) _plainText.Text = dataContext?.ToString();
        }

        public int TemplateId { get; }
        public View Content { get; }
        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set
            {
                BindingContext.DataContext = value;
                if (_plainText != null) _plainText.Text = value?.ToString();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) BindingContext?.ClearAllBindings();
            base.Dispose(disposing);
        }
    }

    /// <summary>Adapter over ItemsSource (refreshed on INotifyCollectionChanged); each row is a bindable view from
    /// ItemTemplateId (DropDownItemTemplateId for drop-downs).</summary>
    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        IEnumerable _itemsSource;
        INotifyCollectionChanged _subscribed;

        public MvxAdapter(Context context) : this(context, MvxAndroidBindingContextHelpers.Current()) { }

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            BindingContext = bindingContext ?? new MvxAndroidBindingContext(context, null);
        }

        protected Context Context { get; }
        protected IMvxAndroidBindingContext BindingContext { get; }
        public int ItemTemplateId { get; set; }
        public int DropDownItemTemplateId { get; set; }

        public virtual IEnumerable ItemsSource
        {
            get => _itemsSource;
            set => SetItemsSource(value);
        }

        protected virtual void SetItemsSource(IEnumerable value)
        {
            if (ReferenceEquals(_itemsSource, value)) return;
            if (_subscribed != null) _subscribed.CollectionChanged -= OnItemsSourceCollectionChanged;
            _itemsSource = value;
            _subscribed = value as INotifyCollectionChanged;
            if (_subscribed != null) _subscribed.CollectionChanged += OnItemsSourceCollectionChanged;
            NotifyDataSetChanged();
        }

        protected virtual void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            => MvxAndroidMainThreadDispatcherRun(NotifyDataSetChanged);

        static void MvxAndroidMainThreadDispatcherRun(Action action) => MvvmCross.Platforms.Android.MvxAndroidMainThreadDispatcher.RunOnUi(action);

        public override int Count => _itemsSource.Count();

        public virtual object GetRawItem(int position) => _itemsSource?.ElementAt(position);

        public virtual int GetPosition(object value) => _itemsSource.GetPosition(value);

        public override Java.Lang.Object GetItem(int position) => global::Android.Runtime.JavaConvert.ToJavaObject(GetRawItem(position));

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent, ItemTemplateId);

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
            => GetView(position, convertView, parent, DropDownItemTemplateId != 0 ? DropDownItemTemplateId : ItemTemplateId);

        protected virtual View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            if (_itemsSource == null) return null;
            return GetBindableView(convertView, GetRawItem(position), parent, templateId);
        }

        /// <summary>Reuses convertView when it is a row of the same template (rebinding it to the item).</summary>
        protected virtual View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            if (templateId == 0) templateId = global::Android.Resource.Layout.SimpleListItem1;
            if (convertView is MvxListItemView row && row.TemplateId == templateId)
            {
                row.DataContext = dataContext;
                return row;
            }
            return CreateBindableView(dataContext, parent, templateId);
        }

        protected virtual MvxListItemView CreateBindableView(object dataContext, ViewGroup parent, int templateId)
            => new MvxListItemView(Context, BindingContext.LayoutInflaterHolder, dataContext, parent, templateId);

        protected override void Dispose(bool disposing)
        {
            if (disposing && _subscribed != null)
            {
                _subscribed.CollectionChanged -= OnItemsSourceCollectionChanged;
                _subscribed = null;
            }
            base.Dispose(disposing);
        }
    }

    static class MvxItemCommands
    {
        public static void Run(ICommand command, IMvxAdapter adapter, int position)
        {
            if (command == null || adapter == null || position < 0 || position >= adapter.Count) return;
            var item = adapter.GetRawItem(position);
            // A null item still reaches CanExecute and Execute here. MvvmCross returns without
            // running the command when the row's item is null.
            if (command.CanExecute(item)) command.Execute(item);
        }
    }

    /// <summary>A ListView with an MvxAdapter: ItemsSource, MvxItemTemplate, ItemClick / ItemLongClick commands.</summary>
    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context)) { }

        public MvxListView(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            var templateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
            if (adapter != null)
            {
                adapter.ItemTemplateId = templateId;
                Adapter = adapter;
            }
            base.ItemClick += (s, e) => MvxItemCommands.Run(ItemClick, Adapter, e.Position);
            base.ItemLongClick += (s, e) =>
            {
                e.Handled = ItemLongClick != null;
                MvxItemCommands.Run(ItemLongClick, Adapter, e.Position);
            };
        }

        /// <summary>Setting a new adapter carries the items and template over from the previous one.</summary>
        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            set
            {
                var existing = Adapter;
                if (existing == value) return;
                if (existing != null && value != null)
                {
                    // Here only values the new adapter lacks are carried over. MvvmCross copies
                    // the old adapter's ItemsSource and ItemTemplateId onto the new one whatever
                    // it already holds.
                    if (value.ItemTemplateId == 0) value.ItemTemplateId = existing.ItemTemplateId;
                    if (value.ItemsSource == null) value.ItemsSource = existing.ItemsSource;
                }
                base.Adapter = value;
            }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set { if (Adapter != null) Adapter.ItemsSource = value; }
        }

        public int ItemTemplateId
        {
            get => Adapter?.ItemTemplateId ?? 0;
            set { if (Adapter != null) Adapter.ItemTemplateId = value; }
        }

        public new ICommand ItemClick { get; set; }
        public new ICommand ItemLongClick { get; set; }
    }

    /// <summary>A GridView with an MvxAdapter, as MvxListView.</summary>
    public class MvxGridView : GridView
    {
        public MvxGridView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context)) { }

        public MvxGridView(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            if (adapter != null)
            {
                adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
                Adapter = adapter;
            }
            base.ItemClick += (s, e) => MvxItemCommands.Run(ItemClick, Adapter, e.Position);
            base.ItemLongClick += (s, e) =>
            {
                e.Handled = ItemLongClick != null;
                MvxItemCommands.Run(ItemLongClick, Adapter, e.Position);
            };
        }

        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            set
            {
                var existing = Adapter;
                if (existing != null && value != null && value.ItemsSource == null) value.ItemsSource = existing.ItemsSource;
                base.Adapter = value;
            }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set { if (Adapter != null) Adapter.ItemsSource = value; }
        }

        public int ItemTemplateId
        {
            get => Adapter?.ItemTemplateId ?? 0;
            set { if (Adapter != null) Adapter.ItemTemplateId = value; }
        }

        public new ICommand ItemClick { get; set; }
        public new ICommand ItemLongClick { get; set; }
    }

    /// <summary>A Spinner with an MvxAdapter; SelectedItem (two-way through SelectedItemChanged) and HandleItemSelected.</summary>
    public class MvxSpinner : Spinner
    {
        object _selectedItem;

        public MvxSpinner(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context)) { }

        public MvxSpinner(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            if (adapter != null)
            {
                adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
                adapter.DropDownItemTemplateId = MvxAttributeHelpers.ReadDropDownListItemTemplateId(context, attrs);
                Adapter = adapter;
            }
            ItemSelected += (s, e) =>
            {
                var item = Adapter?.GetRawItem(e.Position);
                if (Equals(item, _selectedItem)) return;
                _selectedItem = item;
                SelectedItemChanged?.Invoke(this, EventArgs.Empty);
                if (HandleItemSelected?.CanExecute(item) == true) HandleItemSelected.Execute(item);
            };
        }

        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            set => base.Adapter = value;
        }

        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set { if (Adapter != null) Adapter.ItemsSource = value; }
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                var position = Adapter?.GetPosition(value) ?? -1;
                if (position >= 0) SetSelection(position);
            }
        }

        public event EventHandler SelectedItemChanged;
        public ICommand HandleItemSelected { get; set; }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat.Widget
{
    /// <summary>The AppCompat bindable spinner (same behaviour as MvxSpinner).</summary>
    public class MvxAppCompatSpinner : MvvmCross.Platforms.Android.Binding.Views.MvxSpinner
    {
        /// <summary>
        /// This class derives from MvxSpinner, so in this stub it is a plain Spinner. The MvvmCross
        /// class derives from AppCompatSpinner.
        /// </summary>
        public MvxAppCompatSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    /// <summary>The bindable recycler list (ItemsSource, MvxItemTemplate, ItemClick, ItemLongClick), shown through
    /// the platform list view.</summary>
    public class MvxRecyclerView : MvvmCross.Platforms.Android.Binding.Views.MvxListView
    {
        /// <summary>
        /// In this stub it is a ListView fed by an MvxAdapter. The MvvmCross class derives from
        /// RecyclerView and works through a recycler adapter, view holders and a layout manager.
        /// </summary>
        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
