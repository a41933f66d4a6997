/*
 * Holds one normalized value with its Type and an OnChange callback, plus a set of dependent items
 * notified whenever the value changes. Set skips writes that compare equal, can dispose the old
 * value, normalizes the new one against the stored type, then notifies unless
 * DynamicController.DisableEvent is set. Get unwraps a stored filter to its Value. Disposal
 * disposes dependents first and then the held value.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Kernel
{
    class krnlValue : krnlItem, IDisposable
    {
        #region Properties
        
        protected object _value;
        protected Type _type;

        private ConcurrentDictionary<krnlItem, bool> _children = new ConcurrentDictionary<krnlItem, bool>();
        public ConcurrentDictionary<krnlItem, bool> Children => _children;

        public override EkrnlType Type => EkrnlType.value;

        #endregion

        #region Constructors

        public krnlValue(object value, Type type, Action onChange)
        {
            _type       = type;
            // NormalizeObject takes the type by ref, so normalization can change the stored _type;
            // a null value skips it and keeps the type given.
            _value      = value != null ? value.NormalizeObject(ref _type) : null;
            OnChange    = onChange;
        }

        #endregion

        #region Get & Set Properties
        
        
        public override object Value
        {
            get => Get();
            set => Set(value);
        }

        public override object Get()
        {
            // Filter objects are stored whole but read through their own Value.
            if (_value is IRestSyvatecFilter) return (_value as IRestSyvatecFilter).Value;
            return _value;
        }

        public override void Set(object value, bool dispose = false)
        {
            if (_value is IComparable && (_value as IComparable).Equals(value)) return;
            if (_value == value || _value.IsNullOrEmpty(value)) return;
            // With dispose set, an object array is passed to DisposeClass.Dispose, and any other
            // disposable old value is disposed directly.
            if (dispose)
                if (_value is object[] objArray)
                    DisposeClass.Dispose(objArray);
                else (_value as IDisposable)?.Dispose();
            // Filter values skip normalization so they stay whole for Get to unwrap; other values
            // are normalized against _type, which may update it.
            _value = (value is IRestSyvatecFilter) ? value : (value != null ? value.NormalizeObject(ref _type) : null);
            if (!DynamicController.DisableEvent)
                NotifyOnChange();
        }
        
        public override void NotifyOnChange()
        {
            // The callback runs before the dependents, and each dependent's NotifyOnChange may in
            // turn reach its own children.
            OnChange?.Invoke();
            foreach (var child in _children.Keys)
                child.NotifyOnChange();
        }

        public override void AddChild(krnlItem child) =>  _children.TryAdd(child, false);

        public override void RemoveChild(krnlItem child) => _children?.TryRemove(child, out var _);

        #endregion

        #region Get & Set Types

        public override Type GetType()
        {
            return _type;
        }

        public override void SetType(Type value)
        {
            _type = value;
            // When the held value's runtime type differs from the new type it is converted with
            // ChangeType; a null value stays null.
            if (_value?.GetType() != value)
                _value = _value?.ChangeType(value);
        }

        #endregion

        #region Dispose

        private bool disposed = false;
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    if(_children != null)
                    {
                        foreach (var child in _children.Keys.ToList())
                            child.Dispose();
                        _children.Clear();
                    }

                    // Disposal of the held value matches Set: object arrays go through
                    // DisposeClass and other disposables are disposed directly, only on the
                    // explicit path.
                    if (_value is object[] objArray)
                        DisposeClass.Dispose(objArray);
                    else (_value as IDisposable)?.Dispose();
                }
                _value = null;
                _type = null;
                _children = null;
                base.Dispose(disposing);
            }
        }

        ~krnlValue()
        {
            Dispose(false);
        }
        #endregion
    }

    
}
