/*
 * Stores named values in a case-insensitive map of krnlItem wrappers and exposes them through
 * dictionary interfaces and an indexer that accepts paths such as "name", "name:2", "name.prop"
 * and "name:2.prop". Reads and writes split the key with dot and colon, find the object that holds
 * the root name, and hand the rest to that krnlItem's Get or Set overloads. Reads search this
 * object, then its Owner chain, then its Sender chain. Pointers between entries are built by
 * AddPointerOf and addPointer, and dependencies by AddDependency; when the source name does not
 * exist yet, the request is parked and replayed by TryAddPointer after that name is added here.
 * Change notices and validators are routed to Controller, and each instance is registered with a
 * collector on a background task when it is constructed.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syvatec.Core.Kernel;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services;
using Syvatec.Core.Services.DataStore;

namespace Syvatec.Core.ViewModels
{
    /// <summary>
    /// Members that check _items with ?. return defaults on a disposed instance. Members that use
    /// _items directly need an instance that has not been disposed.
    /// </summary>
    public class DynamicObject : IDictionary<string, object>
                               , ICollection<KeyValuePair<string, object>>
                               , IEnumerable<KeyValuePair<string, object>>
                               , IEnumerable
                               , IDisposable
                               , IComparable
                               , IRestData
                               , IRestInterface
                               , IPropertyToDictionary
                               , ICloneable
    {
        #region [Fields & Constructors]
        /// <summary>
        /// Holds a pointer request that AddPointerOf could not complete because its source name was
        /// missing. It carries every argument addPointer needs, so TryAddPointer can replay it
        /// later. Equals is not overridden, so two requests with equal values are separate keys in
        /// the set that holds them.
        /// </summary>
        private class AddPointerNotFound
        {
            /// <summary>
            /// Key is the name of the entry in this object that becomes the pointer. Source is the
            /// root name it points at, which is also the key under which the request is parked.
            /// </summary>
            public string Key { get; set; }
            public Action OnChange { get; set; }
            public string Source { get; set; }
            /// <summary>
            /// An empty Property means the whole source value or element is referenced, not a
            /// property of it.
            /// </summary>
            public string Property { get; set; }
            /// <summary>
            /// -1 means no index. This matches what colon returns when a path has no ":n" part.
            /// </summary>
            public int Index { get; set; }
            public jsonModelviewProp.EModelviewPropPrimitive Primitive { get; set; }
        }
        /// <summary>
        /// Counts live instances across the process. It is raised in the constructor and lowered
        /// once per instance in Dispose(bool). Interlocked is used because the constructor and the
        /// finalizer can run on different threads.
        /// </summary>
        private static int _count;
        /// <summary>
        /// Makes Dispose(bool) run its body once. Without it, a Dispose call followed by the
        /// finalizer, or two Dispose calls, would decrement _count twice.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Backing field for NativeController. While it is null, Controller falls back to the
        /// active function's current controller.
        /// </summary>
        private DynamicController _controller;
        /// <summary>
        /// Keys ignore case, so "Name" and "name" address the same entry. Values are krnlItem
        /// wrappers, not raw values. Pointer entries created by addPointer wrap another entry's
        /// krnlItem taken from its owner's _items.
        /// </summary>
        private ConcurrentDictionary<string, krnlItem> _items = new ConcurrentDictionary<string, krnlItem>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Parked pointer requests, keyed by the missing source root name. The inner dictionary is
        /// used as a set: its bool value is always written as false and never read.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<AddPointerNotFound, bool>> _referenceNotFound = new ConcurrentDictionary<string, ConcurrentDictionary<AddPointerNotFound, bool>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Parked dependencies, keyed by the missing root name. Each bag holds the original
        /// dependency strings, including any ".prop" or ":n" part, so AddDependency can be rerun
        /// with them unchanged.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentBag<string>> _dependenciesNotFound = new ConcurrentDictionary<string, ConcurrentBag<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Initialisiert eine neue Instanz der <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>-Klasse.</summary>
        public DynamicObject()
        {
            // Paired with the single decrement in Dispose(bool).
            Interlocked.Increment(ref _count);
            // ID and the collector registration are set on a thread-pool task. Right after the
            // constructor returns, ID can still be null and the object may not be in the collector
            // yet. The collector is the one current now (e.g. the list's while a refresh clones
            // records into it), not the one current when the task runs. An exception while
            // registering is caught and ignored, and NativeCollector then stays null.
            DynamicCollector collector = null;
            // Reading CurrentCollector has its own try, so a failing service lookup leaves
            // collector null and the constructor still completes.
            try { collector = SyvatecService.Service?.CurrentCollector; } catch (Exception) { }
            Task.Run(() =>
            {
                ID = Guid.NewGuid().ToString();
                try
                {
                    NativeCollector = collector;
                    NativeCollector?.Add(this);
                }
                catch (Exception)
                { }
            });
        }
        #endregion

        #region [Implementation]
        #region [protected void Dispose(bool disposing), ~DynamicObject()]
        /// <summary>Gibt freigegebene und nicht verwaltete Ressourcen frei.</summary>
        /// <param name="disposing">
        /// <see langword="true"></see> gibt sowohl verwaltete als auch nicht verwaltete Ressourcen frei;
        /// <see langword="false"></see> gibt nur nicht verwaltete Ressourcen frei.
        /// </param>
        /// <remarks>
        /// <para>
        /// Dieser Code wird hinzugefügt, damit das Dispose-Muster richtig implementiert wird.
        /// </para>
        /// <para>
        /// Die Methode <see cref="M:System.IDisposable.Dispose"></see> gibt verwaltete und nicht verwaltete Ressourcen frei, indem sie die überladene Methode Dispose(true) aufruft.
        /// </para>
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            // A second call, including the finalizer after an explicit Dispose, skips everything
            // below.
            if (!disposed)
            {
                Interlocked.Decrement(ref _count);
                disposed = true;
                // Clear runs only on an explicit Dispose. From the finalizer the items are left
                // alone, because managed objects they reference may already have been finalized.
                if (disposing)
                {
                    Clear(); // Bereinigt alle referenzierten Daten
                }

                // Setzt große Felder auf NULL (= null).
                Owner = null;
                NativeCollector = null;
                ID = null;
                // From here on, _items is null. TryGetValue, Clear, GetKeyValuePair and Contains
                // then return empty results. Members such as Count, Keys and ContainsKey use the
                // field directly and need an undisposed instance.
                _items = null;
                _referenceNotFound = null;
                _dependenciesNotFound = null;
                _controller = null;
            }
        }

        /// <summary>
        /// Ruft einen Wert ab, der angibt, ob die <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>-Instanz bereits freigegeben wurde.
        /// </summary>
        /// <value><see langword="true"></see>, wenn die Instanz freigegeben wurde; sonst <see langword="false"></see>.</value>
        public bool IsDisposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// Gibt alle von der <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>-Instanz verwendeten Ressourcen frei.
        /// </summary>
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie oben in Dispose(bool disposing) Bereinigungscode hinzu.
            Dispose(true);
            // After an explicit Dispose, the finalizer would only reach the disposed guard.
            // Suppressing it keeps the object out of the finalization queue.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Looks only at this object's own entries and takes the key literally. Unlike the indexer,
        /// it does not split "a.b" or "a:2" and does not search Owner or Sender. The value comes
        /// from krnlItem.Get(), the same call the indexer uses for a plain name.
        /// </summary>
        public bool TryGetValue(string key, out object value)
        {
            if (_items?.ContainsKey(key) == true)
            {
                value = _items[key].Get();
                return true;
            }
            value = null;
            return false;
        }

        #region [Interface Implementations]
        #region [ICollection<KeyValuePair<string, object>>]

        /// <summary>
        /// Adds the specified key and value to the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.
        /// </summary>
        /// <param name="item">The object to use as the key and value of the new element to add.</param>
        public void Add(KeyValuePair<string, object> item)
        {
            set(item.Key, item.Value);
        }

        /// <summary>Removes all items from the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.</summary>
        public void Clear()
        {
            // _items is null after Dispose, so calling Clear on a disposed instance does nothing
            // here.
            if (_items != null)
            {
                // sender and parentform are taken out before the loop, so the krnlItems of the
                // shared Sender and ParentForm objects are dropped without their Dispose being
                // called.
                _items.TryRemove("sender", out krnlItem item);
                _items.TryRemove("parentform", out item);
                // ToList takes a snapshot of the wrappers, so each one is disposed while the
                // dictionary is not being changed under the loop.
                foreach (var i in _items.Values.ToList())
                {
                    i.Dispose();
                }
                _items.Clear();
            }
            // Parked requests go too. A TryAddPointer continuation scheduled earlier then finds no
            // entry for its key and does nothing.
            _referenceNotFound?.Clear();
            _dependenciesNotFound?.Clear();
        }

        /// <summary>Returns a key and value pair for a particular key.</summary>
        /// <returns>
        /// A KeyValuePair object that contains values that are associated with a specific key.
        /// </returns>
        /// <param name="key">Name of the key to get the key and value pair for.</param>
        public KeyValuePair<string, object> GetKeyValuePair(string key)
        {
            // After Dispose the pair keeps the requested key with a null value. For a missing key,
            // however, the default pair is returned, whose Key is null.
            if (_items == null)
                return new KeyValuePair<string, object>(key, null);

            // The key is checked literally, but the value is read through the indexer. For a plain
            // name both address the same own entry.
            if (_items.ContainsKey(key))
            {
                return new KeyValuePair<string, object>(key, this[key]);
            }
            else return new KeyValuePair<string, object>();
        }

        /// <summary>
        /// Determines whether the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.</param>
        /// <returns>true if item is found in <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>; otherwise, false.</returns>
        public bool Contains(KeyValuePair<string, object> item)
        {
            // Compares krnlItem.Value with object.Equals. Boxed numbers and strings therefore
            // match by value, and other objects match by their Equals. Both key and value must
            // match.
            return _items?.ContainsKey(item.Key) == true && Equals(_items[item.Key].Value, item.Value);
        }

        /// <summary>
        /// Copies the elements of the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see> to an <see cref="T:System.Array"></see>,
        /// starting at a particular <see cref="T:System.Array"></see> index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied
        /// from <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>. The <see cref="T:System.Array"></see> must have zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            // Copies the enumerator's snapshot in order. The caller must provide enough room from
            // arrayIndex onward, or the array write throws IndexOutOfRangeException.
            foreach (var item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        /// <summary>Gets the number of elements contained in the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.</summary>
        /// <value></value>
        /// <returns>
        /// An integer with the number of items in this <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.
        /// </returns>
        public int Count
        {
            // Includes the internal "sender" and "parentform" entries when Sender or ParentForm
            // have been set.
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see> is read-only.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// true if the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see> is read-only; otherwise, false.
        /// </returns>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.</param>
        /// <returns>
        /// true if item was successfully removed from the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>; otherwise,
        /// false. This method also returns false if item is not found in the original
        /// <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.
        /// </returns>
        public bool Remove(KeyValuePair<string, object> item)
        {
            // Removes the entry only when the key exists and its value is equal. Removal then goes
            // through Remove(string), which also disposes the removed krnlItem.
            return Contains(item) && Remove(item.Key);
        }

        #endregion

        #region [IEnumerable<KeyValuePair<string,object>>]

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate
        /// through the <see cref="System.Collections.Generic.KeyValuePair`2"></see>.
        /// </returns>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return _items?.ToDictionary(i => i.Key, i => i.Value?.Value).GetEnumerator(); }
        /// <summary>
        /// Both enumerators copy key and krnlItem.Value into a new Dictionary, so later changes do
        /// not affect an iteration in progress. They use Value, not Get(). The non-generic one also
        /// sorts by the value's string form, and null values sort first under the default string
        /// comparer.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() { return _items?.ToDictionary(i => i.Key, i => i.Value?.Value).OrderBy(i => i.Value?.ToString()).GetEnumerator(); }

        /// <summary>
        /// Sets a variable in the given scope.
        /// </summary>
        /// <param name="src">
        /// The value to set, or a reference to another variable.
        /// </param>
        /// <param name="dst">
        /// The name of the target variable.
        /// </param>
        /// <param name="scope">
        /// Variablen Name und Speicher Bereich.
        /// </param>
        public void Set(object src, string dst, jsonSetvar.ESetVarScope scope)
        {
            // Picks the target object by scope. function and objectmodel go up one Owner, app two
            // and global three; any other scope keeps this. The Owner chain must be that deep, or
            // the next step throws NullReferenceException.
            var viewModel = this;
            switch (scope)
            {
                case jsonSetvar.ESetVarScope.function:
                case jsonSetvar.ESetVarScope.objectmodel: viewModel = viewModel.Owner; break;
                case jsonSetvar.ESetVarScope.app: viewModel = viewModel.Owner.Owner; break;
                case jsonSetvar.ESetVarScope.global: viewModel = viewModel.Owner.Owner.Owner; break;
            }

            // For a dotted target that does not yet resolve, creates the missing parent objects
            // first. For "&a.b.c", list is [a, b, c], so a and then a.b are added as empty
            // DynamicObjects when missing. The last segment is written by the indexer below.
            if (dst.Contains(".") && viewModel[dst.TrimStart('&')] == null)
            {
                var list = dst.TrimStart('&').Split('.');
                var obj = viewModel;
                foreach (var i in list.Take(list.Count() - 1))
                {
                    if (!obj.ContainsKey(i))
                        obj.Add(i, new DynamicObject());
                    // An existing segment must hold a DynamicObject, or this cast throws
                    // InvalidCastException.
                    obj = (DynamicObject)obj[i];
                }
            }

            // For objectmodel scope, or a source that starts with "&_", the service's
            // NativeCollector is set to the collector of the object holding the target. This
            // happens before the try, and the finally block resets it.
            if (scope == jsonSetvar.ESetVarScope.objectmodel || (src is string && (src as string).StartsWith("&_")))
                SyvatecService.Service.NativeCollector = viewModel.GetNativeCollector(dst.StartsWith("&") ? dst.Substring(1) : dst);

            try
            {
                // String sources are treated as small literals. "null", "true" and "false" become
                // null and booleans, and "this" becomes a clone of this object, not of the scope
                // target. Any other string is kept, except that "&name" is resolved to the named
                // value.
                if(src is string)
                {
                    switch(src as string)
                    {
                        case "null": src = null; break;
                        case "true": src = true; break;
                        case "false": src = false; break;
                        case "this":
                            src = this.Clone(); break;
                        default:
                            if ((src as string).StartsWith("&"))
                            {
                                var name = (src as string).Substring(1);
                                src = this[name];
                                // The lookup through this (including its Owner and Sender chains)
                                // runs first. A null there, including a value that really is null,
                                // falls back to the scope target.
                                if(src == null)
                                    src = viewModel[name];
                            }
                            // The resolved value is copied so the target does not share it. Arrays
                            // go through krnlHelper.CloneArray, and other ICloneable values,
                            // including DynamicObject and string, through Clone. Non-string
                            // sources skip this block and are stored as given.
                            if (src is object[])
                                src = krnlHelper.CloneArray(src as object[]);
                            else if (src is ICloneable)
                                src = (src as ICloneable).Clone();
                            break;
                    }
                }

                // A leading "&" on the target is stripped, so "&x" and "x" write the same entry.
                if (dst.StartsWith("&"))
                    viewModel[dst.Substring(1)] = src;
                else viewModel[dst] = src;
            }
            finally
            {
                // Runs even when the assignment throws. The service value is left null afterwards,
                // whether or not it was set above.
                SyvatecService.Service.NativeCollector = null;
            }
        }

        public void Assign(string src, string dst, jsonSetvar.ESetVarScope scope)
        {
            // Unlike Set, objectmodel scope is not mapped here, so it keeps this object as the
            // target.
            var viewModel = this;
            switch (scope)
            {
                case jsonSetvar.ESetVarScope.function: viewModel = viewModel.Owner; break;
                case jsonSetvar.ESetVarScope.app: viewModel = viewModel.Owner.Owner; break;
                case jsonSetvar.ESetVarScope.global: viewModel = viewModel.Owner.Owner.Owner; break;
            }
            // "this" stores this object itself, not a clone, typed as DynamicObject. "&name" turns
            // the target into a live pointer through AddPointerOf. Anything else is stored as a
            // literal string, so "null" or "true" stay text here.
            if (src == "this")
                viewModel.Add(dst, this, typeof(DynamicObject));
            else if (src.StartsWith("&"))
                viewModel.AddPointerOf(dst, src.Substring(1));
            else viewModel.Add(dst, src, typeof(string));
        }

        /// <summary>
        /// The copy shares the same Owner, ParentForm and Sender instances. Setting ParentForm and
        /// Sender also adds "parentform" and "sender" entries to the copy when those values are not
        /// null.
        /// </summary>
        public object Clone()
        {
            var dyn = new DynamicObject()
            {
                Owner = this.Owner,
                ParentForm = this.ParentForm,
                Sender = this.Sender
            };
            foreach (var item in this._items)
            {
                // sender and parentform are the shared Sender and ParentForm set above.
                if (item.Key.Equals("sender", StringComparison.OrdinalIgnoreCase) || item.Key.Equals("parentform", StringComparison.OrdinalIgnoreCase))
                    continue;
                // Pointer entries are read through Value and re-added through Add, which builds a
                // plain krnlItem. The clone therefore holds the values themselves, not links to
                // the source entries.
                object val = item.Value.Value;
                if (val is object[])
                    val = krnlHelper.CloneArray(val as object[]);
                // Arrays are first copied by krnlHelper.CloneArray. Because arrays are ICloneable,
                // that copy is then shallow-copied again by Clone. Nested DynamicObjects recurse
                // through this method, and values that are not ICloneable are shared.
                dyn.Add(item.Key, (val as ICloneable)?.Clone() ?? val,
                item.Value.GetType()
                );
            }
            return dyn;
        }

        public DynamicController NativeController
        {
            get
            {
                return _controller;
            }
            set { _controller = value; }
        }
        public DynamicController Controller
        {
            // With no controller of its own, uses the controller of the active function's current
            // view model. The result can be null, so every caller here uses ?.
            get { return NativeController ?? SyvatecService.Service.ActiveFunction?.ViewModel?.Current?.Controller; }
        }

        public void AddNotifyChange(string name, string[] dependencies)
        {
            Controller?.AddNotifyChange(name, dependencies);
        }
        /// <summary>
        /// Checks only this object's own entries. An entry that exists but has no change action
        /// returns false.
        /// </summary>
        public bool HasOnChange(string name)
        {
            return _items.ContainsKey(name) &&
                _items[name].OnChange != null;
        }
        /// <summary>
        /// Does nothing for a name that is not an own entry. Otherwise any existing change action
        /// is replaced by one that notifies the controller with a null action.
        /// </summary>
        public void AddOnChange(string name)
        {
            if (_items.ContainsKey(name))
            {
                _items[name].OnChange = () =>
                {
                    Controller?.NotifyChange(name, null);
                };
            }
        }
        /// <summary>
        /// With a name, first tells the controller that name depends on dependency. Then dependency
        /// is resolved in this object only (owner with local true). "a.b" recurses into object a
        /// with "b". "a:2.b" recurses into element 2 of array a with "b". A plain own name gets a
        /// change action. Otherwise the original string is parked under the root name. Example:
        /// ("total", "order.amount") with no own "order" parks "order.amount" under "order". It is
        /// rerun when "order" is added here.
        /// </summary>
        public void AddDependency(string name, string dependency)
        {
            if (!string.IsNullOrEmpty(name))
                Controller?.AddNotifyChange(dependency, name);
            var dependencyOrig = dependency;
            if (dot(ref dependency, out string property))
            {
                if (colon(ref dependency, out int index))
                {
                    // The entry is also parked when the root name exists but its value is not a
                    // DynamicObject array. Replay happens only when that root name is newly added,
                    // not when its value changes.
                    if (owner(dependency, true)?._items[dependency].Value is DynamicObject[] obj)
                    {
                        obj[index].AddDependency(null, property);
                        return;
                    }
                    // ConcurrentBag accepts duplicates, so the Contains check keeps each original
                    // string in the bag once.
                    if (!_dependenciesNotFound.ContainsKey(dependency))
                        _dependenciesNotFound.TryAdd(dependency, new ConcurrentBag<string>());
                    if (!_dependenciesNotFound[dependency].Contains(dependencyOrig))
                        _dependenciesNotFound[dependency].Add(dependencyOrig);
                }
                else
                {
                    if (owner(dependency, true)?._items[dependency].Value is DynamicObject dyn)
                    {
                        dyn.AddDependency(null, property);
                        return;
                    }
                    if (!_dependenciesNotFound.ContainsKey(dependency))
                        _dependenciesNotFound.TryAdd(dependency, new ConcurrentBag<string>());
                    if (!_dependenciesNotFound[dependency].Contains(dependencyOrig))
                        _dependenciesNotFound[dependency].Add(dependencyOrig);
                }
            }
            else
            {
                if (colon(ref dependency, out int index))
                {
                    if (owner(dependency, true)?._items[dependency].Value is DynamicObject[] obj)
                    {
                        // The element receives the root name left after colon, because a "name:n"
                        // path has no property part to pass on.
                        obj[index].AddDependency(null, dependency);
                        return;
                    }
                    if (!_dependenciesNotFound.ContainsKey(dependency))
                        _dependenciesNotFound.TryAdd(dependency, new ConcurrentBag<string>());
                    if (!_dependenciesNotFound[dependency].Contains(dependencyOrig))
                        _dependenciesNotFound[dependency].Add(dependencyOrig);
                }
                else if (_items.ContainsKey(dependency))
                {
                    // An existing change action, for example one set by AddChangeAction, is kept,
                    // not replaced.
                    if (!HasOnChange(dependency))
                        AddOnChange(dependency);
                }
                else
                {
                    if (!_dependenciesNotFound.ContainsKey(dependency))
                        _dependenciesNotFound.TryAdd(dependency, new ConcurrentBag<string>());
                    if (!_dependenciesNotFound[dependency].Contains(dependencyOrig))
                        _dependenciesNotFound[dependency].Add(dependencyOrig);
                }
            }
        }
        /// <summary>
        /// Like AddOnChange, but passes action to NotifyChange. It overwrites any earlier change
        /// action, so for a name only the last of AddOnChange and AddChangeAction takes effect.
        /// </summary>
        public void AddChangeAction(string name, string action)
        {
            if (_items.ContainsKey(name))
            {
                _items[name].OnChange = () => Controller?.NotifyChange(name, action);
            }
        }
        /// <summary>
        /// Filter setup runs only for validators that are filter validators and also
        /// IValidator&lt;bool&gt; or IValidator&lt;string&gt;. Any other validator is just handed
        /// to the controller.
        /// </summary>
        public void AddValidator(string key, string index_ref, Interfaces.IValidator validator)
        {
            if (validator is Interfaces.IFilterValidator)
            {
                if (validator is Interfaces.IValidator<bool>)
                    InitFilterValidator<bool>(key, index_ref, validator as Interfaces.IValidator<bool>);
                else if (validator is Interfaces.IValidator<string>)
                    InitFilterValidator<string>(key, index_ref, validator as Interfaces.IValidator<string>);
            }
            Controller?.AddValidator(key, validator);
        }
        /// <summary>
        /// Dependencies is read after Filter.Init(this). Each dependency notifies the error entry
        /// for this key and index reference; for key "qty" and index_ref "2" that is "qty_error2".
        /// A null Filter skips registration.
        /// </summary>
        private void InitFilterValidator<T>(string key, string index_ref, Interfaces.IValidator<T> validator)
        {
            if (validator.Filter != null)
            {
                validator.Filter.Init(this);
                if (validator.Filter.Dependencies.Count > 0)
                {
                    foreach (var item in validator.Filter.Dependencies)
                    {
                        Controller?.AddNotifyChange(item, $"{key}_error{index_ref}");
                    }
                }
            }
        }
        /// <summary>
        /// Uses the caller's dependency list and the plain "{key}_error" name, with no index
        /// suffix. No filter is initialised.
        /// </summary>
        public void AddValidator(string key, Interfaces.IValidator validator, List<string> dependencies)
        {
            foreach (var item in dependencies)
                Controller?.AddNotifyChange(item, $"{key}_error");
            Controller?.AddValidator(key, validator);
        }
        /// <summary>
        /// key is cut to its root name. dot and colon strip the property and the index, which are
        /// not used further. The out value is the created or reset entry under key.
        /// </summary>
        private void clearObject(ref string key, out DynamicObject owner, jsonModel model, jsonSetvar.ESetVarScope scope)
        {
            // Scope mapping as in Assign. objectmodel is not mapped, so it stays on this object.
            var viewModel = this;
            switch (scope)
            {
                case jsonSetvar.ESetVarScope.function: viewModel = viewModel.Owner; break;
                case jsonSetvar.ESetVarScope.app: viewModel = viewModel.Owner.Owner; break;
                case jsonSetvar.ESetVarScope.global: viewModel = viewModel.Owner.Owner.Owner; break;
            }
            dot(ref key, out string property);
            colon(ref key, out int index);
            // A missing root name is built from scratch, with one entry per model definition.
            // Array primitives get empty typed arrays, scalars get null, and object definitions
            // get either a nested object built from their own model or an empty DynamicObject.
            if (!viewModel.ContainsKey(key))
            {
                var obj = new DynamicObject();
                // Entries are added concurrently into obj's ConcurrentDictionary, so their
                // insertion order is not fixed.
                Parallel.ForEach(model.definitions.Values, item =>
                {
                    switch (item.primitive)
                    {
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_bool: obj.Add(item.Name, new bool?[] { }); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_date:
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_datetime: obj.Add(item.Name, new DateTime?[] { }); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_time: obj.Add(item.Name, new Core.Services.DataStore.Time[] { }); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_decimal: obj.Add(item.Name, new decimal?[] { }); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_int:
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_smallint: obj.Add(item.Name, new int?[] { }); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_object: obj.Add(item.Name, new DynamicObject[] { }); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_string:
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_unique: obj.Add(item.Name, new string[] { }); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@bool: obj.Add(item.Name, null); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.date:
                        case jsonModelviewProp.EModelviewPropPrimitive.datetime: obj.Add(item.Name, null); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.time: obj.Add(item.Name, null); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@decimal: obj.Add(item.Name, null); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@int:
                        case jsonModelviewProp.EModelviewPropPrimitive.smallint: obj.Add(item.Name, null); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@object:
                            var type = item.objectmodel;
                            if (!string.IsNullOrEmpty(type))
                            {
                                var service = SyvatecService.Service;
                                var f_models = service.ActiveFunction.Functions.model;
                                // A nested model is built only when the active function defines it
                                // and its name differs, ignoring case, from the model being built.
                                // A definition that names the model itself gets an empty
                                // DynamicObject instead.
                                if (f_models.ContainsKey(type) && type.ToLower() != model.Name.ToLower())
                                {
                                    var m = f_models[type];
                                    // action scope keeps the target at obj, so the nested object
                                    // is created as an entry of obj.
                                    obj.CreateFromModel(item.Name, m, jsonSetvar.ESetVarScope.action);
                                    m = null;
                                }
                                else
                                    obj.Add(item.Name, new DynamicObject());
                            }
                            else
                                obj.Add(item.Name, new DynamicObject());
                            break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@string:
                        case jsonModelviewProp.EModelviewPropPrimitive.unique: obj.Add(item.Name, null); break;
                        default: obj.Add(item.Name, null); break;
                    }
                });
                // Every object built or reset by this method ends with a "_phantom" entry set to
                // true.
                obj["_phantom"] = true;
                // Adding the root name triggers TryAddPointer, so pointers and dependencies parked
                // under it are replayed.
                viewModel.Add(key, obj);
                viewModel = obj;
                obj = null;
            }
            else
            {
                viewModel = viewModel[key] as DynamicObject;
                // Reset path: names the model does not define are kept but set to null. Unless the
                // model defines them, this includes "_phantom", "sender" and "parentform".
                // Definitions missing from the object are not added, and object definitions become
                // empty DynamicObjects, not models rebuilt recursively.
                Parallel.ForEach(viewModel.Keys, name =>
                {
                    if (!model.definitions.ContainsKey(name))
                    {
                        viewModel[name] = null;
                        return;
                    }
                    // The old entry is removed and disposed first, so the indexer creates a fresh
                    // plain item. Writing into the old item would keep any pointer or change
                    // action it had.
                    viewModel.Remove(name);
                    switch (model.definitions[name].primitive)
                    {
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_bool: viewModel[name] = new bool?[] { }; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_date:
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_datetime: viewModel[name] = new DateTime?[] { }; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_time: viewModel[name] = new Core.Services.DataStore.Time[] { }; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_decimal: viewModel[name] = new decimal?[] { }; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_int:
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_smallint: viewModel[name] = new int?[] { }; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_object: viewModel[name] = new DynamicObject[] { }; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_string:
                        case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_unique: viewModel[name] = new string[] { }; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@bool: viewModel[name] = null; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.date:
                        case jsonModelviewProp.EModelviewPropPrimitive.datetime: viewModel[name] = null; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.time: viewModel[name] = null; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@decimal: viewModel[name] = null; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@int:
                        case jsonModelviewProp.EModelviewPropPrimitive.smallint: viewModel[name] = null; break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@object: viewModel[name] = new DynamicObject(); break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@string:
                        case jsonModelviewProp.EModelviewPropPrimitive.unique: viewModel[name] = null; break;
                        default: viewModel[name] = null; break;
                    }
                });
                viewModel["_phantom"] = true;
            }
            // owner is the object that was created or reset, the one callers fill with values.
            owner = viewModel;
            viewModel = null;
        }
        public void CreateFromModel(string key, jsonModel model, jsonSetvar.ESetVarScope scope)
        {
            clearObject(ref key, out DynamicObject owner, model, scope);
        }
        public void CreateFromModelWithDefault(string key, jsonModel model, DynamicObject other, jsonSetvar.ESetVarScope scope)
        {
            // Starts from a reset or newly built object, then copies the values of a clone of
            // other over it. The copy goes through the indexer, so keys holding "." or ":" are
            // treated as paths. The clone's "sender" and "parentform" entries, present when other
            // has them, are copied too.
            clearObject(ref key, out DynamicObject owner, model, scope);
            if (other != null)
            {
                var clone = (DynamicObject)other.Clone();
                foreach (var item in clone)
                {
                    owner[item.Key] = item.Value;
                }
                // The temporary clone is disposed once its values have been copied.
                clone.Dispose(); clone = null;
            }
        }
        #endregion
        #endregion

        #region [Properties]
        /// <summary>
        /// Value of ID
        /// </summary>
        public string ID { get; set; }
        #endregion

        #region [Indexers]
        /// <summary>Gets or sets element with the specified key.</summary>
        /// <value></value>
        /// <returns>
        /// The element with the specified key.
        /// </returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">
        /// </exception>
        public object this[string key]
        {
            // dot runs before colon, so "rows:2.name" yields root "rows", index 2 and property
            // "name". Any further dots stay in the property; "a.b.c" reads property "b.c" from a.
            // A root found in no object reads as null rather than throwing.
            get
            {
                if (dot(ref key, out string property))
                {
                    if (colon(ref key, out int index))
                    {
                        return owner(key)?._items[key].Get(index, property);
                    }
                    return owner(key)?._items[key].Get(property);
                }
                if (colon(ref key, out int i))
                {
                    return owner(key)?._items[key].Get(i);
                }
                return owner(key)?._items[key].Get();
            }
            // Dotted writes go to the object that already holds the root name. If none does, the
            // write does nothing. Plain and indexed writes go to this object's set overloads,
            // which can create the entry.
            set
            {
                if (dot(ref key, out string property))
                {
                    if (colon(ref key, out int index))
                    {
                        owner(key)?.set(key, index, property, value);
                        return;
                    }
                    owner(key)?.set(key, property, value);
                }
                else if (colon(ref key, out int index))
                {
                    set(key, index, value);
                }
                else
                {
                    set(key, value);
                }
            }
        }
        #endregion

        #region [private void set(...)]
        /// <summary>
        /// An existing own entry takes the write only if it is a krnlReference or
        /// krnlPointer2Reference; other kinds ignore it. Otherwise the write goes to the direct
        /// Owner or the direct Sender, when that object holds the name itself. Failing both, a new
        /// empty DynamicObject wrapped in krnlReference is added and the property is written into
        /// it.
        /// </summary>
        private void set(string key, string property, object value, Action onChange = null)
        {
            if (_items?.ContainsKey(key) == true)
            {
                if (_items[key] is krnlReference reference)
                    reference.Set(property, value);
                else if (_items[key] is krnlPointer2Reference pointer2Reference)
                    pointer2Reference.Set(property, value);
            }
            else if (Owner?._items?.ContainsKey(key) == true)
            {
                Owner.set(key, property, value, onChange);
            }
            else if (Sender?._items?.ContainsKey(key) == true)
            {
                Sender.set(key, property, value, onChange);
            }
            else
            {
                var obj = new DynamicObject();
                // The new reference gets no change action, even when onChange was passed in.
                var krnl = new krnlReference(obj, typeof(DynamicObject), null);
                _items.TryAdd(key, krnl);
                krnl.Set(property, value);
                TryAddPointer(key);
            }
        }
        /// <summary>
        /// Same search as the property overload. Existing entries accept the write only as
        /// krnlArrayReference or krnlIndexedPointer2Reference. A missing name becomes a
        /// krnlArrayReference over an empty DynamicObject array, which receives onChange.
        /// </summary>
        private void set(string key, int index, string property, object value, Action onChange = null)
        {
            if (_items?.ContainsKey(key) == true)
            {
                if (_items[key] is krnlArrayReference arrayReference)
                    arrayReference.Set(index, property, value);
                else if (_items[key] is krnlIndexedPointer2Reference pointer2Reference)
                    pointer2Reference.Set(index, property, value);
            }
            else if (Owner?._items?.ContainsKey(key) == true)
            {
                Owner.set(key, index, property, value, onChange);
            }
            else if (Sender?._items?.ContainsKey(key) == true)
            {
                Sender.set(key, index, property, value, onChange);
            }
            else
            {
                object[] dyns = new DynamicObject[] { };
                var krnl = new krnlArrayReference(dyns, typeof(DynamicObject[]), onChange);
                _items.TryAdd(key, krnl);
                krnl.Set(index, property, value);
                TryAddPointer(key);
            }
        }
        /// <summary>
        /// A missing name becomes an empty krnlArray. Existing entries other than krnlArray
        /// (krnlArrayReference included) and krnlIndexedPointer are left unchanged.
        /// </summary>
        private void set(string key, int index, object value, Action onChange = null)
        {
            if (_items?.ContainsKey(key) == true)
            {
                if (_items[key] is krnlArray arrayReference)
                    arrayReference.Set(index, value);
                else if (_items[key] is krnlIndexedPointer indexedPointer)
                    indexedPointer.Set(index, value);
            }
            else if (Owner?._items?.ContainsKey(key) == true)
            {
                Owner.set(key, index, value, onChange);
            }
            else if (Sender?._items?.ContainsKey(key) == true)
            {
                Sender.set(key, index, value, onChange);
            }
            else
            {
                var krnl = new krnlArray(new object[] { }, typeof(object[]), onChange);
                _items.TryAdd(key, krnl);
                krnl.Set(index, value);
                TryAddPointer(key);
            }
        }
        /// <summary>
        /// Unlike the other overloads, this one searches neither Owner nor Sender. Writing a plain
        /// name that exists only in an Owner creates an own entry that hides it from later reads.
        /// For an existing entry, type is ignored and onChange replaces the change action only when
        /// it is not null.
        /// </summary>
        private void set(string key, object value, Type type = null, Action onChange = null)
        {
            if (_items?.ContainsKey(key) == true)
            {
                if(onChange != null)
                    _items[key].OnChange = onChange;
                _items[key].Set(value, true);
            }
            else
            {
                _items.TryAdd(key, krnlItem.Create(value, type, onChange));
                TryAddPointer(key);
            }
        }
        #endregion

        #region [Add & Remove]
        /// <summary>
        /// Add takes the key literally: "a.b" becomes one key containing a dot. An existing key is
        /// overwritten instead of raising the way Dictionary.Add does.
        /// </summary>
        public void Add(string key, object value)
        {
            set(key, value);
        }

        public void Add(string key, object value, Type type)
        {
            set(key, value, type);
        }

        public void Add(string key, object value, Type type, Action onChange = null)
        {
            set(key, value, type, onChange);
        }

        /// <summary>
        /// A null key is mapped to the empty string, because ConcurrentDictionary rejects null
        /// keys. The key is not split into a path, and only own entries are removed.
        /// </summary>
        public bool Remove(string key)
        {
            if (key == null)
                key = string.Empty;

            if (_items.ContainsKey(key))
            {
                // Returns true once the key was seen, even if another thread removed it first.
                // Only the item actually removed here is disposed.
                if (_items.TryRemove(key, out krnlItem removedItem))
                {
                    removedItem?.Dispose();
                }
                return true;
            }
            else return false;
        }
        #endregion

        #region [Type]
        /// <summary>
        /// "a.b" asks object a for the type of "b", and "a:2.b" asks element 2. "a:2" throws. A
        /// missing root, or a value of the wrong kind, returns null.
        /// </summary>
        public Type GetType(string key)
        {
            if (dot(ref key, out string property))
            {
                if (colon(ref key, out int index))
                {
                    if (owner(key)?._items[key].Value is DynamicObject[] obj)
                    {
                        return obj[index].GetType(property);
                    }
                }
                else
                {
                    if (owner(key)?._items[key].Value is DynamicObject obj)
                    {
                        return obj.GetType(property);
                    }
                }
            }
            else if (colon(ref key, out int index))
            {
                throw new Exception("Invalid set type on array");
            }
            else
            {
                return owner(key)?._items[key].GetType();
            }
            return null;
        }
        /// <summary>
        /// Mirrors GetType: a path sets the declared type on the nested object or array element. A
        /// missing root, or a value that is not a DynamicObject, changes nothing.
        /// </summary>
        public void SetType(string key, Type value)
        {
            if (dot(ref key, out string property))
            {
                if (colon(ref key, out int index))
                {
                    if (owner(key)?._items[key].Value is DynamicObject[] obj)
                    {
                        obj[index].SetType(property, value);
                        return;
                    }
                }
                else
                {
                    if (owner(key)?._items[key].Value is DynamicObject obj)
                    {
                        obj.SetType(property, value);
                        return;
                    }
                }
            }
            else if (colon(ref key, out int index))
            {
                throw new Exception("Invalid set type on array");
            }
            else
            {
                owner(key)?._items[key].SetType(value);
            }
        }
        #endregion

        /// <summary>
        /// Called when a name is newly added, and at the end of addPointer. Parked pointer requests
        /// are replayed after 100 ms on the thread pool, with this object as source owner. A
        /// request is replayed only when the missing name appears in the same object that parked
        /// it.
        /// </summary>
        private void TryAddPointer(string key)
        {
            if (_referenceNotFound.ContainsKey(key))
            {
                Task.Delay(100).ContinueWith(e =>
                {
                    // The key is checked again inside the continuation, because Clear or a
                    // parallel replay may have removed it during the delay.
                    if (_referenceNotFound.ContainsKey(key))
                    {
                        foreach (var i in _referenceNotFound[key].Keys)
                        {
                            addPointer(i.Key, this, i.Source, i.Index, i.Property, i.Primitive, i.OnChange);
                        }
                        if (_referenceNotFound.TryRemove(key, out ConcurrentDictionary<AddPointerNotFound, bool> value))
                            value.Clear();
                    }
                });
            }
            if (_dependenciesNotFound.ContainsKey(key))
            {
                Task.Delay(100).ContinueWith(e =>
                {
                    if (_dependenciesNotFound.ContainsKey(key))
                    {
                        foreach (var i in _dependenciesNotFound[key])
                        {
                            // AddDependency is rerun with no name, so only the path resolution is
                            // repeated; the controller registration from the first call is not
                            // repeated.
                            AddDependency(null, i);
                        }
                        _dependenciesNotFound.TryRemove(key, out ConcurrentBag<string> value);
                    }
                });
            }
        }

        /// <summary>
        /// Returns the first object holding key. It checks this object, then the whole Owner chain
        /// (which also checks each Owner's Sender), then this object's Sender chain. With local
        /// true, only this object is checked.
        /// </summary>
        private DynamicObject owner(string key, bool local = false)
        {
            if (_items?.ContainsKey(key) == true)
                return this;
            if (local)
                return null;
            var ret = Owner?.owner(key);
            if (ret == null)
                ret = Sender?.owner(key);
            return ret;
        }

        /// <summary>
        /// The target path is resolved first. "a.b", "a:2.b" and "a:2" forward the request to the
        /// nested object or element, passing this as src_owner so the source is still looked up
        /// from here. The source can be "s", "s:2", "s.p" or "s:2.p". Example: ("total",
        /// "order.amount") with order held by Owner gives a krnlPointer2Reference for "amount" over
        /// Owner's "order" item.
        /// </summary>
        public void AddPointerOf(string key, string src, jsonModelviewProp.EModelviewPropPrimitive primitive = jsonModelviewProp.EModelviewPropPrimitive.unknown, Action onChange = null, DynamicObject src_owner = null, bool local = false)
        {
            if (dot(ref key, out string property))
            {
                if (colon(ref key, out int index))
                {
                    if (owner(key, local)?._items[key].Value is DynamicObject[] obj)
                    {
                        obj[index].AddPointerOf(property, src, primitive, onChange, this);
                        return;
                    }
                }
                else
                {
                    if (owner(key, local)?._items[key].Value is DynamicObject obj)
                    {
                        obj.AddPointerOf(property, src, primitive, onChange, this);
                        return;
                    }
                }
            }
            else
            {
                if (colon(ref key, out int index))
                {
                    if (owner(key, local)?._items[key].Value is DynamicObject[] obj)
                    {
                        obj[index].AddPointerOf(property, src, primitive, onChange, this);
                        return;
                    }
                }
                else
                {
                    if (dot(ref src, out string src_property))
                    {
                        if (colon(ref src, out int src_index))
                        {
                            // For dotted sources, local limits the source search to src_owner or
                            // this. The two undotted branches below call owner without it and
                            // search the chains.
                            var src_owner_ = (src_owner ?? this).owner(src, local);
                            if (src_owner_ != null)
                            {
                                addPointer(key, src_owner_, src, src_index, src_property, primitive, onChange);
                            }
                            else
                            {
                                // TryAdd makes one inner set per source root. Later requests for
                                // the same root join it.
                                _referenceNotFound.TryAdd(src, new ConcurrentDictionary<AddPointerNotFound, bool>());
                                _referenceNotFound[src].TryAdd(new AddPointerNotFound
                                {
                                    Key = key,
                                    OnChange = onChange,
                                    Source = src,
                                    Property = src_property,
                                    Index = src_index,
                                    Primitive = primitive
                                }, false);
                            }
                        }
                        else
                        {
                            var src_owner_ = (src_owner ?? this).owner(src, local);
                            if (src_owner_ != null)
                            {
                                addPointer(key, src_owner_, src, -1, src_property, primitive, onChange);
                            }
                            else
                            {
                                _referenceNotFound.TryAdd(src, new ConcurrentDictionary<AddPointerNotFound, bool>());
                                _referenceNotFound[src].TryAdd(new AddPointerNotFound
                                {
                                    Key = key,
                                    OnChange = onChange,
                                    Source = src,
                                    Property = src_property,
                                    Index = -1,
                                    Primitive = primitive
                                }, false);
                            }
                        }
                    }
                    else if (colon(ref src, out int src_index))
                    {
                        var src_owner_ = (src_owner ?? this).owner(src);
                        if (src_owner_ != null)
                        {
                            addPointer(key, src_owner_, src, src_index, string.Empty, primitive, onChange);
                        }
                        else
                        {
                            _referenceNotFound.TryAdd(src, new ConcurrentDictionary<AddPointerNotFound, bool>());
                            _referenceNotFound[src].TryAdd(new AddPointerNotFound
                            {
                                Key = key,
                                OnChange = onChange,
                                Source = src,
                                Property = string.Empty,
                                Index = src_index,
                                Primitive = primitive
                            }, false);
                        }
                    }
                    else
                    {
                        var src_owner_ = (src_owner ?? this).owner(src);
                        if (src_owner_ != null)
                        {
                            addPointer(key, src_owner_, src, -1, string.Empty, primitive, onChange);
                        }
                        else
                        { 
                            _referenceNotFound.TryAdd(src, new ConcurrentDictionary<AddPointerNotFound, bool>());
                            _referenceNotFound[src].TryAdd(new AddPointerNotFound
                            {
                                Key = key,
                                OnChange = onChange,
                                Source = src,
                                Property = string.Empty,
                                Index = -1,
                                Primitive = primitive
                            }, false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces an existing entry through krnlItem.ReplaceToPointer. A new entry becomes one of
        /// four pointer kinds, chosen by index and property. The source must exist in src_owner, or
        /// the lookup throws KeyNotFoundException.
        /// </summary>
        public void addPointer(string key, DynamicObject src_owner, string src, int index, string property, jsonModelviewProp.EModelviewPropPrimitive primitive, Action onChange)
        {
            if (_items.ContainsKey(key))
            {
                var oldKrnlval = _items[key];
                _items[key] = krnlItem.ReplaceToPointer(oldKrnlval, property, src_owner._items[src], index, onChange);
            }
            else if (index != -1)
            {
                if (string.IsNullOrEmpty(property))
                    _items[key] = new krnlIndexedPointer(src_owner._items[src], index, onChange);
                else _items[key] = new krnlIndexedPointer2Reference(property, src_owner._items[src], index, onChange);
            }
            else
            {
                if (string.IsNullOrEmpty(property))
                {
                    _items[key] = new krnlPointer(src_owner._items[src], onChange);
                    // Only whole-value pointers notify on the source name. Property pointers
                    // notify on the property name, and indexed pointers and replaced entries
                    // register nothing here.
                    AddNotifyChange(key, new string[] { src });
                }
                else
                {
                    _items[key] = new krnlPointer2Reference(property, src_owner._items[src], onChange);
                    AddNotifyChange(key, new string[] { property });
                }
            }
            // The declared type follows the primitive. For example, arrayOf_smallint gives int?[]
            // and date gives DateTime?. unknown and unlisted primitives leave the type as it is.
            switch (primitive)
            {
                case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_bool: _items[key].SetType(typeof(bool?[])); break;
                case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_date:
                case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_datetime: _items[key].SetType(typeof(DateTime?[])); break;
                case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_time: _items[key].SetType(typeof(Core.Services.DataStore.Time[])); break;
                case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_decimal: _items[key].SetType(typeof(decimal?[])); break;
                case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_int:
                case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_smallint: _items[key].SetType(typeof(int?[])); break;
                case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_object: _items[key].SetType(typeof(DynamicObject[])); break;
                case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_string:
                case jsonModelviewProp.EModelviewPropPrimitive.arrayOf_unique: _items[key].SetType(typeof(string[])); break;
                case jsonModelviewProp.EModelviewPropPrimitive.@bool: _items[key].SetType(typeof(bool?)); break;
                case jsonModelviewProp.EModelviewPropPrimitive.date:
                case jsonModelviewProp.EModelviewPropPrimitive.datetime: _items[key].SetType(typeof(DateTime?)); break;
                case jsonModelviewProp.EModelviewPropPrimitive.time: _items[key].SetType(typeof(Core.Services.DataStore.Time)); break;
                case jsonModelviewProp.EModelviewPropPrimitive.@decimal: _items[key].SetType(typeof(decimal?)); break;
                case jsonModelviewProp.EModelviewPropPrimitive.@int:
                case jsonModelviewProp.EModelviewPropPrimitive.smallint: _items[key].SetType(typeof(int?)); break;
                case jsonModelviewProp.EModelviewPropPrimitive.@object: _items[key].SetType(typeof(DynamicObject)); break;
                case jsonModelviewProp.EModelviewPropPrimitive.@string:
                case jsonModelviewProp.EModelviewPropPrimitive.unique: _items[key].SetType(typeof(string)); break;
            }
            // The pointer name now exists, so requests waiting on it are replayed.
            TryAddPointer(key);
        }

        /// <summary>
        /// The parent in the lookup chain. It is a plain property, not an entry in _items, unlike
        /// ParentForm and Sender.
        /// </summary>
        public DynamicObject Owner { get; set; }
        /// <summary>
        /// Stored as the "parentform" entry. Assigning null is ignored, so the property cannot
        /// clear it. An existing entry gets its Value assigned directly, without calling Set.
        /// </summary>
        public DynamicObject ParentForm { get { return _items.ContainsKey("parentform") ? _items["parentform"].Value as DynamicObject : null; } set { if (value != null) { if (_items.ContainsKey("parentform")) _items["parentform"].Value = value; else _items.TryAdd("parentform", krnlItem.Create(value, typeof(DynamicObject), null)); } } }
        /// <summary>
        /// Stored as the "sender" entry, with the same null handling as ParentForm. Sender is the
        /// last fallback in owner lookups and in the set overloads.
        /// </summary>
        public DynamicObject Sender { get { return _items?.ContainsKey("sender") == true ? _items["sender"].Value as DynamicObject : null; } set { if (value != null) { if (_items.ContainsKey("sender")) _items["sender"].Value = value; else _items.TryAdd("sender", krnlItem.Create(value, typeof(DynamicObject), null)); } } }

        private DynamicCollector _NativeCollector;
        public DynamicCollector NativeCollector { get { return _NativeCollector; } set { _NativeCollector = value; } } 
        /// <summary>
        /// Moves this object from its current collector to ownerCollector, and ignores null. The
        /// constructor's registration task runs apart from this method, so this code does not fix
        /// the order of the two.
        /// </summary>
        public void SetOwnerCollector(DynamicCollector ownerCollector)
        {
            if(ownerCollector != null)
            {
                NativeCollector?.Remove(this);
                NativeCollector = ownerCollector;
                ownerCollector.Add(this);
            }
        }
        /// <summary>
        /// Returns the collector of the object that holds the last path segment. For "a.b" with a
        /// holding a DynamicObject, that is the collector of whichever object holds "b" as seen
        /// from a. If the root's value is not of the expected kind, it returns the root owner's
        /// collector. A missing root returns null.
        /// </summary>
        public DynamicCollector GetNativeCollector(string key)
        {
            if (dot(ref key, out string property))
            {
                if (colon(ref key, out int index))
                {
                    var o = owner(key);
                    if (o != null)
                    {
                        if (o._items[key].Value is DynamicObject[] obj)
                        {
                            return obj[index].GetNativeCollector(property);
                        }
                        return o.NativeCollector;
                    }
                }
                else
                {
                    var o = owner(key);
                    if (o != null)
                    {
                        if (o._items[key].Value is DynamicObject obj)
                        {
                            return obj.GetNativeCollector(property);
                        }
                        return o.NativeCollector;
                    }
                }
            }
            else if (colon(ref key, out int index))
            {
                var o = owner(key);
                if (o != null)
                {
                    if (o._items[key].Value is DynamicObject[] obj)
                    {
                        return obj[index].GetNativeCollector(property);
                    }
                    return o.NativeCollector;
                }
            }
            else
            {
                return owner(key)?.NativeCollector;
            }
            return null;
        }

        /// <summary>
        /// Gets an <see cref="T:System.Collections.Generic.ICollection`1"></see> containing the keys of the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.
        /// </summary>
        /// <remarks>No deep copy, just replicates the keys; this should be fast.</remarks>
        /// <value></value>
        /// <returns>
        /// An <see cref="System.Collections.Generic.ICollection`1"></see> containing the keys of the object that implements
        /// <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.
        /// </returns>
        public ICollection<string> Keys
        {
            get
            {
                // ConcurrentDictionary returns a snapshot of its keys, including "sender" and
                // "parentform" when they are set.
                return _items.Keys;
            }
        }

        /// <summary>
        /// Determines whether the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see> contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see>.</param>
        /// <returns>
        /// true if the <see cref="T:Syvatec.Core.ViewModels.DynamicObject"></see> contains an element with the key; otherwise,
        /// false.
        /// </returns>
        public bool ContainsKey(string key) { return _items.ContainsKey(key); }
        /// <summary>
        /// Orders by the "id" entry as a string, with null sorting first. A string argument is
        /// compared against this id. A DynamicObject argument is compared by its "id", read through
        /// its indexer. A missing id, or any other argument type, gives -1. string.CompareTo
        /// depends on culture and compares character by character, so "A10" sorts before "A9".
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            if (obj is string)
            {
                if (_items.ContainsKey("id") && _items["id"]?.Value != null)
                    return (_items["id"].Value as string).CompareTo(obj as string);
                else
                    return -1;
            }
            if (obj is DynamicObject)
            {
                if (_items.ContainsKey("id") && _items["id"].Value != null && (obj as DynamicObject).ContainsKey("id"))
                    return (_items["id"].Value as string).CompareTo((obj as DynamicObject)["id"] as string);
                else
                    return -1;
            }
            return -1;
        }
        /// <summary>
        /// Values
        /// </summary>
        public ICollection<object> Values {
            // An array snapshot of each krnlItem.Value, in the dictionary's own order. It includes
            // sender and parentform.
            get { return _items.Values.Select(i => i.Value).ToArray(); } 
        }
        #endregion

        #region [Helpers]
        /// <summary>
        /// Splits at the first dot: "a.b.c" becomes key "a" and property "b.c". Without a dot, the
        /// key is unchanged and property is empty.
        /// </summary>
        private bool dot(ref string key, out string property)
        {
            var j = key.IndexOf('.');
            if (j != -1)
            {
                property = key.Substring(j + 1);
                key = key.Substring(0, j);
                return true;
            }
            else
                property = string.Empty;
            return false;
        }
        /// <summary>
        /// Splits at the first colon and parses the rest with Convert.ToInt32: "rows:3" becomes
        /// "rows" and 3. A suffix that is not a number, or an empty one, throws FormatException.
        /// Without a colon, index is -1.
        /// </summary>
        private bool colon(ref string key, out int index)
        {
            var j = key.IndexOf(':');
            if (j != -1)
            {
                index = Convert.ToInt32(key.Substring(j + 1));
                key = key.Substring(0, j);
                return true;
            }
            else
                index = -1;
            return false;
        }
        #endregion

        /// <summary>
        /// Returns the raw wrapper of an own entry, or null. The key is taken literally, without
        /// path parsing or a search of Owner or Sender.
        /// </summary>
        public krnlItem GetItem(string key)
        {
            if (_items.ContainsKey(key))
                return _items[key];
            return null;
        }

        /// <summary>
        /// Casts through object, so T must be a type this instance actually is, or
        /// InvalidCastException follows. ToArray wraps the same cast in a one-element array.
        /// </summary>
        public T ToValue<T>() => (T)(object)this;

        public T[] ToArray<T>() => new[] { (T)(object)this };

        /// <summary>
        /// Skips Clear, but still nulls the fields and lowers _count, unless Dispose already ran.
        /// </summary>
        ~DynamicObject()
        {
            Dispose(false);
        }
        #endregion
    }
}
