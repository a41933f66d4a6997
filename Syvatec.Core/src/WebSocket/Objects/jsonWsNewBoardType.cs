namespace Syvatec.Core.WebSocket.Objects
{
    /// <summary>
    /// A board type that may still be created for a record; the client fills ClassName and
    /// element, and id once the board exists.
    /// </summary>
    public class jsonWsNewBoardType : jsonWsBoard
    {
        public string boardtypeid { get; set; }
        public string ClassName { get; set; }

        public override string Recent => "Available";
    }
}
