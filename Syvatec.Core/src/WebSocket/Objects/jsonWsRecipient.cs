namespace Syvatec.Core.WebSocket.Objects
{
    /// <summary>
    /// A participant of a board.
    /// </summary>
    public class jsonWsRecipient
    {
        /// <summary>
        /// The user code.
        /// </summary>
        public string name { get; set; }
        public string description { get; set; }
        public string avatar { get; set; }
        public string vbid { get; set; }
    }
}
