/*
 * Keeps an indexed array of values and tells listeners when a slot changes. Set grows the array
 * through CheckArraySize and returns early when the new value equals the current one. Otherwise it
 * can dispose the replaced value, then writes the slot and calls NotifyOnChange for that index.
 * Children are registered per index, so a change at one index reaches only that index's children,
 * while the parameterless NotifyOnChange reaches all of them.
 */
using Syvatec.Core.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Syvatec.Core.Kernel
{
    class krnlArray : krnlValue, IDisposable
    {
        private bool disposed = false;

        public override krnlItem.EkrnlType Type { get => krnlItem.EkrnlType.array; }

        /// <summary>
        /// Maps an index to the children watching it; the inner dictionary serves as a concurrent
        /// set, and its bool value is never read.
        /// </summary>
        ConcurrentDictionary<int, ConcurrentDictionary<krnlItem, bool>> _children = new ConcurrentDictionary<int, ConcurrentDictionary<krnlItem, bool>>();
        public krnlArray(object value, Type type, Action onChange) : base(value, type, onChange)
        {
        }
        public override object Get(int index)
        {
            return (Value as object[])[index];
        }
        public override void Set(int index, object value, bool dispose = false)
        {
            // Growing first lets Set write past the end: with length 3 and index 5, the array
            // becomes length 6 before the read below.
            CheckArraySize(index);

            object current = (Value as object[])[index];

            // Equals compares values, so a boxed 5 replacing another boxed 5 is a no-op even
            // though the references differ.
            if (current is IComparable && (current as IComparable).Equals(value)) return; // IComparable and equal

            if (current == value || krnlHelper.IsNullOrEmpty(current, value)) return; // References and null or empty

            // Disposal happens only after both no-op checks, so a value that is kept is never
            // disposed.
            if (dispose) (current as IDisposable)?.Dispose();

            (Value as object[])[index] = value;
            NotifyOnChange(index);
        }
        public override Type GetType(int index)
        {
            return (Value as object[])[index]?.GetType();
        }
        public override void SetType(int index, Type value)
        {
            if ((Value as object[]) is object[] array)
            {
                object obj = array[index];

                if (obj != null && obj.GetType() != value)
                {
                    array[index] = krnlHelper.ChangeType(obj, value);
                    // We don't notify on type change, notification should also be caused by subsequent Get/Set.
                }
            }
        }
        protected void CheckArraySize(int index)
        {
            object[] array = (Value as object[]);

            if (array.Length <= index)
            {
                // Resize array
                var newArray = Array.CreateInstance(array.GetType().GetElementType(), index + 1);
                if ((Value as object[]).Length > 0) (Value as object[]).CopyTo(newArray, 0);// Try copy values, if any
                // This writes the backing field directly, so the resize itself raises no
                // notification.
                _value = newArray as object[];
            }
        }
        public override void NotifyOnChange()
        {
            base.NotifyOnChange();

            foreach (var krnlItem in _children.Values.SelectMany(i => i.Keys))
            {
                krnlItem.NotifyOnChange();
            }
        }
        public void NotifyOnChange(int index)
        {
            base.NotifyOnChange();

            if (_children.ContainsKey(index))
            {
                foreach (var krnlItem in _children[index].Keys)
                {
                    krnlItem.NotifyOnChange();
                }
            }
        }
        public override void AddChild(int index, krnlItem child)
        {
            // If another thread adds the index between the check and TryAdd, TryAdd fails and the
            // indexer reads that thread's set; adding the same child twice keeps one entry.
            if (!_children.ContainsKey(index)) _children.TryAdd(index, new ConcurrentDictionary<krnlItem, bool>());
            _children[index].TryAdd(child, false);
        }
        public override void RemoveChild(int index, krnlItem child)
        {
            // The null check covers calls after Dispose, which sets _children to null.
            if (_children?.ContainsKey(index) == true)
            {
                _children[index].TryRemove(child, out var value);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;

                if (disposing)
                {
                    //dispose managed resources
                    if (_children != null)
                    {
                        // ToList takes a copy, so the registry is not enumerated while its
                        // children are being disposed.
                        foreach (krnlItem val in _children.Values.SelectMany(i => i.Keys).ToList())
                        {
                            val.Dispose();
                        }
                        _children.Clear();
                    }
                }
                // The reference is cleared even on the finalizer path, where the children
                // themselves are not disposed.
                _children = null;

                base.Dispose(disposing);
            }
        }
        ~krnlArray()
        {
            Dispose(false);
        }
    }
}
