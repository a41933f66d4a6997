/*
 * Stores string values by key while remembering insertion order. Items maps key to value, Keys
 * maps position to key, and internal_index holds the last position handed out. Positional access
 * goes from position to key to value, and removal shifts later positions down to keep them
 * contiguous. Several IList members throw NotImplementedException, so only the implemented ones
 * can be used.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    public class jsonDictionary : IRestData, IPropertyToDictionary, IList
    {
        #region Local Variables
        bool disposed;
        /// <summary>
        /// Starts at -1 so the first Add receives position 0.
        /// </summary>
        int internal_index = -1;
        #endregion

        #region IPropertyToDictionary
        public ConcurrentDictionary<string, string> Items { get; set; } = new ConcurrentDictionary<string, string>();
        public ConcurrentDictionary<int, string> Keys { get; set; } = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// For example, Add("a","x") then Add("b","y") gives Keys {0:"a",1:"b"}. A non-string value
        /// is stored as null. A duplicate key keeps its first value in Items but still takes a new
        /// position in Keys.
        /// </summary>
        public void Add(string key, object value)
        {
            int index = Interlocked.Increment(ref internal_index);
            Items.TryAdd(key, value as string);
            Keys.TryAdd(index, key);
        }
        #endregion

        #region public object this[string key]
        public object this[string key]
        {
            // Throws KeyNotFoundException for an absent key.
            get { return Items[key]; }
        }
        #endregion

        #region public bool ContainsKey
        public bool ContainsKey(string key)
        {
            return Items.ContainsKey(key);
        }
        #endregion

        #region IRestData
        public T[] ToArray<T>()
        {
            throw new NotImplementedException();
        }

        public T ToValue<T>()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region DisposeClass

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Items?.Clear();
                    Keys?.Clear();
                }

                Items = null;
                Keys = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonDictionary()
        {
            Dispose(false);
        }
        #endregion

        #region DataProvider Implementation

        #region ICollection
        public bool IsFixedSize => true;
        public bool IsReadOnly => true;
        /// <summary>
        /// Counts positions, not distinct values.
        /// </summary>
        public int Count => Keys.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => throw new NotImplementedException();
        /// <summary>
        /// For example, with Keys {0:"a",1:"b"}, this[1] reads Keys[1]="b" and then Items["b"]. The
        /// setter turns a non-string value into null.
        /// </summary>
        public object this[int index]
        {
            get { return Items[Keys[index]]; }
            set { Items[Keys[index]] = value as string; }
        }
        #endregion

        #region IList
        public int Add(object value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resetting the counter to -1 makes the next Add start again at position 0.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
            Keys.Clear();
            Interlocked.Exchange(ref internal_index, -1);
        }

        /// <summary>
        /// Tests keys, not values.
        /// </summary>
        public bool Contains(object value)
        {
            return Items.ContainsKey(value as string);
        }


        /// <summary>
        /// Scans Keys linearly for the given key and returns its position, or -1 if the key is
        /// absent.
        /// </summary>
        public int IndexOf(object value)
        {
            return Keys.Where(i => i.Value == value as string).Select(i => i.Key).DefaultIfEmpty(-1).First();
        }

        public void Insert(int index, object value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// With Keys {0:"a",1:"b",2:"c"}, Remove("a") drops position 0. It then moves "b" to 0 and
        /// "c" to 1, stops at the missing 3, and lowers the counter from 2 to 1.
        /// </summary>
        public void Remove(object value)
        {
            Items.TryRemove(value as string, out _);

            var index = IndexOf(value);
            if (Keys.TryRemove(index, out _))
            {
                for (int i = index + 1; Keys.TryRemove(i, out var key); i++)
                    Keys[i - 1] = key;
                Interlocked.Decrement(ref internal_index);
            }
        }

        public void RemoveAt(int index)
        {
            // Resolves the key at the given position and then removes by key.
            Remove(Keys[index]);
        }
        public void CopyTo(Array array, int index)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Yields KeyValuePair&lt;int,string&gt; entries from Keys, not the values, in the order
        /// ConcurrentDictionary gives.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return Keys.GetEnumerator();
        }

        #endregion
        #endregion
    }
}
