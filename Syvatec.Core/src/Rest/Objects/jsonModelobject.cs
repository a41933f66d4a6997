/*
 * Pairs a serialized name with a DynamicObject value. Dispose releases the value if there is one,
 * then clears both fields.
 */
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("modelobject")]
    public class jsonModelobject : IDictionaryByName
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        public DynamicObject value { get; set; }
        public void Dispose()
        {
            value?.Dispose();
            value = null;
            Name = null;
        }
    }
}
