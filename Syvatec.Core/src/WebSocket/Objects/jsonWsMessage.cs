using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Syvatec.Core.Services;

namespace Syvatec.Core.WebSocket.Objects
{
    /// <summary>
    /// One message of a message board, as listed by the server or pushed over the WebSocket.
    /// </summary>
    public class jsonWsMessage : INotifyPropertyChanged
    {
        public enum EWSMessageType
        {
            unknown,
            newboardmessage,
            boardmessageread,
            updateboardmessage,
            deleteboardmessage
        }

        private static readonly string[] _pictures = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
        private string _text;
        private string _reader;
        private bool _isFirst;

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonConverter(typeof(StringEnumConverter))]
        public EWSMessageType type { get; set; }
        public string vbid { get; set; }
        public string board_vbid { get; set; }
        /// <summary>
        /// For a boardmessageread notification, the id of the message that was read.
        /// </summary>
        public string boardmessage { get; set; }
        public string creator { get; set; }
        public string text { get => _text; set => Set(ref _text, value); }
        /// <summary>
        /// URL of the attached file, as returned by uploadfile.
        /// </summary>
        public string attachments { get; set; }
        public jsonWsAttachment[] detailconcatattachments { get; set; }
        /// <summary>
        /// Who read the message; null while it is unread.
        /// </summary>
        public string Reader { get => _reader; set => Set(ref _reader, value); }
        public DateTime CreatedDate { get; set; }
        public DateTime LastModifiedDate { get; set; }

        /// <summary>
        /// First of a run of messages by one author on one day; set by the client.
        /// </summary>
        [JsonIgnore]
        public bool IsFirst { get => _isFirst; set => Set(ref _isFirst, value); }

        [JsonIgnore]
        public bool IsMine => creator != null && creator == SyvatecService.Service?.UserInfo?.usercode;

        [JsonIgnore]
        public bool IsHtml => string.IsNullOrEmpty(attachments) && (text?.TrimStart().StartsWith("<") ?? false);

        [JsonIgnore]
        public bool IsPicture => !string.IsNullOrEmpty(attachments) && _pictures.Contains(Path.GetExtension(attachments.Split('?')[0]).ToLowerInvariant());

        [JsonIgnore]
        public bool IsDocument => !string.IsNullOrEmpty(attachments) && !IsPicture;

        /// <summary>
        /// Full address of the attachment: a path on the server gets the connection's scheme, host
        /// and token like the user avatar, an absolute URL is kept.
        /// </summary>
        [JsonIgnore]
        public string AttachmentURL
        {
            get
            {
                if (string.IsNullOrEmpty(attachments) || attachments.Contains("://"))
                    return attachments;
                var connection = SyvatecService.Service?.Connection;
                if (connection == null)
                    return attachments;
                return $"{(connection.IsSecure ? "https" : "http")}://{connection.SyvatecHost}{attachments}?Authorization={connection.AuthToken}";
            }
        }

        /// <summary>
        /// Day group of the chat: "Today", "Yesterday" or the short date.
        /// </summary>
        [JsonIgnore]
        public string Recent
        {
            get
            {
                if (CreatedDate.Date == DateTime.Today)
                    return "Today";
                if (CreatedDate.Date == DateTime.Today.AddDays(-1))
                    return "Yesterday";
                return CreatedDate.ToString("d");
            }
        }

        /// <summary>
        /// The fields the server stores, as the JSON text that goes inside parameters("…") of the
        /// insert and update commands; its quotes are escaped with a backslash.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(new { vbid, board_vbid, text, attachments, detailconcatattachments },
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }).Replace("\"", "\\\"");
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
