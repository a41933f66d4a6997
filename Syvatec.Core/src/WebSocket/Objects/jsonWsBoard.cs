using System;
using System.ComponentModel;
using System.Linq;
using Syvatec.Core.Services;

namespace Syvatec.Core.WebSocket.Objects
{
    /// <summary>
    /// A message board attached to a business object (element).
    /// </summary>
    public class jsonWsBoard : INotifyPropertyChanged
    {
        private string _recipients;
        private bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public jsonWsBoard() { }

        /// <summary>
        /// The board created for an allowed board type.
        /// </summary>
        public jsonWsBoard(jsonWsNewBoardType board)
        {
            id = board.id;
            description = board.description;
            element = board.element;
        }

        public string id { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Id of the record the board belongs to.
        /// </summary>
        public string element { get; set; }

        /// <summary>
        /// The other participants, comma separated; filled after GetBoardRecipients.
        /// </summary>
        public string Recipients
        {
            get => _recipients;
            set { _recipients = value; OnPropertyChanged(nameof(Recipients)); }
        }

        public bool Selected
        {
            get => _selected;
            set { _selected = value; OnPropertyChanged(nameof(Selected)); }
        }

        /// <summary>
        /// Set when the board list is opened for one record only.
        /// </summary>
        public bool FilterAll { get; set; }

        /// <summary>
        /// The newest message of the board, or null.
        /// </summary>
        public jsonWsMessage Message
        {
            get
            {
                var messages = SyvatecService.Service?.Messages;
                if (id == null || messages == null || !messages.TryGetValue(id, out var list))
                    return null;
                return list.ToList().OrderBy(i => i.CreatedDate).LastOrDefault();
            }
        }

        /// <summary>
        /// Recency group of the newest message: "Today", "Yesterday", "This week", "Older", or
        /// "No messages".
        /// </summary>
        public virtual string Recent
        {
            get
            {
                var message = Message;
                if (message == null)
                    return "No messages";
                return Utils.Recent(message.CreatedDate);
            }
        }

        /// <summary>
        /// Tells bound views that the board's messages changed.
        /// </summary>
        public void NotifyMessageChange()
        {
            OnPropertyChanged(nameof(Message));
            OnPropertyChanged(nameof(Recent));
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
