/*
 * Holds a websocket attachment for Json.NET; JsonObject gives its contract the id "attachment".
 */
using Newtonsoft.Json;

namespace Syvatec.Core.WebSocket.Objects
{
    [JsonObject("attachment")]
    public class jsonWsAttachment
    {
        public string id { get; set; }

        public string Document { get; set; }

        public string vbparentid { get; set; }
    }
}
