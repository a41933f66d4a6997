using System.Net.WebSockets;

namespace Syvatec.Core.WebSocket
{
    /// <summary>
    /// One complete message read from the socket: Data is a string for Text, a byte[] for Binary
    /// and null for Close.
    /// </summary>
    internal class WebSocketMessage
    {
        public WebSocketMessage(object data, WebSocketMessageType messageType)
        {
            Data = data;
            MessageType = messageType;
        }

        public object Data { get; private set; }

        public WebSocketMessageType MessageType { get; private set; }
    }
}
