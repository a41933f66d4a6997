namespace Syvatec.Core.Interfaces
{
    /// <summary>
    /// The control property a binding feeds. Producers and controls spell some properties
    /// differently, so those spellings are aliases sharing one value.
    /// </summary>
    public enum EBindingProperties
    {
        Visibility, Visible = Visibility, VISIBLE = Visibility,
        Enabled, ENABLED = Enabled, IsEnabled = Enabled,
        Disabled,
        Mandatory, IsMandatory = Mandatory, ismandatory = Mandatory,
        String, TEXT = String,
        Int, INTEGER = Int,
        Currency, DECIMAL = Currency,
        Prefix, PREFIX = Prefix,
        Suffix, SUFFIX = Suffix,
        Value, Date = Value, DateTime = Value, Time = Value,
        Bool, Checked = Bool,
        Selected, SelectedObject = Selected,
        Text, Title = Text,
        ErrorStatus, Validation = ErrorStatus,
        Error,
        BreadCrumb,
        HeaderText,
        Target,
        ItemsSource,
        ReloadItemSource,
        CheckedObject,
        Validators,
        NativeHighlightedItem,
        Invalidate,
        List,
        DynamicCount,
        Refresh,
        ItemsError
    }
}
