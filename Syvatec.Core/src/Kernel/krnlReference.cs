/*
 * A kernel value whose object exposes named properties, read and written through a DynamicObject
 * indexer or through krnlHelper. Besides the whole-value dependents kept by the base class, it
 * keeps a set of dependent items per property name. A change to the whole object notifies the base
 * callback and dependents and then every property's dependents. A Set on one property notifies
 * only that property's dependents. Disposal disposes all per-property dependents before the base
 * class disposes its own children and value.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Kernel
{
    class krnlReference : krnlValue, IDisposable
    {
        #region Children Management

        /// <summary>
        /// Each property name maps to a set of dependent items; the inner dictionary is used as a
        /// thread-safe set, and AddChild always stores false as the value.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<krnlItem, bool>> _children = new ConcurrentDictionary<string, ConcurrentDictionary<krnlItem, bool>>();
        public ConcurrentDictionary<string, ConcurrentDictionary<krnlItem, bool>> Children => _children;

        #endregion

        public override EkrnlType Type => EkrnlType.reference;

        public krnlReference(object value, Type type, Action onChange) : base(value, type, onChange)
        {
        }

        public override void NotifyOnChange()
        {
            base.NotifyOnChange();
            // SelectMany flattens every property's set, so an item registered under several
            // properties is notified once for each of them.
            foreach (var child in _children.Values.SelectMany(i => i.Keys))
                child.NotifyOnChange();
        }

        #region Get & Set Values

        public override object Get(string property)
        {
            if (Value is DynamicObject)
                return (Value as DynamicObject)[property];

            return krnlHelper.GetPropValue(Value, property);
        }

        public override void Set(string property, object value, bool dispose = false)
        {

            if (Value is DynamicObject)
            {
                var dynamicValue = Value as DynamicObject;
                var oldValue = dynamicValue[property];
                // All change checks come before any write: an equal value, the same reference, or
                // a true IsNullOrEmpty result on the old value leaves the property untouched and
                // sends no notification.
                if (oldValue is IComparable && (oldValue as IComparable).Equals(value)) return;
                if (oldValue == value || oldValue.IsNullOrEmpty(value)) return;
                // With dispose set, the replaced value is disposed before the new one is stored,
                // so callers must not keep using the old object.
                if (dispose) (oldValue as IDisposable)?.Dispose();
                dynamicValue[property] = value;
            }
            else
            {
                var oldValue = krnlHelper.GetPropValue(Value, property);
                if (oldValue is IComparable && (oldValue as IComparable).Equals(value)) return;
                if (oldValue == value || oldValue.IsNullOrEmpty(value)) return;
                if (dispose) (oldValue as IDisposable)?.Dispose();
                krnlHelper.SetPropValue(Value, property, value);
            }

            // Only dependents registered under this property are notified; the OnChange callback
            // of the base class is not invoked on this path.
            NotifyOnChange(property);
        }

        public override Type GetType(string property)
        {
            if (Value is DynamicObject)
                return (Value as DynamicObject).GetType(property);

            // For plain objects the type comes from the current property value, so a null property
            // yields a null type.
            return Value?.GetPropValue(property)?.GetType();
        }

        /// <summary>
        /// Only DynamicObject values keep per-property types; for any other object this call has no
        /// effect.
        /// </summary>
        public override void SetType(string property, Type value)
        {
            if (Value is DynamicObject)
                (Value as DynamicObject).SetType(property, value);
        }

        #endregion

        public void NotifyOnChange(string property)
        {
            if (_children.ContainsKey(property))
                foreach (var child in _children[property].Keys)
                    child.NotifyOnChange();
        }

        public override void AddChild(string property, krnlItem child)
        {
            // TryAdd tolerates another thread having created the set first, and adding the same
            // child twice to one property leaves a single entry.
            if (!_children.ContainsKey(property))
                _children.TryAdd(property, new ConcurrentDictionary<krnlItem, bool>());
            _children[property].TryAdd(child, false);
        }

        public override void RemoveChild(string property, krnlItem child)
        {
            if (_children?.ContainsKey(property) ?? false)
            {
                _children[property].TryRemove(child, out var _);
                // A property whose set becomes empty is removed, so ContainsKey is true only for
                // properties that still have dependents.
                if ((_children?.ContainsKey(property) ?? false) && _children[property].Count == 0)
                    _children.TryRemove(property, out var _);
            }
        }
        
        #region Dispose

        private bool disposed = false;
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The flag is set before children are disposed, so a nested Dispose call on this
                // object returns at once.
                disposed = true;
                if (disposing)
                {
                    if (_children != null)
                    {
                        // ToList copies the children before iterating, and the sets are cleared
                        // only after every child has been disposed.
                        foreach (var child in _children.Values.SelectMany(i => i.Keys).ToList())
                            child.Dispose();
                        _children.Clear();
                    }
                }
                _children = null;
                base.Dispose(disposing);
            }
        }

        ~krnlReference()
        {
            Dispose(false);
        }
        #endregion
    }
}
