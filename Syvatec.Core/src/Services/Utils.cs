using System;
using System.IO;
using System.Text;

namespace Syvatec.Core.Services
{
    public static class Utils
    {
        /// <summary>
        /// The text as UTF-8 bytes in a stream positioned at its start.
        /// </summary>
        public static Stream ToStream(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        /// <summary>
        /// Recency group of a date, a key for the text source: "Today", "Yesterday", "This week"
        /// (the last seven days), "Older", or "Never" for DateTime.MinValue.
        /// </summary>
        public static string Recent(DateTime date)
        {
            if (date == DateTime.MinValue)
                return "Never";
            if (date.Date >= DateTime.Today)
                return "Today";
            if (date.Date == DateTime.Today.AddDays(-1))
                return "Yesterday";
            if (date.Date > DateTime.Today.AddDays(-7))
                return "This week";
            return "Older";
        }
    }
}
