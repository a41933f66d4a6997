/*
 * Declares a store of connection items exposed as a list, with add, update and delete operations
 * on single items.
 */
using System.Collections.Generic;
using Syvatec.Core.Services.DataStore;

namespace Syvatec.Core.Interfaces
{
    public interface IConnectionService
    {
        List<ConnectionItem> Connections { get; }
        void Add(ConnectionItem item);
        void Update(ConnectionItem item);
        void Delete(ConnectionItem item);
    }
}
