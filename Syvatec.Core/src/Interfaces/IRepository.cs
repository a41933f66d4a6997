/*
 * Declares storage for two kinds of item. Connection items are kept as a list with add, delete and
 * update. Setting items are kept in a string-keyed dictionary.
 */
using System.Collections.Generic;
using Syvatec.Core.Services.DataStore;


namespace Syvatec.Core.Interfaces
{
    public interface IRepository
    {
        List<ConnectionItem> Connections { get; }
        void Add(ConnectionItem item);
        void Delete(ConnectionItem item);
        void Update(ConnectionItem item);
        /// <summary>
        /// Settings offer only add and update, with no delete as Connections have.
        /// </summary>
        Dictionary<string, SettingItem> Settings { get; }
        void Add(SettingItem item);
        void Update(SettingItem item);
    }
}
