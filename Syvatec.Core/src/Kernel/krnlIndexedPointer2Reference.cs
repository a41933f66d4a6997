/*
 * Binds to a named property of one numbered element in a target item. It registers with the target
 * under the (index, property) pair, forwards Get and Set with both parts, and removes that same
 * pair on dispose.
 */
using System;
using System.Collections.Concurrent;
using Syvatec.Core.Kernel;

namespace Syvatec.Core.Kernel
{
    internal class krnlIndexedPointer2Reference : krnlPointer, IDisposable
    {
        private int _index;
        private bool disposed = false;

        

        public string Property { get; private set; }
        public override krnlItem.EkrnlType Type => krnlItem.EkrnlType.indexed2reference;
        public krnlIndexedPointer2Reference(string property, krnlItem pointer, int index, Action onChange) : base(onChange)
        {
            Property = property;
            _pointer = pointer;
            // The key must match the one Dispose passes to RemoveChild, so _index and Property
            // have to stay as they are until then or the registration would be left on the target.
            _pointer.AddChild((index, property), this);
            _index = index;
        }
        public override object Value
        {
            get => Get();
            set => Set(value, false);
        }
        public override object Get()
        {
            return _pointer?.Get(_index, Property);
        }

        public override void Set(object value, bool dispose = false)
        {
            _pointer?.Set(_index, Property, value, dispose);
        }

        

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    _pointer?.RemoveChild((_index, Property), this);
                }
                // Cleared only after the RemoveChild call above, which still needs it to build the
                // key.
                Property = null;
                base.Dispose(disposing);
            }
        }

        ~krnlIndexedPointer2Reference()
        {
            Dispose(false);
        }
    }
}
