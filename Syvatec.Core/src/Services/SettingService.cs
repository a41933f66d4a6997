using System;
using System.Globalization;
using MvvmCross;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;

namespace Syvatec.Core.Services
{
    /// <summary>
    /// Settings kept as text in the repository, which is looked up on first use.
    /// </summary>
    public class SettingService : ISettingService
    {
        private IRepository _repository;

        private IRepository Repository => _repository ?? (_repository = Mvx.Resolve<IRepository>());

        /// <summary>
        /// A missing setting, or one whose text does not convert to T, reads as default(T).
        /// </summary>
        public T GetValue<T>(string key)
        {
            if (!Repository.Settings.TryGetValue(key, out var item) || item.Value == null)
                return default(T);
            try
            {
                return (T)Convert.ChangeType(item.Value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return default(T);
            }
        }

        public void Update(string key, string value)
        {
            if (Repository.Settings.TryGetValue(key, out var item))
            {
                item.Value = value;
                Repository.Update(item);
            }
            else
                Repository.Add(new SettingItem() { Key = key, Value = value });
        }
    }
}
