/*
 * Builds the properties of a dynamic view model from a modelview definition read from JSON. Init
 * indexes the definitions by name, ignoring case, and adds a "_phantom" bool slot when none is
 * declared. It then calls InitProperty for each definition while DynamicController.DisableEvent is
 * set, and runs the oncreate action only after events are turned back on. InitProperty removes
 * each name from the shared index as it handles it. A property that another one references is
 * therefore set up first and skipped when the loop reaches it. Each property gets one of four
 * things: a fixed value, a pointer to another path, a filter-backed value, or an empty typed slot
 * chosen by its primitive.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Syvatec.Core.Filters;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [Newtonsoft.Json.JsonObject(Id = "modelview")]
    public class jsonModelview : IDictionaryByName, IRestInterface, IDisposable
    {
        private bool disposed;

        public string Name { get; set; }

        public jsonModelviewProp[] properties { get; set; }

        public string oncreate { get; set; }

        public async System.Threading.Tasks.Task Init(DynamicObject viewModel, SyvatecService syvatecService)
        {
            // Events stay off while slots are added. The finally block turns them back on even if
            // a property throws, so a failed Init does not leave events disabled.
            DynamicController.DisableEvent = true;

            try
            {
                // Holds the definitions not yet initialized. InitProperty removes entries from it,
                // and that is how each property is set up only once.
                ConcurrentDictionary<string, jsonModelviewProp> properties_name = new ConcurrentDictionary<string, jsonModelviewProp>(StringComparer.OrdinalIgnoreCase);

                // TryAdd keeps the first of any duplicate names, compared without case. The first
                // duplicate reached in the loop is initialized from its own definition, and later
                // ones find no entry and are skipped.
                foreach (jsonModelviewProp property in properties)
                    properties_name.TryAdd(property.name, property);

                // The implicit "_phantom" slot is added only when it is not declared. A declared
                // "_phantom" goes through InitProperty like any other property.
                if (!properties_name.ContainsKey("_phantom"))
                    viewModel.Add("_phantom", false, typeof(bool?));

                foreach (jsonModelviewProp property in properties)
                    InitProperty(viewModel, property, properties_name);
            }
            finally
            {
                DynamicController.DisableEvent = false;
            }

            // Runs outside the try block, so the action sees events enabled and a fully built view
            // model.
            if (!string.IsNullOrEmpty(oncreate))
                await syvatecService.EngageAction(oncreate);
        }

        /// <summary>
        /// force is true only for a referenced property whose entry the caller has already removed.
        /// Without it, the TryRemove test would fail and the property would never be added.
        /// </summary>
        private static void InitProperty(DynamicObject viewModel, jsonModelviewProp prop, ConcurrentDictionary<string, jsonModelviewProp> properties_name, bool force = false)
        {
            jsonModelviewProp property;

            // Removing the entry tests whether the property is still pending and marks it done in
            // one step.
            if (force || properties_name.TryRemove(prop.name, out property))
            {
                if (prop.notifychange != null)
                    viewModel.AddNotifyChange(prop.name, prop.notifychange);

                System.Action OnPropertyChange = null;

                // The closure reads viewModel.Controller when the change fires, not now. If no
                // controller exists at that point, nothing is notified.
                if (!string.IsNullOrEmpty(prop.onchange))
                    OnPropertyChange = () => viewModel.Controller?.NotifyChange(prop.name, prop.onchange);

                // A fixed value wins over a reference or a function. The slot type is always
                // string, because value is a string.
                if (!string.IsNullOrEmpty(prop.value))
                { viewModel.Add(prop.name, prop.value, prop.value.GetType(), OnPropertyChange); return; }

                // A reference to the property itself, such as "&city" on a property named "city",
                // is ignored, and the property falls through to the function or primitive
                // handling.
                if (!string.IsNullOrEmpty(prop.reference) && (prop.reference != "&" + prop.name))
                {
                    // Example: "&customer.address.city" loses its leading '&', is split on dots,
                    // and gives "customer", the root property that must exist first.
                    string reference = prop.reference.TrimStart('&').Split('.').First();

                    jsonModelviewProp reference_property;

                    // If A references B and B references A, A's entry is removed before B is
                    // forced. B then finds no A in the index, so the recursion stops after one
                    // level.
                    if (properties_name.ContainsKey(reference) && properties_name.TryRemove(reference, out reference_property))
                        InitProperty(viewModel, reference_property, properties_name, true);

                    // Substring(1) drops only the first character. The pointer path for the
                    // example is "customer.address.city", and the pointer's type comes from the
                    // declared primitive.
                    viewModel.AddPointerOf(prop.name, prop.reference.Substring(1), prop.primitive, OnPropertyChange, null, true);
                    return;
                }

                // A function builds a SyvatecFilter of the CLR type that matches the primitive.
                // The slot is given the nullable form of that type.
                if (prop.function != null)
                {
                    IRestSyvatecFilter filter = null;
                    Type type = null;

                    // There is no default branch. For unknown, array or other primitives, both
                    // filter and type stay null and are passed to Add that way.
                    switch (prop.primitive)
                    {
                        case jsonModelviewProp.EModelviewPropPrimitive.@bool:
                            filter = new SyvatecFilter<bool>(prop.function.ToString(), viewModel);
                            type = typeof(bool?);
                            break;
                        case jsonModelviewProp.EModelviewPropPrimitive.date:
                        case jsonModelviewProp.EModelviewPropPrimitive.time:
                        case jsonModelviewProp.EModelviewPropPrimitive.datetime:
                            filter = new SyvatecFilter<DateTime>(prop.function.ToString(), viewModel);
                            type = typeof(DateTime?);
                            break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@decimal:
                            filter = new SyvatecFilter<decimal>(prop.function.ToString(), viewModel);
                            type = typeof(decimal?);
                            break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@int:
                        case jsonModelviewProp.EModelviewPropPrimitive.smallint:
                            filter = new SyvatecFilter<int>(prop.function.ToString(), viewModel);
                            type = typeof(int?);
                            break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@object:
                            filter = new SyvatecFilter<object>(prop.function.ToString(), viewModel);
                            type = typeof(object);
                            break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@string:
                        case jsonModelviewProp.EModelviewPropPrimitive.unique:
                            filter = new SyvatecFilter<string>(prop.function.ToString(), viewModel);
                            type = typeof(string);
                            break;
                    }

                    // The Add overload used here takes the filter as the slot's initial value.
                    viewModel.Add(prop.name, filter, type, OnPropertyChange);

                    // Each name the filter depends on is registered, so the view model can link
                    // this property to those inputs. A null filter registers nothing.
                    if (filter != null && filter.Dependencies.Count > 0)
                        foreach (string dependency in filter.Dependencies)
                            viewModel.AddDependency(prop.name, dependency);
                }
                else
                    switch (prop.primitive)
                    {
                        case jsonModelviewProp.EModelviewPropPrimitive.@bool:
                            viewModel.Add(prop.name, null, typeof(bool?), OnPropertyChange);
                            break;
                        case jsonModelviewProp.EModelviewPropPrimitive.date:
                        case jsonModelviewProp.EModelviewPropPrimitive.time:
                        case jsonModelviewProp.EModelviewPropPrimitive.datetime:
                            viewModel.Add(prop.name, null, typeof(DateTime?), OnPropertyChange);
                            break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@decimal:
                            viewModel.Add(prop.name, null, typeof(decimal?), OnPropertyChange);
                            break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@int:
                        case jsonModelviewProp.EModelviewPropPrimitive.smallint:
                            viewModel.Add(prop.name, null, typeof(int?), OnPropertyChange);
                            break;
                        // Without a function, an object slot is typed as DynamicObject, while the
                        // function branch above uses plain object.
                        case jsonModelviewProp.EModelviewPropPrimitive.@object:
                            viewModel.Add(prop.name, null, typeof(DynamicObject), OnPropertyChange);
                            break;
                        case jsonModelviewProp.EModelviewPropPrimitive.@string:
                        case jsonModelviewProp.EModelviewPropPrimitive.unique:
                            viewModel.Add(prop.name, null, typeof(string), OnPropertyChange);
                            break;
                        // Covers unknown, every array kind and the remaining primitives. The slot
                        // is added with no type.
                        default:
                            viewModel.Add(prop.name, null, null, OnPropertyChange);
                            break;
                    }
            }
        }

        #region IDisposable Support
        /// <summary>
        /// The property definitions are disposed through DisposeClass only on an explicit call. The
        /// finalizer path only drops the references.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (properties != null)
                        DisposeClass.Dispose(properties);
                }

                Name = null;
                properties = null;
                oncreate = null;

                disposed = true;
            }
        }

        public new void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~jsonModelview()
        {
            Dispose(false);
        }
        #endregion
    }

    /// <summary>
    /// One property definition inside a modelview: its name, primitive, and a reference, fixed
    /// value or function that feeds it. It also holds the names to notify on change and the action
    /// to run on change.
    /// </summary>
    public class jsonModelviewProp
    {
        private bool disposed;

        public string name { get; set; }

        /// <summary>
        /// Defaults to unknown when the JSON gives no primitive. InitProperty then adds an untyped
        /// slot unless a value or reference decides otherwise.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public EModelviewPropPrimitive primitive { get; set; } = EModelviewPropPrimitive.unknown;

        public string reference { get; set; }

        public string value { get; set; }

        public SyvatecFilter function { get; set; }

        public string[] notifychange { get; set; }

        public string onchange { get; set; }

        #region IDisposable Support
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    function?.Dispose();

                    if (notifychange != null)
                        DisposeClass.Dispose(notifychange);
                }

                name = null;
                reference = null;
                value = null;
                function = null;
                notifychange = null;
                onchange = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~jsonModelviewProp()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Each array member maps to a JSON name with "[]" appended, for example "int[]", through
        /// EnumMember, which StringEnumConverter reads. The other members use their own names.
        /// </summary>
        public enum EModelviewPropPrimitive
        {
            unknown,
            @bool, [System.Runtime.Serialization.EnumMember(Value = @"bool[]")] arrayOf_bool,
            @string, [System.Runtime.Serialization.EnumMember(Value = @"string[]")] arrayOf_string,
            @decimal, [System.Runtime.Serialization.EnumMember(Value = @"decimal[]")] arrayOf_decimal,
            @int, [System.Runtime.Serialization.EnumMember(Value = @"int[]")] arrayOf_int,
            smallint, [System.Runtime.Serialization.EnumMember(Value = @"smallint[]")] arrayOf_smallint,
            date, [System.Runtime.Serialization.EnumMember(Value = @"date[]")] arrayOf_date,
            time, [System.Runtime.Serialization.EnumMember(Value = @"time[]")] arrayOf_time,
            datetime, [System.Runtime.Serialization.EnumMember(Value = @"datetime[]")] arrayOf_datetime,
            @object, [System.Runtime.Serialization.EnumMember(Value = @"object[]")] arrayOf_object,
            unique, [System.Runtime.Serialization.EnumMember(Value = @"unique[]")] arrayOf_unique,
            processview,
            sub, laststrobj, List, NumberList, TextList, url, image, counter, @byte, @long, @enum
        }
    }
}
