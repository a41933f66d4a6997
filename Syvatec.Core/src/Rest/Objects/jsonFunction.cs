/*
 * Models a JSON "function" object: its fields, view, view models, models, controller actions,
 * parameters and a tree of class rules, and lets a second function be merged into it. jsonFunction
 * owns its nested dictionaries and objects and releases them on Dispose. The rule tree runs from
 * jsonClassRule to jsonRule to jsonFieldRule, and each level disposes the level below it in the
 * same way. Merge replaces entries key by key and disposes whatever it displaces. Every class here
 * follows one pattern: a disposed flag turns repeat calls into no-ops, and the finalizer path only
 * drops references.
 */
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syvatec.Core.Rest.Converters;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("function")]
    public class jsonFunction : IRestData
    {
        /// <summary>
        /// Set once either dispose path has run, so a second Dispose call or the later finalizer
        /// does nothing.
        /// </summary>
        private bool disposed;

        public string name { get; set; }

        public string title { get; set; }

        public string owner { get; set; }

        /// <summary>
        /// These keyed dictionaries are read and written through DictionaryByNameConverter. They
        /// are ConcurrentDictionary so that Merge can update them from parallel loops.
        /// </summary>
        [JsonConverter(typeof(DictionaryByNameConverter<IRestField>))]
        public ConcurrentDictionary<string, IRestField> components { get; set; }

        [JsonConverter(typeof(DictionaryByNameConverter<IRestField>))]
        public ConcurrentDictionary<string, IRestField> view { get; set; }

        [JsonConverter(typeof(DictionaryByNameConverter<jsonModelview>))]
        public ConcurrentDictionary<string, jsonModelview> viewmodel { get; set; }

        [JsonConverter(typeof(DictionaryByNameConverter<jsonModel>))]
        public ConcurrentDictionary<string, jsonModel> model { get; set; }

        public DynamicObject modelobject { get; set; }

        [JsonConverter(typeof(DictionaryByNameConverter<IRestAction>))]
        public ConcurrentDictionary<string, IRestAction> controller { get; set; }

        public DynamicObject parameters { get; set; }

        public jsonClassRule[] classesrules { get; set; }

        /// <summary>
        /// ViewModel, App and Function are JsonIgnore, so they are set at runtime and never come
        /// from or go to the JSON.
        /// </summary>
        [JsonIgnore]
        public DynamicObject ViewModel { get; set; }

        [JsonIgnore]
        public string App { get; set; }

        [JsonIgnore]
        public string Function { get; set; }

        /// <summary>
        /// disposing is true only when called from Dispose(); the finalizer passes false, so nested
        /// objects are left alone and only the references are dropped. Clear empties each
        /// dictionary without disposing the values it held.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    components?.Clear();
                    view?.Clear();
                    viewmodel?.Clear();
                    model?.Clear();
                    modelobject?.Dispose();
                    controller?.Clear();
                    parameters?.Dispose();
                    if (classesrules != null)
                        DisposeClass.Dispose(classesrules);
                    ViewModel?.Dispose();
                }
                name = null;
                title = null;
                owner = null;
                components = null;
                view = null;
                viewmodel = null;
                model = null;
                modelobject = null;
                controller = null;
                parameters = null;
                classesrules = null;
                ViewModel = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        ~jsonFunction()
        {
            Dispose(false);
        }

        /// <summary>
        /// A function object can't be turned into an array or a single value, so both conversions
        /// throw NotSupportedException.
        /// </summary>
        public T[] ToArray<T>()
        {
            throw new NotSupportedException();
        }

        public T ToValue<T>()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// For each of the five dictionaries, every entry of other replaces the entry with the same
        /// key here, and keys found only here are kept. For example, this {a, b} merged with other
        /// {b, c} gives a, other's b and c, and the old b is disposed. Values are shared by
        /// reference, not copied. modelobject, parameters and classesrules are not merged. All five
        /// dictionaries on both objects must be non-null.
        /// </summary>
        public void Merge(jsonFunction other)
        {
            System.Threading.Tasks.Parallel.ForEach(other.components, (item) =>
            {
                // Each key of other is visited once, so only one parallel iteration touches a
                // given key. The displaced value is disposed before the new one is added under the
                // same key.
                if (components.TryRemove(item.Key, out IRestField field))
                    field?.Dispose();
                components.TryAdd(item.Key, item.Value);
            });

            System.Threading.Tasks.Parallel.ForEach(other.view, (item) =>
            {
                if (view.TryRemove(item.Key, out IRestField field))
                    field?.Dispose();
                view.TryAdd(item.Key, item.Value);
            });

            System.Threading.Tasks.Parallel.ForEach(other.viewmodel, (item) =>
            {
                if (viewmodel.TryRemove(item.Key, out jsonModelview field))
                    field?.Dispose();
                viewmodel.TryAdd(item.Key, item.Value);
            });

            System.Threading.Tasks.Parallel.ForEach(other.model, (item) =>
            {
                if (model.TryRemove(item.Key, out jsonModel field))
                    field?.Dispose();
                model.TryAdd(item.Key, item.Value);
            });

            System.Threading.Tasks.Parallel.ForEach(other.controller, (item) =>
            {
                if (controller.TryRemove(item.Key, out IRestAction field))
                    field?.Dispose();
                controller.TryAdd(item.Key, item.Value);
            });
        }
    }

    /// <summary>
    /// One CSS-style class name with the rules that apply to it. Disposing it disposes the rules
    /// array when called explicitly.
    /// </summary>
    [JsonObject("classrule")]
    public class jsonClassRule : IDisposable
    {
        private bool disposed;

        public string classname { get; set; }

        public jsonRule[] rules { get; set; }

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (rules != null)
                        DisposeClass.Dispose(rules);
                }
                classname = null;
                rules = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonClassRule()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// A rule with a validity string and separate field-rule lists for insert, update and view.
    /// Each list is handed to DisposeClass.Dispose on explicit disposal.
    /// </summary>
    [JsonObject("rule")]
    public class jsonRule : IDisposable
    {
        private bool disposed;

        public string validity { get; set; }

        public jsonFieldRule[] insert { get; set; }

        public jsonFieldRule[] update { get; set; }

        public jsonFieldRule[] view { get; set; }

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (insert != null)
                        DisposeClass.Dispose(insert);
                    if (update != null)
                        DisposeClass.Dispose(update);
                    if (view != null)
                        DisposeClass.Dispose(view);
                }
                validity = null;
                insert = null;
                update = null;
                view = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonRule()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// Per-property settings, all kept as raw strings exactly as they appear in the JSON.
    /// </summary>
    [JsonObject("fieldrule")]
    public class jsonFieldRule : IDisposable
    {
        private bool disposed;

        public string property { get; set; }

        public string visible { get; set; }

        public string enabled { get; set; }

        public string defaultValue { get; set; }

        public string label { get; set; }

        public string mandatory { get; set; }

        public string length { get; set; }

        public string regex { get; set; }

        /// <summary>
        /// Only strings are held, so both dispose paths just drop them.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                property = null;
                visible = null;
                enabled = null;
                defaultValue = null;
                label = null;
                mandatory = null;
                length = null;
                regex = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonFieldRule()
        {
            Dispose(false);
        }
    }
}
