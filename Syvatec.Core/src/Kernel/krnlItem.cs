/*
 * Defines the abstract node of the kernel's binding graph. Each item reports its kind through
 * EkrnlType, exposes a Value, and carries virtual Get, Set, GetType, SetType, AddChild and
 * RemoveChild overloads. These overloads are addressed in one of four ways: the whole item, a
 * property name, an index, or an index plus a property. The base overloads do nothing or return
 * null, so a subclass answers only the addressing forms it overrides. Create picks a concrete item
 * from a raw value, and ReplaceToPointer turns an existing item into a pointer kind chosen from
 * the index and property arguments.
 */
using System;
using System.Collections.Concurrent;
using Syvatec.Core.Kernel;

namespace Syvatec.Core.Kernel
{
    public abstract class krnlItem : IDisposable
    {
        /// <summary>
        /// Private to this class, so this flag and each subclass's own flag guard their level of
        /// Dispose separately.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The pointer, pointer2reference, indexed and indexed2reference kinds are the forwarding
        /// items; ReplaceToPointer chooses among those four.
        /// </summary>
        public enum EkrnlType
        {
            value, reference, pointer, pointer2reference, array, arrayreference, indexed, indexed2reference
        }
        public abstract EkrnlType Type { get; }
        public abstract object Value { get; set; }
        /// <summary>
        /// Subclasses decide whom to notify; krnlPointer, for instance, runs its own OnChange and
        /// then each registered plain child.
        /// </summary>
        public abstract void NotifyOnChange();

        /// <summary>
        /// Arrays are checked first and split by element type. Any other non-null value becomes
        /// krnlValue when its runtime type is primitive and krnlReference otherwise; for example a
        /// boxed int gives krnlValue and a string gives krnlReference.
        /// </summary>
        public static krnlItem Create(object value, Type type, Action onChange)
        {
            if (value is object[] array)
            {
                if (value.GetType().GetElementType().IsPrimitive)
                {
                    return new krnlArray(array, type, onChange);
                }
                else
                {
                    return new krnlArrayReference(array, type, onChange);
                }
            }

            // Values that krnlHelper.IsNull reports as null skip both branches and reach the
            // krnlReference at the end, so every path returns a new item.
            if (!krnlHelper.IsNull(value))
            {
                if (value.GetType().IsPrimitive)
                {
                    return new krnlValue(value, type, onChange);
                }
                else
                {
                    return new krnlReference(value, type, onChange);
                }
            }

            return new krnlReference(value, type, onChange);
        }

        /// <summary>
        /// Index -1 means no index, and a null or empty property means no property; the pair picks
        /// the new kind. For example, index 3 with property "Name" gives indexed2reference, index
        /// -1 with "Name" gives pointer2reference, and index -1 with no property gives pointer.
        /// </summary>
        public static krnlItem ReplaceToPointer(krnlItem old, string property, krnlItem pointer, int index, Action onChange)
        {
            bool p = index != -1;
            bool a = !string.IsNullOrEmpty(property);
            EkrnlType newValueType = EkrnlType.pointer;

            if (p)
            {
                if (a)
                {
                    newValueType = EkrnlType.indexed2reference;
                } else
                {
                    newValueType = EkrnlType.indexed;
                }
            } else
            {
                if (a)
                {
                    newValueType = EkrnlType.pointer2reference;
                } else
                {
                    newValueType = EkrnlType.pointer;
                }
            }

            // Only four pairings produce a result. A reference or value item is replaced by a new
            // krnlPointer or krnlPointer2Reference, whose constructors take over its dependents
            // and dispose it. A pointer or pointer2reference asked for its own kind is rebound in
            // place and returned. Every other pairing, including all indexed kinds, falls through
            // to the final return.
            switch (old.Type)
            {
                case EkrnlType.reference:
                    switch (newValueType)
                    {
                        case EkrnlType.pointer:
                            return new krnlPointer(old, pointer, onChange);
                        case EkrnlType.pointer2reference:
                            return new krnlPointer2Reference(old, property, pointer, onChange);

                        case EkrnlType.array:
                            break;
                        case EkrnlType.arrayreference:
                            break;
                        case EkrnlType.indexed:
                            break;
                        case EkrnlType.indexed2reference:
                            break;
                    }
                    break;
                case EkrnlType.value:
                    switch (newValueType)
                    {
                        case EkrnlType.pointer:
                            return new krnlPointer(old, pointer, onChange);
                        case EkrnlType.pointer2reference:
                            return new krnlPointer2Reference(old, property, pointer, onChange);

                        case EkrnlType.array:
                            break;
                        case EkrnlType.arrayreference:
                            break;
                        case EkrnlType.indexed:
                            break;
                        case EkrnlType.indexed2reference:
                            break;
                    }
                    break;
                case EkrnlType.pointer:
                    switch (newValueType)
                    {
                        case EkrnlType.pointer:
                            // Keeps the same object, so references already held to old stay valid
                            // and now forward to the new target.
                            old.ReplacePointer(pointer, onChange);
                            return old;

                        case EkrnlType.pointer2reference:
                            break;
                        case EkrnlType.array:
                            break;
                        case EkrnlType.arrayreference:
                            break;
                        case EkrnlType.indexed:
                            break;
                        case EkrnlType.indexed2reference:
                            break;
                    }
                    break;
                case EkrnlType.pointer2reference:
                    switch (newValueType)
                    {
                        case EkrnlType.pointer2reference:
                            old.ReplacePointer(property, pointer, onChange);
                            return old;

                        case EkrnlType.pointer:
                            break;
                        case EkrnlType.array:
                            break;
                        case EkrnlType.arrayreference:
                            break;
                        case EkrnlType.indexed:
                            break;
                        case EkrnlType.indexed2reference:
                            break;
                    }
                    break;
                case EkrnlType.indexed:
                    switch (newValueType)
                    {
                        

                        case EkrnlType.pointer:
                            break;
                        case EkrnlType.pointer2reference:
                            break;
                        case EkrnlType.array:
                            break;
                        case EkrnlType.arrayreference:
                            break;
                        case EkrnlType.indexed:
                            break;
                        case EkrnlType.indexed2reference:
                            break;
                    }
                    break;
                case EkrnlType.indexed2reference:
                    switch (newValueType)
                    {


                        case EkrnlType.pointer:
                            break;
                        case EkrnlType.pointer2reference:
                            break;
                        case EkrnlType.array:
                            break;
                        case EkrnlType.arrayreference:
                            break;
                        case EkrnlType.indexed:
                            break;
                        case EkrnlType.indexed2reference:
                            break;
                    }
                    break;
                
                
                case EkrnlType.array:
                    switch (newValueType)
                    {
                        case EkrnlType.pointer:
                            break;
                        case EkrnlType.pointer2reference:
                            break;
                        case EkrnlType.array:
                            break;
                        case EkrnlType.arrayreference:
                            break;
                        case EkrnlType.indexed:
                            break;
                        case EkrnlType.indexed2reference:
                            break;
                    }
                    break;
                case EkrnlType.arrayreference:
                    switch (newValueType)
                    {
                        case EkrnlType.pointer:
                            break;
                        case EkrnlType.pointer2reference:
                            break;
                        case EkrnlType.array:
                            break;
                        case EkrnlType.arrayreference:
                            break;
                        case EkrnlType.indexed:
                            break;
                        case EkrnlType.indexed2reference:
                            break;
                    }
                    break;
            }

            // Reached for every pairing not handled above, so callers receive null and must check
            // for it.
            return null;
        }

        /// <summary>
        /// Callback run by NotifyOnChange in the pointer subclasses; cleared by a managed Dispose.
        /// </summary>
        public Action OnChange { get; set; }

        /// <summary>
        /// The base does nothing; pointer subclasses override these overloads to move themselves
        /// and their registered dependents onto a new target.
        /// </summary>
        public virtual void ReplacePointer(krnlItem pointer, Action onChange)
        {

        }
        public virtual void ReplacePointer(string property, krnlItem pointer, Action onChange)
        {

        }

        /// <summary>
        /// Each base getter returns null, so asking an item for an addressing form it does not
        /// override yields null rather than an error.
        /// </summary>
        public virtual object Get()
        {
            return null;
        }
        public virtual object Get(string property)
        {
            return null;
        }

        public virtual object Get(int index)
        {
            return null;
        }
        public virtual object Get(int index, string property)
        {
            return null;
        }

        
        /// <summary>
        /// The base setters ignore the write. Forwarding subclasses pass dispose along, and
        /// krnlPointer2Reference uses it to dispose the value being replaced.
        /// </summary>
        public virtual void Set(object value, bool dispose = false)
        {

        }
        public virtual void Set(string property, object value, bool dispose = false)
        {

        }
        public virtual void Set(int index, object value, bool dispose = false)
        {

        }
        public virtual void Set(int index, string property, object value, bool dispose = false)
        {

        }


        /// <summary>
        /// Declares a new virtual GetType that hides object.GetType, so only calls made through a
        /// krnlItem-typed reference reach it. Here it returns null; krnlPointer forwards it to the
        /// target.
        /// </summary>
        public virtual Type GetType()
        {
            return null;
        }
        public virtual Type GetType(string property)
        {
            return null;
        }
        public virtual Type GetType(int index)
        {
            return null;
        }
        public virtual Type GetType(int index, string property)
        {
            return null;
        }

        public virtual void SetType(Type value)
        {
            
        }
        public virtual void SetType(string property, Type value)
        {

        }
        public virtual void SetType(int index, Type value)
        {

        }
        public virtual void SetType(int index, string property, Type value)
        {

        }

        /// <summary>
        /// Child registration is how a target records the items that depend on it. The base keeps
        /// no list, so registering with an item that does not override these methods has no effect.
        /// </summary>
        public virtual void AddChild(krnlItem child)
        {

        }
        public virtual void AddChild(string property, krnlItem child)
        {

        }
        public virtual void AddChild(int index, krnlItem child)
        {

        }
        /// <summary>
        /// The tuple form is the key krnlIndexedPointer2Reference uses for a property of a numbered
        /// element.
        /// </summary>
        public virtual void AddChild((int index, string name) index, krnlItem child)
        {

        }
        
        public virtual void RemoveChild(krnlItem child)
        {

        }
        public virtual void RemoveChild(string property, krnlItem child)
        {

        }
        public virtual void RemoveChild(int index, krnlItem child)
        {

        }
        public virtual void RemoveChild((int, string) index, krnlItem child)
        {

        }

        /// <summary>
        /// A managed dispose drops OnChange so the item stops calling back into its owner. The
        /// finalizer path skips that step, and any second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    OnChange = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already done the full teardown, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }

        ~krnlItem()
        {
            Dispose(false);
        }
    }
}
