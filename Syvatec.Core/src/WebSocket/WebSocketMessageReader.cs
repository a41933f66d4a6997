/*
 * Reads one whole WebSocket message by receiving into one reused buffer and appending each frame's
 * bytes to a memory stream until the end-of-message flag is set. The type of the last frame
 * decides whether the joined bytes are decoded as UTF-8 text or returned as binary.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Syvatec.Core.WebSocket
{
    internal static class WebSocketMessageReader
    {
        /// <summary>
        /// Reads frames of bufferSize bytes until the end of one message and joins them; text is
        /// decoded as UTF-8. A message longer than maxMessageSize closes the socket and throws.
        /// </summary>
        public static async Task<WebSocketMessage> ReadMessageAsync(System.Net.WebSockets.WebSocket webSocket, int bufferSize, int? maxMessageSize, CancellationToken cancellationToken)
        {
            // The same buffer is refilled by every receive, so only the first received.Count bytes
            // of it are new on each pass.
            var buffer = new ArraySegment<byte>(new byte[bufferSize]);
            using (var content = new MemoryStream())
            {
                WebSocketReceiveResult received;
                do
                {
                    received = await webSocket.ReceiveAsync(buffer, cancellationToken);
                    // A Close frame returns at once and drops any frames already joined.
                    if (received.MessageType == WebSocketMessageType.Close)
                        return new WebSocketMessage(null, WebSocketMessageType.Close);

                    content.Write(buffer.Array, buffer.Offset, received.Count);
                    // Null means no limit. The size is checked after each frame: with bufferSize
                    // 4096 and a limit of 10000, three full frames make 12288 bytes and close the
                    // socket.
                    if (maxMessageSize != null && content.Length > maxMessageSize.Value)
                    {
                        await webSocket.CloseAsync(WebSocketCloseStatus.MessageTooBig, "Message too big", cancellationToken);
                        throw new InvalidOperationException("WebSocket message too big.");
                    }
                } while (!received.EndOfMessage);

                if (received.MessageType == WebSocketMessageType.Text)
                    return new WebSocketMessage(Encoding.UTF8.GetString(content.ToArray()), WebSocketMessageType.Text);
                return new WebSocketMessage(content.ToArray(), WebSocketMessageType.Binary);
            }
        }
    }
}
