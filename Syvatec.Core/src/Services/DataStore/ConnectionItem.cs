using System;
using MvvmCross;
using SQLite;
using Syvatec.Core.Interfaces;

namespace Syvatec.Core.Services.DataStore
{
    /// <summary>
    /// A saved server connection, stored in the local database. The password is only held for the
    /// login in progress and never stored; a remembered login keeps the token instead.
    /// </summary>
    public class ConnectionItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string SyvatecHost { get; set; }
        public bool IsSecure { get; set; }
        public string UserName { get; set; }
        [Ignore]
        public string Password { get; set; }
        public bool RememberPassword { get; set; }
        public string AuthToken { get; set; }
        public string Environment { get; set; }
        public string LockSession { get; set; }
        public bool IsFavorite { get; set; }
        public DateTime LastExecution { get; set; }

        /// <summary>
        /// List group: favourites first ("Favorites" sorts after "Connections", and lists order it
        /// descending).
        /// </summary>
        [Ignore]
        public string Group => IsFavorite ? "Favorites" : "Connections";

        /// <summary>
        /// Recency group of the last login, see Utils.Recent.
        /// </summary>
        [Ignore]
        public string Recent => Utils.Recent(LastExecution);

        /// <summary>
        /// Saves the changed connection.
        /// </summary>
        public void Update()
        {
            Mvx.Resolve<IConnectionService>().Update(this);
        }
    }
}
