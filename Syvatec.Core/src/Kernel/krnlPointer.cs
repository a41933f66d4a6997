/*
 * Forwards every read and write to a target item held in _pointer and acts as a hub for dependent
 * items. Plain dependents are kept in _children and are notified and disposed along with the
 * pointer. Property-addressed dependents are kept in _otherPointer by name and mirrored onto the
 * target so the target can reach them directly. ReplacePointer and the replacing constructor move
 * both sets to a new target, and disposal unregisters from the target, disposes the children and
 * drops every reference.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Syvatec.Core.ViewModels;
using static Syvatec.Core.Kernel.krnlItem;

namespace Syvatec.Core.Kernel
{
    internal class krnlPointer : krnlItem, IDisposable
    {
        /// <summary>
        /// Target item; null in the replacing constructor until it is assigned and after dispose,
        /// which is why the forwarding calls use ?.
        /// </summary>
        protected krnlItem _pointer;
        private bool disposed = false;
        public override EkrnlType Type => EkrnlType.pointer;
        /// <summary>
        /// Used as a concurrent set of plain dependents; every entry is added with the value false.
        /// </summary>
        protected ConcurrentDictionary<krnlItem, bool> _children = new ConcurrentDictionary<krnlItem, bool>();
        /// <summary>
        /// Maps a property name to the dependents on that property; while a target is set, each
        /// entry is also registered on the target under the same name.
        /// </summary>
        protected ConcurrentDictionary<string, ConcurrentDictionary<krnlItem, bool>> _otherPointer = new ConcurrentDictionary<string, ConcurrentDictionary<krnlItem, bool>>();

        /// <summary>
        /// Registers itself with the target as a plain child.
        /// </summary>
        public krnlPointer(krnlItem pointer, Action onChange)
        {
            _pointer = pointer;
            _pointer.AddChild(this);
            OnChange = onChange;
        }

        /// <summary>
        /// Takes over from old. Dependents of a krnlReference are copied by property and rebound to
        /// this pointer, while dependents of a krnlValue are copied as plain children and rebound.
        /// The pointer then attaches to the new target, hands the property dependents on, and
        /// disposes old.
        /// </summary>
        public krnlPointer(krnlItem old, krnlItem pointer, Action onChange)
        {

            if (old is krnlReference)
            {
                krnlReference oldv = old as krnlReference;
                // These copies run while _pointer is still null, so AddChild(string, ...) stores
                // them here; they are forwarded to the new target once it is set.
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
                        // Rebound under its own key, which also takes it off old, so disposing
                        // old below does not dispose it.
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
            _pointer = pointer;
            _pointer.AddChild(this);
            // Forwards the property dependents to the new target, since they were stored only
            // locally while _pointer was still null.
            foreach (KeyValuePair<string, ConcurrentDictionary<krnlItem, bool>> d in _otherPointer)
            {
                foreach (krnlItem item in d.Value.Keys)
                {
                    _pointer.AddChild(d.Key, item);
                }
            }
            OnChange = onChange;
            // An explicit callback wins. Old's callback is inherited only when none was given, and
            // this must run before old.Dispose clears it.
            if (OnChange == null && old.OnChange != null)
            {
                OnChange = old.OnChange;
            }
            old.Dispose();
        }

        /// <summary>
        /// Moves to a new target: property dependents are removed from the old target and added to
        /// the new one, then this pointer re-registers as a plain child. krnlPointer2Reference
        /// skips the plain-child steps because it is registered by property, which its own override
        /// handles. A null onChange keeps the current callback.
        /// </summary>
        public override void ReplacePointer(krnlItem pointer, Action onChange)
        {
            if (this is krnlPointer2Reference == false)
            {
                _pointer?.RemoveChild(this);
            }
            if (_otherPointer != null)
            {
                foreach (KeyValuePair<string, ConcurrentDictionary<krnlItem, bool>> d in _otherPointer)
                {
                    foreach (krnlItem e in d.Value.Keys)
                    {
                        _pointer?.RemoveChild(d.Key, e);
                    }
                }
                foreach (KeyValuePair<string, ConcurrentDictionary<krnlItem, bool>> d in _otherPointer)
                {
                    foreach (krnlItem item in d.Value.Keys)
                    {
                        pointer?.AddChild(d.Key, item);
                    }
                }
            }
            _pointer = pointer;
            if (this is krnlPointer2Reference == false)
            {
                _pointer.AddChild(this);
            }
            if (onChange != null)
            {
                OnChange = onChange;
            }
        }

        public krnlPointer(Action onChange)
        {
            OnChange = onChange;
        }

        public override void AddChild(krnlItem child)
        {
            _children.TryAdd(child, false);
        }
        public override void RemoveChild(krnlItem child)
        {
            _children?.TryRemove(child, out bool v);
        }

        /// <summary>
        /// Creates the set for a property on first use, records the child locally, and mirrors it
        /// to the target when one is set.
        /// </summary>
        public override void AddChild(string property, krnlItem child)
        {
            if (!_otherPointer.ContainsKey(property))
            {
                _otherPointer.TryAdd(property, new ConcurrentDictionary<krnlItem, bool>());
            }

            _otherPointer[property].TryAdd(child, false);
            _pointer?.AddChild(property, child);
        }

        /// <summary>
        /// Removes the child from the target first and then locally, dropping the property's set
        /// once it is empty so _otherPointer keeps no empty entries.
        /// </summary>
        public override void RemoveChild(string property, krnlItem child)
        {
            _pointer?.RemoveChild(property, child);

            if (_otherPointer?.ContainsKey(property) ?? false)
            {
                _otherPointer[property].TryRemove(child, out bool v);
                if (_otherPointer[property].Count == 0)
                {
                    _otherPointer.TryRemove(property, out ConcurrentDictionary<krnlItem, bool> b);
                }
            }
        }

        public override object Value
        {
            get => Get();
            set => Set(value, false);
        }

        public override object Get()
        {
            return _pointer?.Get();
        }

        public override void Set(object value, bool dispose = false)
        {
            _pointer?.Set(value, dispose);
        }

        public override Type GetType()
        {
            return _pointer?.GetType();
        }
        public override void SetType(Type value)
        {
            _pointer?.SetType(value);
        }

        public override object Get(string property)
        {
            return _pointer?.Get(property);
        }
        public override void Set(string property, object value, bool dispose)
        {
            _pointer?.Set(property, value, dispose);
        }

        public override Type GetType(string property)
        {
            return _pointer?.GetType(property);
        }
        public override void SetType(string property, Type value)
        {
            _pointer?.SetType(property, value);
        }

        /// <summary>
        /// Runs this pointer's own callback first, then recurses into each plain child; property
        /// dependents are reached only through NotifyOnChange(string).
        /// </summary>
        public override void NotifyOnChange()
        {
            OnChange?.Invoke();
            foreach (krnlItem x in _children.Keys)
            {
                x.NotifyOnChange();
            }
        }

        /// <summary>
        /// krnlPointer2Reference.Set calls this with a dotted path such as "Address.Street", so
        /// only dependents registered under exactly that name are notified; a name with no entry
        /// does nothing.
        /// </summary>
        public void NotifyOnChange(string property)
        {
            if (_otherPointer.ContainsKey(property))
            {
                foreach (krnlItem x in _otherPointer[property].Keys)
                {
                    x.NotifyOnChange();
                }
            }
        }

        /// <summary>
        /// A managed dispose unregisters from the target, withdraws the mirrored property
        /// dependents, disposes every plain child and clears both sets. The finalizer path only
        /// drops the references.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    _pointer?.RemoveChild(this);
                    if (_otherPointer != null)
                    {
                        foreach (KeyValuePair<string, ConcurrentDictionary<krnlItem, bool>> d in _otherPointer)
                        {
                            foreach (krnlItem x in d.Value.Keys)
                            {
                                _pointer?.RemoveChild(d.Key, x);
                            }
                        }
                        _otherPointer.Clear();
                    }

                    if (_children != null)
                    {
                        // Iterates over a ToList snapshot because a child krnlPointer's Dispose
                        // calls RemoveChild on this pointer, which changes _children during the
                        // loop.
                        foreach (krnlItem x in _children.Keys.ToList())
                        {
                            x.Dispose();
                        }
                        _children.Clear();
                    }
                }
                // With these nulled, later Get and Set calls go through the ?. guards and return
                // null or do nothing.
                _pointer = null;
                _children = null;
                _otherPointer = null;
                base.Dispose(disposing);
            }
        }

        ~krnlPointer()
        {
            Dispose(false);
        }
    }
}
