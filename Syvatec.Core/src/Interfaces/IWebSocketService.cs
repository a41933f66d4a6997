/*
 * Declares a web socket link opened with user and system info, which returns a bool, can be
 * closed, and reports its state through the ConnectionState enum nested in WebSocketService.
 */
using System.Threading.Tasks;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.WebSocket.Services;


namespace Syvatec.Core.Interfaces
{
    public interface IWebSocketService
    {
        Task<bool> Connect(jsonUserinfo userInfo, jsonSysteminfo systemInfo);
        Task Close();
        WebSocketService.ConnectionState State { get; }

    }
}
