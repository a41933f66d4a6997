/*
 * Binds to one numbered slot of a target item. The constructor registers the pointer with the
 * target under that index, reads and writes are forwarded with the index, and disposing withdraws
 * that registration before the krnlPointer teardown runs.
 */
using System;
using System.Collections.Concurrent;
using Syvatec.Core.Kernel;

namespace Syvatec.Core.Kernel
{
    internal class krnlIndexedPointer : krnlPointer, IDisposable
    {
        private int _index;
        private bool disposed = false;
        public override krnlItem.EkrnlType Type => krnlItem.EkrnlType.indexed;

        /// <summary>
        /// Uses the base constructor that only stores onChange, so the target and its index
        /// registration are set here rather than through krnlPointer's own AddChild(this).
        /// </summary>
        public krnlIndexedPointer(krnlItem pointer, int index, Action onChange) : base(onChange)
        {
            _pointer = pointer;
            _pointer.AddChild(index, this);
            _index = index;
        }

        public override object Value 
        {
            get => Get();
            set => Set(value, false);
        }


        public override object Get()
        {
            return _pointer?.Get(_index);
        }

        public override void Set(object value, bool dispose = false)
        {
            _pointer?.Set(_index, value, dispose);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    _pointer?.RemoveChild(_index, this);
                }
                base.Dispose(disposing);
            }
        }

        ~krnlIndexedPointer()
        {
            Dispose(false);
        }
    }
}
