/*
 * Tracks dynamic objects to dispose, and for each container the keys to remove from it, and undoes
 * both when disposed. Add(container) registers an object for disposal. Add(key, container) records
 * the key against its container, except for keys starting with "_", which can instead hand a child
 * object over to the container's own NativeCollector. Dispose queues a background task that
 * removes recorded keys, disposes registered objects and then drops both dictionaries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syvatec.Core.ViewModels;
namespace Syvatec.Core.Services
{
	/// <summary>
	/// Dynamic collector.
	/// </summary>
	public class DynamicCollector : IDisposable
	{
		/// <summary>
		/// Each container maps to the keys added to it through this collector; a key added twice is
		/// listed twice.
		/// </summary>
		private ConcurrentDictionary<DynamicObject, List<string>> _collector = new ConcurrentDictionary<DynamicObject, List<string>>();
		/// <summary>
		/// Used as a set of objects to dispose; every shown write stores false, and only the keys
		/// are read.
		/// </summary>
		private ConcurrentDictionary<DynamicObject, bool> _objects = new ConcurrentDictionary<DynamicObject, bool>();
		private bool disposed = false;
        /// <summary>
        /// Add dynamic object.
        /// </summary>
        /// <param name="container">Container.</param>
        public void Add(DynamicObject container)
		{
			if (container != null)
			{
				if (!_objects.ContainsKey(container))
				{
					_objects.TryAdd(container, false);
				}
			}
		}
        /// <summary>
        /// Remove the specified container.
        /// </summary>
        /// <param name="container">Container.</param>
        public void Remove(DynamicObject container)
        {
			if (container != null)
			{
				if (_objects.ContainsKey(container))
				{
					bool value;
					_objects.TryRemove(container, out value);
				}

			}
        }
        /// <summary>
        /// Add the specified key and container.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="container">Container.</param>
        public void Add(string key, DynamicObject container)
		{
			// Underscore keys are never recorded; if the container belongs to another collector,
			// the child moves to that collector and this one no longer disposes it.
			if (key.StartsWith("_"))
			{
				if ((container.NativeCollector != null) && (container.NativeCollector != this))
				{
					var obj = (container[key] as DynamicObject);

					if (obj != null)
					{
						if (_objects.ContainsKey(obj))
						{
							bool value;
							_objects.TryRemove(obj, out value);
							container.NativeCollector?.Add(obj);
						}
					}
				}
				return;
			}
			if (!_collector.ContainsKey(container))
			{
				_collector.TryAdd(container, new List<string>());
			}
			_collector[container].Add(key);
		}
		protected void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// Cleanup runs on a task, so Dispose returns and disposed is set before keys are
				// removed or objects disposed.
				Task.Run(() => 
				{
					if (disposing)
					{
						foreach (var container in _collector.Keys)
						{
							foreach (var key in _collector[container])
							{
								// A failing removal is swallowed so the remaining keys are still
								// processed.
								try
								{
									container.Remove(key);
								}
								catch (Exception) { }
							}
						}

						_collector.Clear();

						foreach (var obj in _objects.Keys.ToList())
						{
							try
							{
								obj?.Dispose();
							}
							catch (Exception) { }
						}
						_objects.Clear();
					}

					_collector = null;
					_objects = null;
				});
				disposed = true;
			}
		}
		public void Dispose()
		{
			Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~DynamicCollector()
        {
            Dispose(false);
        }
    }
}
