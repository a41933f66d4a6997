/*
 * Forwards reads and writes to one named property of a target item rather than to its whole value,
 * and is registered on the target under that property name instead of as a plain child. The
 * one-argument Get and Set route to the target with Property. The property-addressed overloads
 * reach one level further into the current value, using DynamicObject indexing when the value is
 * one and krnlHelper reflection otherwise. A nested write that changes something notifies
 * dependents registered on the target under "Property.property".
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Syvatec.Core.Kernel;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Kernel
{
    internal class krnlPointer2Reference : krnlPointer, IDisposable
    {
        private bool disposed = false;

        public string Property { get; private set; }
        public override EkrnlType Type => EkrnlType.pointer2reference;

        /// <summary>
        /// Goes through the callback-only base constructor, so the base never registers this item
        /// as a plain child.
        /// </summary>
        public krnlPointer2Reference(string property, krnlItem pointer, Action onChange) : base(onChange)
        {
            this.Property = property;
            _pointer = pointer;
            _pointer.AddChild(property, this);
        }

        /// <summary>
        /// Unlike krnlPointer's replacing constructor, _pointer is set before the copying, so each
        /// AddChild(string, ...) below is forwarded to the new target immediately. The base
        /// constructor has already stored onChange, so old's callback is inherited only when that
        /// was null, and before old.Dispose clears it.
        /// </summary>
        public krnlPointer2Reference(krnlItem old, string property, krnlItem pointer, Action onChange) : base (onChange)
        {
            this.Property = property;
            _pointer = pointer;
            if (old is krnlReference)
            {
                krnlReference oldv = old as krnlReference;
                foreach (KeyValuePair<string, ConcurrentDictionary<krnlItem, bool>> x in oldv.Children)
                {
                    foreach (krnlItem z in x.Value.Keys)
                    {
                        AddChild(x.Key, z);
                    }
                }

                foreach (KeyValuePair<string, ConcurrentDictionary<krnlItem, bool>> x in _otherPointer)
                {
                    foreach (krnlItem z in x.Value.Keys)
                    {
                        z.ReplacePointer(x.Key, this, onChange);
                    }
                }
            }

            if (old is krnlValue)
            {
                krnlValue oldv = old as krnlValue;
                foreach (KeyValuePair<krnlItem, bool> x in oldv.Children)
                {
                    AddChild(x.Key);
                }

                foreach (KeyValuePair<krnlItem, bool> x in _children)
                {
                    x.Key.ReplacePointer(this, onChange);
                }
            }
            // Registered by property rather than through AddChild(this), matching the
            // RemoveChild(Property, this) calls in Dispose and ReplacePointer.
            _pointer.AddChild(property, this);
            if (OnChange == null && old.OnChange != null)
            {
                OnChange = old.OnChange;
            }
            old.Dispose();
        }

        /// <summary>
        /// Removes the registration under the old name before the base call changes _pointer, then
        /// re-registers under the new name on the new target. The base skips plain-child
        /// registration for this class.
        /// </summary>
        public override void ReplacePointer(string property, krnlItem pointer, Action onChange)
        {
            _pointer.RemoveChild(Property, this);
            base.ReplacePointer(pointer, onChange);
            Property = property;
            _pointer.AddChild(property, this);
        }

        public override void ReplacePointer(krnlItem pointer, Action onChange)
        {
            _pointer.RemoveChild(this);
            base.ReplacePointer(pointer, onChange);
        }

        public override object Value
        {
            get => Get();
            set => Set(value, false);
        }

        public override object Get()
        {
            return _pointer?.Get(Property);
        }

        public override void Set(object value, bool dispose = false)
        {
            _pointer?.Set(Property, value, dispose);
        }

        public override Type GetType()
        {
            return _pointer?.GetType(Property);
        }
        public override void SetType(Type value)
        {
            _pointer?.SetType(Property, value);
        }

        /// <summary>
        /// Reads one level below Property: Value is fetched from the target, then the named member
        /// is taken from it. For example, with Property "Address" and property "Street" this
        /// returns Street of the target's Address value.
        /// </summary>
        public override object Get(string property)
        {
            if (Value is DynamicObject dobject)
            {
                return dobject[property];
            }
            return krnlHelper.GetPropValue(Value, property);
        }
        /// <summary>
        /// Leaves the member untouched when the new value equals the old one through
        /// IComparable.Equals or by reference, or when krnlHelper.IsNullOrEmpty(ov, value) holds,
        /// so an unchanged write sends no notification. When dispose is set, the replaced value is
        /// disposed before the write.
        /// </summary>
        public override void Set(string property, object value, bool dispose = false)
        {
            if (Value is DynamicObject dobject)
            {
                object ov = dobject[property];
                if (ov is IComparable && (ov as IComparable).Equals(value))
                {
                    return;
                }
                if (ov == value || krnlHelper.IsNullOrEmpty(ov, value))
                {
                    return;
                }
                if (dispose)
                    (ov as IDisposable)?.Dispose();
                dobject[property] = value;
            } else
            {
                object ov = krnlHelper.GetPropValue(Value, property);
                if (ov is IComparable && (ov as IComparable).Equals(value))
                {
                    return;
                }
                if (ov == value || krnlHelper.IsNullOrEmpty(ov, value))
                {
                    return;
                }
                if (dispose)
                    (ov as IDisposable)?.Dispose();
                Syvatec.Core.Kernel.krnlHelper.SetPropValue(Value, property, value);
            }

            // Only a krnlPointer target keeps the property sets, so other targets get no
            // notification. The key is the dotted path, for example "Address.Street".
            if (_pointer is krnlPointer pointer)
            {
                pointer.NotifyOnChange(Property + "." + property);
            }
        }

        public override Type GetType(string property)
        {
            if (Value is DynamicObject dobject)
            {
                return dobject.GetType(property);
            }
            return krnlHelper.GetPropValue(Value, property)?.GetType();
        }
        /// <summary>
        /// A null current value is ignored; only a DynamicObject value accepts a type change, and
        /// any other value throws.
        /// </summary>
        public override void SetType(string property, Type value)
        {
            if (Value == null)
            {
                return;
            }
            if (Value is DynamicObject dobject)
            {
                dobject.SetType(property, value);
            } else
            {
                throw new Exception("Invalid set type on object");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    _pointer?.RemoveChild(Property, this);
                }
                // Cleared only after the RemoveChild call above, which still needs the name.
                Property = null;
                base.Dispose(disposing);
            }
        }

        ~krnlPointer2Reference()
        {
            Dispose(false);
        }
    }
}
