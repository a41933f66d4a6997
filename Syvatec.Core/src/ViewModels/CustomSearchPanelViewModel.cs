/*
 * Drives a dialog that edits one custom search panel. The dialog has two modes, switched by
 * EditProperty: the panel itself (description, custom filter, users, groups and its list of search
 * properties) or a single property of that panel. Prepare takes the panel and starts loading its
 * root sub-properties in the background. ShowCommand switches to property mode for one row of
 * Items. DrillDownCommand and BackCommand move through nested sub-properties using two stacks kept
 * in step. SaveCommand either writes the edited property back into the panel's property array or
 * sends the whole panel to the service. Validate is shared by SaveCommand's can-execute check and
 * CanSaveEnabled.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.UI;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services.Messages;
using Plugin.DeviceInfo;

namespace Syvatec.Core.ViewModels
{
    /// <summary>
    /// The base type's generic parameter is the panel handed to Prepare. Dispose and Closing both
    /// drop the two messenger subscriptions made in the constructor.
    /// </summary>
    public class CustomSearchPanelViewModel : BaseViewModel<jsonCustomSearchPanel>, IDisposable
    {
        // Variables declaration
        private readonly ISyvatecService _syvatecService;
        private readonly IMvxMessenger _messanger;
        /// <summary>
        /// The tokens returned by Subscribe are kept so that UnsubscribeAll can hand them back to
        /// the messenger.
        /// </summary>
        private readonly MvxSubscriptionToken _tokenDeleteComamnd, _tokenSelectedComamnd;

        //Dispose
        bool disposed;

        // Variable Variables declaration
        private string _title;
        private bool _isScrollable;
        private MvxCommand _saveCommand; private bool _editProperty; private MvxCommand _cancelCommand;

        private jsonCustomSearchPanel _panel;
        private jsonSubProperty _mainSubProperty;
        /// <summary>
        /// Holds the root sub-property load started in Prepare, so that DoShow can await it before
        /// it reads _mainSubProperty.
        /// </summary>
        private Task _mainSubPropertyLoad;
        private string _description, _descriptionError;
        private DynamicObject[] _users, _userGroups;
        private string _customFilter, _customFilterError;
        private bool _customFilterVisible;
        /// <summary>
        /// After Refresh, this list is the panel's properties plus two trailing "add" rows when
        /// AddInTable is true, so its count is two more than the real property count.
        /// </summary>
        private ObservableCollection<jsonSearchPanelProperty> _items; private bool _itemsError;
        private MvxCommand<jsonSearchPanelProperty> _deleteCommand, _showCommand;
        /// <summary>
        /// Navigation depth at which an existing nested property was opened. DoBack leaves property
        /// mode when the stack returns to this depth rather than popping further. Example: opening
        /// "a.b.c" pushes a and b, so start_nav is 2 and the first Back exits. DoDrillDown resets
        /// it to 0.
        /// </summary>
        private int start_nav;
        private jsonSearchPanelProperty _property;
        private bool _propertyIsCustom;
        private string _propertyDescription, _propertyDescriptionError;
        private int _propertySearchMode; private string _propertySearchModeError;
        private bool _advancedProperty;
        private string _propertyDefaultValue, _propertyMandatory, _propertyVisible;
        private string _propertyName, _propertyNameError;
        private DynamicObject _propertyCustomTypeName;
        private string _propertyCustomTypeNameError;
        private string _propertyFilter;
        private ObservableCollection<jsonProperty> _propertyItems; private bool _propoertyItemsError;
        private MvxCommand<jsonProperty> _drillDownCommand; private MvxCommand _backCommand;
        /// <summary>
        /// Two stacks pushed and popped together: _navTitle holds display labels for BreadCrumb,
        /// and _navProperty holds member names for building paths. The top is the deepest level, so
        /// Reverse() gives root-first order.
        /// </summary>
        private Stack<string> _navTitle = new Stack<string>();
        private Stack<string> _navProperty = new Stack<string>();

        // Constructor

        public CustomSearchPanelViewModel(ISyvatecService syvatecService, IMvxMessenger messanger, IMvxNavigationService navigationService) : base(navigationService)
        {
            // Startup
            _syvatecService = syvatecService;

            _messanger = messanger;
            // Delete requests and property selections arrive as messages rather than as direct
            // calls from the view.
            _tokenDeleteComamnd = messanger.Subscribe<DeleteSearchPanelMessage>(OnDeleteCommand);
            _tokenSelectedComamnd = messanger.Subscribe<SelectPropertyMessage>(OnSelectCommand);
        }

        /// <summary>
        /// Called from both Closing and Dispose. The null-conditional operator covers the case
        /// where no messenger is set.
        /// </summary>
        private void UnsubscribeAll()
        {
            _messanger?.Unsubscribe<DeleteSearchPanelMessage>(_tokenDeleteComamnd);
            _messanger?.Unsubscribe<SelectPropertyMessage>(_tokenSelectedComamnd);
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops. The disposing argument is not
        /// checked, so the finalizer path does the same unsubscribe and clearing as an explicit
        /// Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                UnsubscribeAll();
                _title = null;

                _mainSubProperty = null;
                _description = null; _descriptionError = null;
                _users = null; _userGroups = null;
                _customFilter = null; _customFilterError = null;
                _items?.Clear(); _items = null;

                _navTitle?.Clear(); _navTitle = null;
                _navProperty?.Clear(); _navProperty = null;
                _property = null;
                _propertyDescription = null; _propertyDescriptionError = null;
                _propertySearchModeError = null;
                _propertyDefaultValue = null;
                _propertyMandatory = null;
                _propertyVisible = null;
                _propertyName = null; _propertyNameError = null;
                _propertyCustomTypeName = null;
                _propertyCustomTypeNameError = null;
                _propertyFilter = null;
                _propertyItems?.Clear(); _propertyItems = null;

                // The panel object received in Prepare is disposed here along with the view model.
                _panel?.Dispose();
                _panel = null;
                _saveCommand = null; _showCommand = null; _cancelCommand = null; _deleteCommand = null; _drillDownCommand = null; _backCommand = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A finalizer that runs without an explicit Dispose still unsubscribes from the messenger.
        /// </summary>
        ~CustomSearchPanelViewModel() { Dispose(false); }

        //Properties

        public bool AddInTable { get; set; } = true;

        /// <summary>
        /// True only when the device idiom reported by the DeviceInfo plugin is Phone.
        /// </summary>
        public bool IsPhone { get { return CrossDeviceInfo.Current.Idiom == Plugin.DeviceInfo.Abstractions.Idiom.Phone; } }

        public string Title { get { return _title; } set { SetProperty(ref _title, value); } }

        public bool IsScrollable { get { return _isScrollable; } set { SetProperty(ref _isScrollable, value); } }

        //Methods

        public event EventHandler CloseDialog;

        /// <summary>
        /// Closing is done by whoever handles CloseDialog. The view model itself only raises the
        /// event.
        /// </summary>
        public void Close() { CloseDialog?.Invoke(this, EventArgs.Empty); }

        /// <summary>
        /// Drops the messenger subscriptions without clearing any state.
        /// </summary>
        public void Closing()
        {
            UnsubscribeAll();
        }

        /// <summary>
        /// Loads the editor from the panel. The fields are filled immediately, and the sub-property
        /// tree keeps loading afterwards.
        /// </summary>
        public override void Prepare(jsonCustomSearchPanel panel)
        {
            _panel = panel;

            IsBusy = true;
            // The root sub-properties load in the background and Prepare does not wait for them.
            // The result always goes to _mainSubProperty; DoShow waits for it before editing.
            _mainSubPropertyLoad = Task.Run(async () =>
            {
                _mainSubProperty = await _syvatecService.GetSubPropertiesAsync(_panel.classname);
            });

            Description = _panel.description;
            CustomFilter = _panel.customfilter;
            // A panel that arrives with a non-empty custom filter is edited as a filter and not as
            // a property list. Validate checks the filter or the Items list according to this
            // flag.
            CustomFilterVisible = !string.IsNullOrEmpty(_panel.customfilter);

            Users = _panel.users; UserGroups = _panel.usergroups;

            Title = TextSource.GetText("Search Panel");
            // Both stacks are empty at this point, so the view learns that the breadcrumb is
            // hidden.
            RaisePropertyChanged(() => BreadCrumbVisible);

            // This 200 ms delayed reset of IsBusy is repeated by each busy operation in the class.
            // It fires on a timer and does not wait for the background load.
            Task.Delay(200).ContinueWith((e) => IsBusy = false);
        }

        //SaveCommand

        public MvxCommand SaveCommand { get { _saveCommand = _saveCommand ?? new MvxCommand(DoSave, Validate); return _saveCommand; } }

        /// <summary>
        /// Each read calls Validate again. A binding that refreshes CanSaveEnabled therefore also
        /// refreshes the error texts that Validate sets.
        /// </summary>
        public bool CanSaveEnabled { get { return Validate(); } }

        /// <summary>
        /// Returns true only when every check in the active mode passes. Each check runs even after
        /// an earlier one fails, so all error fields are set or cleared in one pass.
        /// </summary>
        private bool Validate()
        {
            bool validate = true;

            if (EditProperty) //Validate Property Edit
            {
                if (string.IsNullOrEmpty(Property_Description)) { Property_DescriptionError = TextSource.GetText("Required"); validate = false; }
                else { Property_DescriptionError = string.Empty; }

                // A negative search mode counts as unselected. Zero passes.
                if (Property_SearchMode < 0) { Property_SearchModeError = TextSource.GetText("Required"); validate = false; }
                else { Property_SearchModeError = string.Empty; }

                if (Property_IsCustom) //Property.IsCustom
                {
                    if (string.IsNullOrEmpty(Property_Name)) { Property_NameError = TextSource.GetText("Required"); validate = false; }
                    else { Property_NameError = string.Empty; }

                    if (Property_CustomTypeName == null) { Property_CustomTypeNameError = TextSource.GetText("Required"); validate = false; }
                    else { Property_CustomTypeNameError = string.Empty; }

                }
                else //PropertyItems visible
                {
                    // A non-custom property needs exactly one selected sub-property. Zero or two
                    // selected rows both set Property_ItemsError.
                    if (Property_Items != null)
                    {
                        var selects = Property_Items.Where(i => i.Selected).Count();

                        if (selects != 1) { Property_ItemsError = true; validate = false; }
                        else { Property_ItemsError = false; }
                    }
                    else { Property_ItemsError = true; validate = false; }
                }
            }
            else //Validate SearchPanel
            {
                if (string.IsNullOrEmpty(Description)) { DescriptionError = TextSource.GetText("Required"); validate = false; }
                else { DescriptionError = string.Empty; }

                // When the custom filter is shown, only the filter text is checked and the
                // property list is ignored.
                if (CustomFilterVisible) //CustomFilter visible
                {
                    if (string.IsNullOrEmpty(CustomFilter)) { CustomFilterError = TextSource.GetText("Required"); validate = false; }
                    else { CustomFilterError = string.Empty; }
                }
                else //Items visible
                {
                    // With AddInTable set, two of the rows are the "add" placeholders, so a count
                    // of 2 or less means no real property. One real property gives a count of 3,
                    // which passes. When Items is null, ItemsError is left as it was and this
                    // check does not fail.
                    if (Items != null)
                        if (AddInTable && Items.Count <= 2) { ItemsError = true; validate = false; }
                        else { ItemsError = false; }
                }
            }

            return validate;
        }

        /// <summary>
        /// In property mode the edit is applied only to the in-memory panel. Only panel mode calls
        /// the service. Either way, DoCancel runs at the end.
        /// </summary>
        private async void DoSave()
        {
            IsBusy = true;

            try
            {
                if (EditProperty) //Save Property in search panel properties
                {
                    // _property is the row object taken from Items, so these assignments change it
                    // in place. For an existing property that row is the same object held in
                    // _panel.properties.
                    _property.defaultvalue = Property_DefaultValue;
                    _property.description = Property_Description;
                    _property.filter = Property_Filter;
                    _property.mandatory = Property_Mandatory;
                    _property.searchmode = Property_SearchMode;
                    _property.visible = Property_Visible;

                    if (Property_IsCustom) //IsCustom
                    {
                        _property.name = Property_Name;
                        _property.customtypename = Property_CustomTypeName;
                        _property.property = null;
                    }
                    else //Property
                    {
                        // Name of the single selected sub-property, which is the one Validate
                        // requires.
                        var prop = Property_Items.Where(i => i.Selected).Select(i => i.name).FirstOrDefault();

                        // An empty Property_Name means the stored name is the selected member
                        // itself. A non-empty one is kept as the name, together with the custom
                        // type.
                        if (string.IsNullOrEmpty(Property_Name))
                        {
                            _property.customtypename = null;
                            _property.name = prop;
                        }
                        else
                        {
                            _property.customtypename = Property_CustomTypeName;
                            _property.name = Property_Name;
                        }

                        // Builds the dotted path root-first. With stacks a (bottom) and b (top)
                        // and a selected member c, Reverse gives "a.b" and the result is "a.b.c".
                        // At root level the result is just "c".
                        _property.property = _navProperty.Count > 0 ? string.Join(".", _navProperty.Reverse().ToArray()) + "." + prop : prop;
                    }

                    var props = new List<jsonSearchPanelProperty>(_panel.properties);

                    // A new property, such as a placeholder row from Refresh, is not in the array
                    // yet and is appended. An edited existing one is already there, and the array
                    // is left as it is.
                    if (!props.Contains(_property))
                    {
                        props.Add(_property);
                        _panel.properties = props.ToArray();
                    }

                    props.Clear(); props = null;
                }
                else //Savepanel
                {
                    _panel.description = Description;
                    _panel.customfilter = CustomFilter;
                    _panel.users = Users;
                    _panel.usergroups = UserGroups;

                    try
                    {
                        await _syvatecService.InsertCustomSearchPanel(_panel);

                        // The panel either triggers a service-side function or publishes a clone
                        // of itself to other subscribers.
                        if (_panel.UpdateOnClose)
                        {
                            await _syvatecService.ExecSearchPanelFunctionAsync();
                        }
                        else
                        {
                            var m = new UpdateCustomSearchPanelMessage(this, _panel.Clone());
                            _messanger.Publish(m);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed save shows the exception message with the translated "Done"
                        // button. DoCancel still runs afterwards and closes the dialog.
                        var done = _syvatecService.Translations["Done"] as string;
                        Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", ex.Message, done);
                    }
                }

                // After a property save this returns to the panel list. After a panel save it
                // closes the dialog.
                DoCancel();
            }
            finally { Task.Delay(200).ContinueWith((e) => IsBusy = false); }
        }

        //Edit Property

        public bool EditProperty
        {
            get { return _editProperty; }
            // Inverse_EditProperty is derived from the same field, so it is raised together with
            // EditProperty.
            set { SetProperty(ref _editProperty, value); RaisePropertyChanged(() => Inverse_EditProperty); }
        }

        public bool Inverse_EditProperty { get { return !_editProperty; } }

        /// <summary>
        /// CloseVisible and BackVisible are computed on read and are not raised by the EditProperty
        /// setter. DoCancel and DoBack raise them explicitly.
        /// </summary>
        public bool CloseVisible => !EditProperty;
        public bool BackVisible => EditProperty;

        //CancelCommand

        public MvxCommand CancelCommand { get { _cancelCommand = _cancelCommand ?? new MvxCommand(DoCancel); return _cancelCommand; } }

        /// <summary>
        /// In property mode this discards the edit and rebuilds the panel list. In panel mode it
        /// closes the dialog.
        /// </summary>
        private void DoCancel()
        {
            if (EditProperty)
            {
                EditProperty = false;

                ClearEdit();

                RaisePropertyChanged(() => CloseVisible);
                RaisePropertyChanged(() => BackVisible);

                Refresh();
            }
            else Close();
        }

        //SearchPanel 

        public event EventHandler RefreshListView;

        /// <summary>
        /// Raising CanSaveEnabled makes the binding run Validate again, so the error text follows
        /// the typed value.
        /// </summary>
        public string Description { get { return _description; } set { SetProperty(ref _description, value); RaisePropertyChanged(() => CanSaveEnabled); } }

        public string DescriptionError { get { return _descriptionError; } set { SetProperty(ref _descriptionError, value); } }

        public DynamicObject[] Users { get { return _users; } set { SetProperty(ref _users, value); } }

        public DynamicObject[] UserGroups { get { return _userGroups; } set { SetProperty(ref _userGroups, value); } }

        public string CustomFilter
        {
            get { return _customFilter; }
            // Changing the filter also tells the list view to redraw and the scroll state to
            // update.
            set
            { SetProperty(ref _customFilter, value); RefreshListView?.Invoke(this, EventArgs.Empty); RaisePropertyChanged(() => IsScrollable); RaisePropertyChanged(() => CanSaveEnabled); }
        }

        public string CustomFilterError { get { return _customFilterError; } set { SetProperty(ref _customFilterError, value); } }

        public bool CustomFilterVisible { get { return _customFilterVisible; } set { SetProperty(ref _customFilterVisible, value); RaisePropertyChanged(() => CanSaveEnabled); } }

        public ObservableCollection<jsonSearchPanelProperty> Items { get { return _items; } set { SetProperty(ref _items, value); } }

        public bool ItemsError { get { return _itemsError; } set { SetProperty(ref _itemsError, value); RaisePropertyChanged(() => ItemsColorError); } }
        /// <summary>
        /// Pure red when the property list fails validation, black otherwise.
        /// </summary>
        public MvxColor ItemsColorError { get { return ItemsError ? new MvxColor(255, 0, 0) : new MvxColor(0, 0, 0); } }

        /// <summary>
        /// Closes the row's context menu first, then routes the deletion through DeleteCommand.
        /// </summary>
        private void OnDeleteCommand(DeleteSearchPanelMessage message)
        {
            //Close context menu
            CloseContextMenu?.Invoke(this, new EventArgs());

            DeleteCommand.Execute(message.Property);
        }

        public event AsyncEventHandler CloseContextMenu;

        /// <summary>
        /// Single selection: only the row carried by the message stays selected. Its label then
        /// overwrites the property description.
        /// </summary>
        private void OnSelectCommand(SelectPropertyMessage message)
        {
            if (Property_Items != null)
                foreach (var item in Property_Items) { item.Selected = (item == message.Property); }

            Property_Description = message.Property.label;
            RaisePropertyChanged(() => CanSaveEnabled);
        }

        public MvxCommand<jsonSearchPanelProperty> DeleteCommand { get { _deleteCommand = _deleteCommand ?? new MvxCommand<jsonSearchPanelProperty>(DoDelete); return _deleteCommand; } }

        /// <summary>
        /// async void wrapper so that DeleteAsync can serve as a command handler.
        /// </summary>
        private async void DoDelete(jsonSearchPanelProperty item)
        {
            await DeleteAsync(item);
        }

        /// <summary>
        /// Asks for confirmation, then removes the property from the in-memory array only. The
        /// removal reaches the service when the panel is saved.
        /// </summary>
        public async Task DeleteAsync(jsonSearchPanelProperty item)
        {
            var del_result = await Mvx.Resolve<IDisplayDialog>()
                .DisplayAlert(string.Empty, string.Format(TextSource.GetText("Are you sure to delete '{0}' property?"), item.description),
                TextSource.GetText("Yes"), TextSource.GetText("No"));

            if (del_result)
            {
                IsBusy = true;

                try
                {
                    var props = new List<jsonSearchPanelProperty>(_panel.properties);

                    // Removal relies on the list's Equals comparison. An item that is not in the
                    // array leaves the array unchanged.
                    if (props.Contains(item))
                    {
                        props.Remove(item);
                        _panel.properties = props.ToArray();
                    }

                    props.Clear(); props = null;

                    Refresh();
                }
                finally { Task.Delay(200).ContinueWith((e) => IsBusy = false); }
            }
        }

        /// <summary>
        /// Rebuilds Items as the panel properties sorted by description. When AddInTable is set it
        /// appends two new placeholder rows that have no name, whose IsCustom flag chooses between
        /// a regular and a custom property in DoShow.
        /// </summary>
        public void Refresh()
        {
            var props = new ObservableCollection<jsonSearchPanelProperty>(_panel.properties.OrderBy(i => i.description).ToList());
            if (AddInTable)
            {
                props.Add(new jsonSearchPanelProperty { description = TextSource.GetText("AddProperty"), IsCustom = false });
                props.Add(new jsonSearchPanelProperty { description = TextSource.GetText("AddCustomProperty"), IsCustom = true });
            }

            Items = props; props = null;

            RaisePropertyChanged(() => CanSaveEnabled);
            RefreshListView?.Invoke(this, EventArgs.Empty);
            RaisePropertyChanged(() => IsScrollable);
        }

        //ShowCommand

        public MvxCommand<jsonSearchPanelProperty> ShowCommand { get { _showCommand = _showCommand ?? new MvxCommand<jsonSearchPanelProperty>(DoShow); return _showCommand; } }

        /// <summary>
        /// Enters property mode for the given row. The body runs inside Task.Run and the method
        /// returns once that work is queued, so IsBusy is reset on the 200 ms timer whatever the
        /// load takes.
        /// </summary>
        private void DoShow(jsonSearchPanelProperty item)
        {
            IsBusy = true;

            try
            {
                ClearEdit();

                // Set after ClearEdit, which resets _property to null.
                _property = item;

                Task.Run(async () =>
                {
                    // Waits for the root sub-property load from Prepare so that _mainSubProperty
                    // is available below.
                    await _mainSubPropertyLoad;
                    EditProperty = true;

                    // A non-empty name marks an existing property. Among those, an empty property
                    // path means a custom property that is edited by name only.
                    if (!string.IsNullOrEmpty(item.name))
                    {
                        if (string.IsNullOrEmpty(item.property)) { Property_IsCustom = true; Property_Name = item.name; }
                        else
                        {
                            Property_IsCustom = false;
                            // Fetches one label for each level of the path, which becomes the
                            // breadcrumb.
                            var descriptions = await _syvatecService.GetSubPropertiesLabelAsync(_panel.classname + "." + item.property);

                            // Splits the path into parent segments and the final member. For
                            // "a.b.c", a and b are pushed with descriptions[0] and
                            // descriptions[1], c is the member, and start_nav becomes 2.
                            var props_item = item.property.Split('.').ToList();
                            var prop_item = props_item.Last();
                            props_item.RemoveAt(props_item.Count - 1);

                            var i = 0;
                            foreach (var it in props_item)
                            {
                                _navTitle.Push(descriptions[i++]);
                                _navProperty.Push(it);
                            }

                            start_nav = _navProperty.Count;

                            // A name equal to the final member means no separate name was stored,
                            // so the name field stays empty.
                            if (prop_item == item.name) { Property_Name = string.Empty; }
                            else { Property_Name = item.name; }

                            // A top-level member uses the cached root list. A nested one reloads
                            // its parent path.
                            if (props_item.Count == 0) { SetPropertyItems(_mainSubProperty); }
                            else { await SetPropertyItems(_panel.classname + "." + string.Join(".", _navProperty.Reverse().ToArray())); }

                            // Re-marks the stored member as the selected row.
                            foreach (var it in Property_Items) { it.Selected = it.name.Equals(prop_item); }
                        }

                        Property_CustomTypeName = item.customtypename;
                        Property_DefaultValue = item.defaultvalue;
                        Property_Description = item.description;
                        Property_Filter = item.filter;
                        Property_Mandatory = item.mandatory;
                        Property_SearchMode = item.searchmode;
                        Property_Visible = item.visible;

                        // The advanced section opens when any advanced field already has a value.
                        // Because && binds tighter than ||, a custom type and a separate name
                        // count only for non-custom properties.
                        if (Property_CustomTypeName != null && !Property_IsCustom || !string.IsNullOrEmpty(Property_DefaultValue) || !string.IsNullOrEmpty(Property_Filter) ||
                            !string.IsNullOrEmpty(Property_Mandatory) || (!string.IsNullOrEmpty(Property_Name) && !Property_IsCustom) || !string.IsNullOrEmpty(Property_Visible))
                        {
                            AdvancedProperty = true;
                        }
                        else { AdvancedProperty = false; }
                    }
                    else
                    {
                        // A placeholder row from Refresh takes its mode from IsCustom. Only the
                        // regular mode shows the root sub-property list.
                        if (item.IsCustom) Property_IsCustom = true;
                        else { Property_IsCustom = false; SetPropertyItems(_mainSubProperty); }

                        Property_CustomTypeName = null;
                        Property_DefaultValue = string.Empty;
                        Property_Description = string.Empty;
                        Property_Filter = string.Empty;
                        Property_Mandatory = string.Empty;
                        Property_Name = string.Empty;
                        Property_SearchMode = 0;
                        Property_Visible = string.Empty;
                        AdvancedProperty = false;
                        if (!Property_IsCustom)
                        {
                            RaisePropertyChanged(() => BreadCrumb);
                            RaisePropertyChanged(() => BreadCrumbVisible);
                        }
                    }
                });
            }
            finally { Task.Delay(200).ContinueWith((e) => IsBusy = false); }
        }

        // PropertyClasse

        public event EventHandler RefreshPropertyListView;

        /// <summary>
        /// Resets every edit field, error text and navigation level. Root records are unselected
        /// because the cached root objects are reused for each edit and keep their Selected flags.
        /// </summary>
        private void ClearEdit()
        {
            if (_mainSubProperty != null)
                foreach (var i in _mainSubProperty.records) i.Selected = false;

            Property_IsCustom = false;
            Property_CustomTypeName = null;
            Property_DefaultValue = string.Empty;
            Property_Description = string.Empty;
            Property_Filter = string.Empty;
            Property_Mandatory = string.Empty;
            Property_Name = string.Empty;
            Property_SearchMode = 0;
            Property_Visible = string.Empty;

            // SetPropertyItems builds a new collection each time, so clearing it does not remove
            // the cached records.
            Property_Items?.Clear();

            Property_CustomTypeNameError = string.Empty;
            Property_DescriptionError = string.Empty;
            Property_SearchModeError = string.Empty;
            Property_NameError = string.Empty;

            AdvancedProperty = false;

            _navTitle.Clear();
            _navProperty.Clear();
            start_nav = 0;
            RaisePropertyChanged(() => BreadCrumbVisible);

            _property = null;
        }

        /// <summary>
        /// Chooses between the custom branch and the sub-property branch in Validate and DoSave.
        /// </summary>
        public bool Property_IsCustom { get { return _propertyIsCustom; } set { SetProperty(ref _propertyIsCustom, value); } }

        public string Property_Description { get { return _propertyDescription; } set { SetProperty(ref _propertyDescription, value); RaisePropertyChanged(() => CanSaveEnabled); } }

        public string Property_DescriptionError { get { return _propertyDescriptionError; } set { SetProperty(ref _propertyDescriptionError, value); } }

        public int Property_SearchMode { get { return _propertySearchMode; } set { SetProperty(ref _propertySearchMode, value); RaisePropertyChanged(() => CanSaveEnabled); } }

        public string Property_SearchModeError { get { return _propertySearchModeError; } set { SetProperty(ref _propertySearchModeError, value); } }

        public bool AdvancedProperty { get { return _advancedProperty; } set { SetProperty(ref _advancedProperty, value); } }

        public string Property_DefaultValue { get { return _propertyDefaultValue; } set { SetProperty(ref _propertyDefaultValue, value); } }

        public string Property_Mandatory { get { return _propertyMandatory; } set { SetProperty(ref _propertyMandatory, value); } }

        public string Property_Visible { get { return _propertyVisible; } set { SetProperty(ref _propertyVisible, value); } }

        public string Property_Name
        {
            get { return _propertyName; }
            set
            {
                SetProperty(ref _propertyName, value);
                RaisePropertyChanged(() => IsEmpty_Property_Name);
                // The name is validated only for custom properties, so only then does a change
                // trigger revalidation.
                if (Property_IsCustom) RaisePropertyChanged(() => CanSaveEnabled);
            }
        }

        /// <summary>
        /// Lets the view react to whether a separate name has been entered.
        /// </summary>
        public bool IsEmpty_Property_Name { get { return string.IsNullOrEmpty(_propertyName); } }

        public string Property_NameError { get { return _propertyNameError; } set { SetProperty(ref _propertyNameError, value); } }

        public DynamicObject Property_CustomTypeName
        {
            get { return _propertyCustomTypeName; }
            set
            {
                SetProperty(ref _propertyCustomTypeName, value);
                // As with the name, the custom type is validated only in custom mode.
                if (Property_IsCustom) RaisePropertyChanged(() => CanSaveEnabled);
            }
        }

        public string Property_CustomTypeNameError { get { return _propertyCustomTypeNameError; } set { SetProperty(ref _propertyCustomTypeNameError, value); } }

        public string Property_Filter { get { return _propertyFilter; } set { SetProperty(ref _propertyFilter, value); } }

        public ObservableCollection<jsonProperty> Property_Items { get { return _propertyItems; } set { SetProperty(ref _propertyItems, value); } }

        public bool Property_ItemsError { get { return _propoertyItemsError; } set { SetProperty(ref _propoertyItemsError, value); RaisePropertyChanged(() => Property_ItemsColorError); } }

        /// <summary>
        /// Lets the view ask for the save state, property list, breadcrumb and scroll state to be
        /// refreshed together.
        /// </summary>
        public void RefreshProperty()
        {
            RaisePropertyChanged(() => CanSaveEnabled);
            RefreshPropertyListView?.Invoke(this, EventArgs.Empty);
            RaisePropertyChanged(() => BreadCrumbVisible);
            RaisePropertyChanged(() => IsScrollable);
        }

        /// <summary>
        /// Uses a different red from ItemsColorError for the property list's error state.
        /// </summary>
        public MvxColor Property_ItemsColorError { get { return Property_ItemsError ? new MvxColor(231, 73, 46) : new MvxColor(0, 0, 0); } }

        /// <summary>
        /// Joins the labels root-first with "§". Labels A and then B give "A§B".
        /// </summary>
        public string BreadCrumb { get { return string.Join("§", _navTitle.Reverse().ToArray()); } }

        /// <summary>
        /// Shown whenever at least one navigation level is pushed.
        /// </summary>
        public bool BreadCrumbVisible { get { return _navTitle.Count > 0; } }

        /// <summary>
        /// Wraps the async drill-down so that it can be bound as a command.
        /// </summary>
        public MvxCommand<jsonProperty> DrillDownCommand { get { _drillDownCommand = _drillDownCommand ?? new MvxCommand<jsonProperty>(async (i) => { await DoDrillDown(i); }); return _drillDownCommand; } }

        /// <summary>
        /// A row whose type is not property is a nested level: it is pushed and its children are
        /// loaded. A leaf row is only marked as selected.
        /// </summary>
        private async Task DoDrillDown(jsonProperty item)
        {
            if ((item != null) && (item.type != jsonProperty.EPropertyType.property))
            {
                IsBusy = true;
                try
                {
                    // After a manual drill-down, Back may unwind the whole path down to the root
                    // before it leaves property mode.
                    start_nav = 0;
                    _navTitle.Push(item.label);
                    _navProperty.Push(item.name);
                    // Example: classname "Order" with stack [Customer] gives the path
                    // "Order.Customer".
                    var _class = _panel.classname + "." + string.Join(".", _navProperty.Reverse().ToArray());
                    await SetPropertyItems(_class);
                }
                finally { Task.Delay(200).ContinueWith((e) => IsBusy = false); }
            }
            else if (item != null) item.Selected = true;
        }

        /// <summary>
        /// Outside property mode the result is only cached as the root list. Prepare fills
        /// _mainSubProperty directly.
        /// </summary>
        private async Task SetPropertyItems(string _class)
        {
            // The result only replaces the visible list in property mode. Otherwise it replaces
            // the cached root.
            jsonSubProperty sub_prop = await _syvatecService.GetSubPropertiesAsync(_class);

            if (EditProperty) SetPropertyItems(sub_prop);
            else _mainSubProperty = sub_prop;
        }

        /// <summary>
        /// Sorts selectable rows first, because descending order places true before false, and then
        /// by label.
        /// </summary>
        private void SetPropertyItems(jsonSubProperty sub_prop)
        {
            var props = new ObservableCollection<jsonProperty>(sub_prop.records.OrderByDescending(i => i.Selectable).ThenBy(i => i.label));

            Property_Items = props;

            RefreshPropertyListView?.Invoke(this, EventArgs.Empty);
            RaisePropertyChanged(() => IsScrollable);
            RaisePropertyChanged(() => BreadCrumb);
            RaisePropertyChanged(() => BreadCrumbVisible);
        }

        public MvxCommand BackCommand { get { _backCommand = _backCommand ?? new MvxCommand(DoBack); return _backCommand; } }

        /// <summary>
        /// At the root, or at the depth an existing property was opened with, Back leaves property
        /// mode without saving. Otherwise it pops one level and reloads that level's list.
        /// </summary>
        private async void DoBack()
        {
            IsBusy = true;

            try
            {
                await Task.Run(async () =>
                {
                    if ((_navProperty.Count == 0) || (_navProperty.Count == start_nav))
                    {
                        EditProperty = false;
                        ClearEdit();

                        // Items is raised so the panel list rebinds after property mode ends.
                        RaisePropertyChanged(() => Items);
                        RaisePropertyChanged(() => CloseVisible);
                        RaisePropertyChanged(() => BackVisible);
                        RefreshListView?.Invoke(this, EventArgs.Empty);
                        RaisePropertyChanged(() => IsScrollable);
                    }
                    else
                    {
                        _navTitle.Pop();
                        _navProperty.Pop();
                        var _class = _panel.classname + "." + string.Join(".", _navProperty.Reverse().ToArray());
                        // An empty stack means the root, which is served from the cache and not
                        // fetched again.
                        if (_navProperty.Count == 0) SetPropertyItems(_mainSubProperty);
                        else await SetPropertyItems(_class);
                    }
                });
            }
            finally { Task.Delay(200).ContinueWith((e) => IsBusy = false); }
        }
    }
}
