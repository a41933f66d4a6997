using System.Collections.Generic;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.Services.Messages;

namespace Syvatec.Core.Services
{
    /// <summary>
    /// The saved connections over the repository; every change asks the connection lists to
    /// refresh. The repository is looked up on first use, since the platform registers it after
    /// the services.
    /// </summary>
    public class ConnectionService : IConnectionService
    {
        private readonly IMvxMessenger _messenger;
        private IRepository _repository;

        public ConnectionService(IMvxMessenger messenger)
        {
            _messenger = messenger;
        }

        private IRepository Repository => _repository ?? (_repository = Mvx.Resolve<IRepository>());

        public List<ConnectionItem> Connections => Repository.Connections;

        public void Add(ConnectionItem item)
        {
            Repository.Add(item);
            _messenger.Publish(new RefreshListMessage(this));
        }

        public void Update(ConnectionItem item)
        {
            Repository.Update(item);
            _messenger.Publish(new RefreshListMessage(this));
        }

        public void Delete(ConnectionItem item)
        {
            Repository.Delete(item);
            _messenger.Publish(new RefreshListMessage(this));
        }
    }
}
