using SQLite;

namespace Syvatec.Core.Services.DataStore
{
    /// <summary>
    /// One stored setting; the value is kept as text.
    /// </summary>
    public class SettingItem
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
