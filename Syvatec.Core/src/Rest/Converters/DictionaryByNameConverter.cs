/*
 * Reads a JSON array into a case-insensitive dictionary keyed by each item's name. The items are
 * first deserialized as a list and then indexed in parallel. DynamicObject items take their key
 * from the "name" entry; any other item takes it from IDictionaryByName.Name. Any token other than
 * an array start yields null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Converters
{
    class DictionaryByNameConverter<T> : JsonCreationConverter<Dictionary<string, T>>
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartArray)
            {
                var jarray = JArray.Load(reader);

                var list = new List<T>();
                serializer.Populate(jarray.CreateReader(), list);

                // Keys compare with OrdinalIgnoreCase, so "Order" and "ORDER" collide; on a
                // duplicate name TryAdd keeps only the first item added, and which one that is
                // depends on thread scheduling.
                var dict = new ConcurrentDictionary<string, T>(StringComparer.OrdinalIgnoreCase);

                if (typeof(T) == typeof(DynamicObject))
                {
                    Parallel.ForEach(list, (item) => {
                        var ditem = (DynamicObject)Convert.ChangeType(item, typeof(DynamicObject));
                        dict.TryAdd(ditem["name"] as string, item);
                    });
                }
                else
                {
                    Parallel.ForEach(list, (item) => {
                        dict.TryAdd((item as IDictionaryByName).Name, item);
                    });
                }

                return dict;
            }
            return null;
        }

        protected override Dictionary<string, T> Create(Type objectType, JObject jsonObject)
        {
            return null;
        }
    }
}
