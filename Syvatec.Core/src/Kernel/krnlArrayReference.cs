/*
 * Extends the indexed array so that each slot is read and written by property name. When the
 * stored array's runtime type is DynamicObject[], a property goes through the element's own
 * indexer and type methods; otherwise krnlHelper reads and writes it by reflection. Set follows
 * the base order of no-op check, optional dispose, write and notify, then notifies the children
 * registered for the (index, property) pair. Its own _children hides the base registry, so the
 * base per-index children are kept and disposed separately.
 */
using Syvatec.Core.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Syvatec.Core.Kernel
{
    class krnlArrayReference : krnlArray, IDisposable
    {
        private bool disposed = false;

        public override krnlItem.EkrnlType Type { get => krnlItem.EkrnlType.arrayreference; }

        /// <summary>
        /// Keyed by index and property name, e.g. (2, "Name"), so a child hears only changes to
        /// that property of that element.
        /// </summary>
        ConcurrentDictionary<(int, string), ConcurrentDictionary<krnlItem, bool>> _children = new ConcurrentDictionary<(int, string), ConcurrentDictionary<krnlItem, bool>>();
        public krnlArrayReference(object[] value, Type type, Action onChange) : base(value, type, onChange)
        {
        }
        public override object Get(int index, string property)
        {
            // Through array covariance, this matches any array created as DynamicObject[]; a plain
            // object[] takes the reflection path even if its elements are DynamicObject instances.
            if ((Value as DynamicObject[]) is DynamicObject[] arrayDynamicObject) // Reference
            {
                return arrayDynamicObject[index][property];
            }

            return krnlHelper.GetPropValue((Value as object[])[index], property); // Reflection
        }
        public override void Set(int index, string property, object value, bool dispose = false)
        {
            // Growing keeps the array's element type, so the branch chosen below stays the same
            // after a resize.
            CheckArraySize(index);

            if ((Value as DynamicObject[]) is DynamicObject[] arrayDynamicObject) // Reference
            {
                object current = arrayDynamicObject[index][property];

                if (current is IComparable && (current as IComparable).Equals(value)) return; // IComparable and equal

                if (current == value || krnlHelper.IsNullOrEmpty(current, value)) return; // References and null or empty

                if (dispose) (current as IDisposable)?.Dispose();

                arrayDynamicObject[index][property] = value;
            }
            else if ((Value as object[]) is object[] arrayObject) // Reflection
            {
                object current = krnlHelper.GetPropValue(arrayObject[index], property);

                if (current is IComparable && (current as IComparable).Equals(value)) return; // IComparable and equal

                if (current == value || krnlHelper.IsNullOrEmpty(current, value)) return; // References and null or empty

                if (dispose) (current as IDisposable)?.Dispose();

                krnlHelper.SetPropValue(arrayObject[index], property, value);
            }

            // Both storage paths reach this call; the early returns skip it when nothing changed.
            NotifyOnChange((index, property));
        }
        public override Type GetType(int index, string property)
        {
            if ((Value as DynamicObject[]) is DynamicObject[] array) // Reference
            {
                return array[index].GetType(property);
            }
            else if ((Value as object[]) is object[] arrayObject) // Reflection
            {
                return krnlHelper.GetPropValue(arrayObject[index], property)?.GetType();
            }

            // Reached only when Value is not an object array, for example when it is null.
            return null; // No value or a different type
        }
        public override void SetType(int index, string property, Type value)
        {
            if ((Value as DynamicObject[]) is DynamicObject[] array) // Reference
            {
                array[index].SetType(property, value);
                // Returning here leaves the conversion to the element's own SetType.
                return;
            }
            else if ((Value as object[]) is object[] arrayObject) // Reflection
            {
                object obj = krnlHelper.GetPropValue(arrayObject[index], property);

                if (obj != null && obj.GetType() != value)
                {
                    krnlHelper.SetPropValue(arrayObject[index], property, krnlHelper.ChangeType(obj, value));
                    // We don't notify on type change, notification should also be caused by subsequent Get/Set.
                }
            }
        }
        public override void NotifyOnChange()
        {
            // base.NotifyOnChange also walks the base per-index registry, so this reaches children
            // in both registries.
            base.NotifyOnChange();

            foreach (var krnlItem in _children.Values.SelectMany(i => i.Keys))
            {
                krnlItem.NotifyOnChange();
            }
        }
        public void NotifyOnChange((int, string) index)
        {
            // Because this calls the parameterless base NotifyOnChange, a single property change
            // also notifies every child in the base per-index registry, not only the children for
            // this pair.
            base.NotifyOnChange();

            if (_children.ContainsKey(index))
            {
                foreach (var krnlItem in _children[index].Keys)
                {
                    krnlItem.NotifyOnChange();
                }
            }
        }
        /// <summary>
        /// This uses the same check-then-add as the base; a duplicate child for a pair is stored
        /// once.
        /// </summary>
        public override void AddChild((int index, string name) index, krnlItem child)
        {
            if (!_children.ContainsKey(index)) _children.TryAdd(index, new ConcurrentDictionary<krnlItem, bool>());
            _children[index].TryAdd(child, false);
        }
        public override void RemoveChild((int, string) index, krnlItem child)
        {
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
                        // Only this registry's children are disposed here; base.Dispose below
                        // handles the per-index children.
                        foreach (krnlItem val in _children.Values.SelectMany(i => i.Keys).ToList())
                        {
                            val.Dispose();
                        }
                        _children.Clear();
                    }
                }
                _children = null;

                base.Dispose(disposing);
            }
        }
        ~krnlArrayReference()
        {
            Dispose(false);
        }
    }
}
