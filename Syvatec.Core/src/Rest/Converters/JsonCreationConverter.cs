/*
 * Base converter whose ReadJson loads the current token as a JObject and hands it to Create, so a
 * subclass decides which instance to return; writing is not supported.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Syvatec.Core.Rest.Converters
{
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        /// <summary>
        /// Create an instance of objectType, based properties in the JSON object
        /// </summary>
        protected abstract T Create(Type objectType, JObject jsonObject);


        public override bool CanConvert(Type objectType)
        {
            // Matches on the simple type name only, so same-named types in different namespaces
            // are also accepted.
            return typeof(T).Name == objectType.Name;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return Create(objectType, JObject.Load(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
