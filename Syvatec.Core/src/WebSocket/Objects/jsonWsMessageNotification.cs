using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Syvatec.Core.WebSocket.Objects
{
    /// <summary>
    /// A text frame pushed by the server over the WebSocket.
    /// </summary>
    public class jsonWsMessageNotification
    {
        public enum EMessageType
        {
            unknown,
            notification
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public EMessageType type { get; set; }
        public jsonWsMessage message { get; set; }
    }
}
