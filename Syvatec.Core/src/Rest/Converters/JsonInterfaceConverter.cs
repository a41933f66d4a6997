/*
 * Deserializes JSON into implementations of the interface T, picking each concrete class from the
 * App.JsonClasses registry by a lowercase key. ReadJson dispatches on the current token: filter
 * types are initialized from raw text, and scalars and arrays are wrapped in jsonObject. Objects
 * are unwrapped from a single wrapper property, created through Create, then filled either by the
 * serializer or by copying properties into an IPropertyToDictionary target. Create tries several
 * keys in turn and falls back to objectType itself. Any exception while reading is shown as an
 * alert and turns into a null result.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MvvmCross;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;
using System.Threading.Tasks;

namespace Syvatec.Core.Rest.Converters
{

    public class JsonInterfaceConverter<T> : JsonConverter
    {
        /// <summary>
        /// Registry key derived from the constructor argument; Create uses it for the processview
        /// check and the class-name lookup.
        /// </summary>
        String _className;

        public JsonInterfaceConverter(String className)
        {
            // Turns the name into a registry key: trailing brackets are trimmed, a leading
            // lowercase "json" is dropped, and the rest is lowercased, so "jsonOrder[]" becomes
            // "order"; the prefix test is case-sensitive, so "JsonOrder" becomes "jsonorder".
            if (!className.StartsWith("json"))
            {
                _className = className.TrimEnd('[', ']').ToLower();
            }
            else
            {
                _className = (className.TrimEnd('[', ']').Substring(4)).ToLower();
            }
        }

        /// <summary>
        /// Resolution order matters. For IRestData, an object with no values maps to "empty", a
        /// processview object lacking a "records" property maps to "dynamicobject", and then the
        /// constructor's name is tried. Next comes the last segment of the JSON path, then the
        /// interface name without "IRest", and finally objectType itself is instantiated. Every
        /// chosen type needs a public parameterless constructor for Activator.
        /// </summary>
        protected T Create(Type objectType, JObject jsonObject)
        {
            if (objectType == typeof(IRestData))
            {
                if (!jsonObject.HasValues)
                {
                    return (T)Activator.CreateInstance(App.JsonClasses["empty"]);
                }
                if (_className == "processview" && jsonObject.Properties().Where(p => p.Name == "records").Count() == 0)
                {
                    return (T)Activator.CreateInstance(App.JsonClasses["dynamicobject"]);
                }

                if (App.JsonClasses.ContainsKey(_className))
                {
                    return (T)Activator.CreateInstance(App.JsonClasses[_className]);
                }

            }

            if (jsonObject != null)
            {
                // The path reflects where the object sat in its parent, so an array element
                // unwrapped from {"order":{...}} has the path "[0].order" and looks up "order".
                var name = jsonObject.Path.Split('.').LastOrDefault().ToLower();
                if (App.JsonClasses.ContainsKey(name))
                {
                    return (T)Activator.CreateInstance(App.JsonClasses[name]);
                }
            }

            if (objectType.Name.StartsWith("IRest"))
            {
                // For example, IRestCustomer gives "customer".
                var name = objectType.Name.Substring(5).ToLower().ToLower();

                if (App.JsonClasses.ContainsKey(name))
                {
                    return (T)Activator.CreateInstance(App.JsonClasses[name]);
                }
            }

            return (T)Activator.CreateInstance(objectType);
        }

        public override bool CanConvert(Type objectType)
        {
            // True only when objectType implements T.
            return objectType.GetInterfaces().Contains(typeof(T));
        }

        /// <summary>
        /// Copies every property of the JSON object into target in parallel, so target.Add is
        /// called from several threads at once. Arrays whose first element is a scalar become
        /// object[] of raw values, and other arrays, including empty ones, become DynamicObject[].
        /// Nested objects become a recursively filled DynamicObject, and scalars are added as their
        /// raw value.
        /// </summary>
        private void PropertyToDictionary(IPropertyToDictionary target, JObject jsonObject)
        {
            Parallel.ForEach(jsonObject.Children(), i =>
            {
                if ((i as JProperty) != null)
                {
                    if ((i as JProperty).Value is JArray)
                    {
                        var test = ((i as JProperty).Value as JArray).Children().FirstOrDefault();
                        if (test != null && test is JValue)
                        {
                            target.Add((i as JProperty).Name, PropertyToArray((i as JProperty).Value as JArray));
                        }
                        else
                        {
                            target.Add((i as JProperty).Name, PropertyToDictionary((i as JProperty).Value as JArray));
                        }
                    }
                    else
                        if ((i as JProperty).Value is JObject)
                    {
                        var dynamicobject = new DynamicObject();
                        PropertyToDictionary(dynamicobject, (i as JProperty).Value as JObject);
                        target.Add((i as JProperty).Name, dynamicobject);
                    }
                    else
                    {
                        target.Add((i as JProperty).Name, ((i as JProperty).Value as JValue).Value);
                    }
                }
            });
        }

        private object[] PropertyToArray(JArray jsonObject)
        {
            // Takes each element's raw value, so [1,"a"] gives {1L, "a"}.
            return jsonObject.Children().Select(i =>
                {
                    return ((i as JValue).Value);
                }).ToArray();
        }

        /// <summary>
        /// Each element becomes a DynamicObject; non-object elements become empty ones.
        /// </summary>
        private DynamicObject[] PropertyToDictionary(JArray jsonObject)
        {
            return jsonObject.Children().Select(i =>
                {
                    var dyn = new DynamicObject();
                    if (i is JObject)
                        PropertyToDictionary(dyn, i as JObject);
                    return dyn;
                }).ToArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                // Filter types bypass token dispatch: a scalar token initializes the filter from
                // its text, and anything else is loaded as an object whose JSON text is passed to
                // Init.
                if (objectType.GetInterfaces().Contains(typeof(IRestSyvatecFilter)))
                {
                    var filter = Create(objectType, null);
                    if (reader.Value != null)
                    {
                        (filter as IRestSyvatecFilter).Init(reader.Value.ToString());
                    }
                    else
                    {
                        var jobject = JObject.Load(reader);
                        (filter as IRestSyvatecFilter).Init(jobject.ToString());
                    }

                    return filter;
                }

                JObject jsonObject = null;
                T target = default(T);
                // Scalar tokens are wrapped in jsonObject; tokens not listed, such as Null, fall
                // through to return null.
                switch (reader.TokenType)
                {
                    case JsonToken.String:
                    case JsonToken.Date:
                    case JsonToken.Bytes:
                        {
                            return new jsonObject(reader.Value);
                        }
                    case JsonToken.StartArray:
                        JArray jarray = JArray.Load(reader);
                        var isObject = true;
                        // When the target type is an array, its element type is used and the raw
                        // array is returned; otherwise the elements are wrapped in a jsonObject.
                        if (objectType.IsArray)
                        {
                            isObject = false;
                            objectType = objectType.GetElementType();
                        }
                        // The array is sized to all children, but count only advances for objects
                        // and scalars, so a nested array such as the second item of [{},[1]]
                        // leaves a null slot.
                        var array = Array.CreateInstance(objectType, jarray.Children().Count());

                        var count = 0;
                        foreach (var item in jarray.Children())
                        {
                            if (item is JObject)
                            {
                                jsonObject = (JObject)item;
                                // A single wrapper property holding an object is unwrapped, e.g.
                                // {"order":{...}} is read as the inner object.
                                if (jsonObject.Count == 1 && (jsonObject.First.Value<JProperty>()).Value is JObject)
                                {
                                    jsonObject = (JObject)(jsonObject.First.Value<JProperty>()).Value;
                                }

                                target = Create(objectType, jsonObject);
                                serializer.Populate(jsonObject.CreateReader(), target);
                                array.SetValue(target, count++);
                            }
                            else if (item is JValue)
                            {
                                array.SetValue(new jsonObject(((JValue)item).Value), count++);
                            }
                        }
                        if (isObject)
                        {
                            return new jsonObject(array);
                        }
                        return array;

                    case JsonToken.StartObject:
                        jsonObject = JObject.Load(reader);
                        // IRestData and DynamicObject keep their outer object intact, so Create
                        // can still inspect top-level properties such as "records".
                        if (objectType != typeof(IRestData) && objectType != typeof(DynamicObject))
                        {
                            // Only a single wrapper property holding an object is unwrapped.
                            if (jsonObject.Count == 1 && (jsonObject.First.Value<JProperty>()).Value is JObject)
                            {
                                jsonObject = (JObject)(jsonObject.First.Value<JProperty>()).Value;
                            }
                        }

                        target = Create(objectType, jsonObject);
                        // IRestAction is checked first, so a type that is both IRestAction and
                        // IPropertyToDictionary is filled by the serializer.
                        if (target is IRestAction)
                        {
                            serializer.Populate(jsonObject.CreateReader(), target);
                        }
                        else if (target is IPropertyToDictionary)
                        {
                            PropertyToDictionary(target as IPropertyToDictionary, jsonObject);
                        }
                        else
                        {
                            serializer.Populate(jsonObject.CreateReader(), target);
                        }

                        return target;

                    case JsonToken.Integer:
                    case JsonToken.Float:
                    case JsonToken.Boolean:
                        return new jsonObject(reader.Value);
                }

                return null;
            }
            catch (Exception e)
            {
                // Errors are reported through the dialog service resolved from Mvx and then
                // swallowed, so callers receive null instead of an exception.
                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", e.Message, "OK");
                return null;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
