using System.Collections.Generic;
using System.Linq;
using SQLite;
using Syvatec.Core.Interfaces;

namespace Syvatec.Core.Services.DataStore
{
    /// <summary>
    /// Connections and settings in a local SQLite file. Both are read once when the repository is
    /// opened and kept in memory; every change is written through at once.
    /// </summary>
    public class Repository : IRepository
    {
        private readonly SQLiteConnection _database;
        private readonly object _lock = new object();

        public Repository(string databasePath)
        {
            _database = new SQLiteConnection(databasePath);
            _database.CreateTable<ConnectionItem>();
            _database.CreateTable<SettingItem>();
            Connections = _database.Table<ConnectionItem>().ToList();
            Settings = _database.Table<SettingItem>().ToDictionary(i => i.Key);
        }

        public List<ConnectionItem> Connections { get; private set; }

        public Dictionary<string, SettingItem> Settings { get; private set; }

        public void Add(ConnectionItem item)
        {
            lock (_lock)
            {
                _database.Insert(item);
                Connections.Add(item);
            }
        }

        public void Delete(ConnectionItem item)
        {
            lock (_lock)
            {
                _database.Delete(item);
                Connections.Remove(item);
            }
        }

        /// <summary>
        /// A connection that was never added (a quick connect) is not stored.
        /// </summary>
        public void Update(ConnectionItem item)
        {
            lock (_lock)
                _database.Update(item);
        }

        public void Add(SettingItem item)
        {
            lock (_lock)
            {
                _database.InsertOrReplace(item);
                Settings[item.Key] = item;
            }
        }

        public void Update(SettingItem item)
        {
            lock (_lock)
            {
                _database.InsertOrReplace(item);
                Settings[item.Key] = item;
            }
        }
    }
}
