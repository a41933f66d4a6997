using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Syvatec.Core.Services.DataStore
{
    /// <summary>
    /// A time of day. The server sends times as date-times on ZeroDate (or as "HH:mm:ss" text).
    /// </summary>
    [JsonConverter(typeof(Time.Converter))]
    public class Time : IComparable
    {
        /// <summary>
        /// The date a server date-time carries when it stands for a time only (the OLE date zero).
        /// </summary>
        public static DateTime ZeroDate { get; } = new DateTime(1899, 12, 30);
        /// <summary>
        /// Sentinels for an unset lower and upper bound.
        /// </summary>
        public static Time MinValue { get; } = new Time(TimeSpan.Zero);
        public static Time MaxValue { get; } = new Time(new TimeSpan(0, 23, 59, 59, 999));

        private readonly TimeSpan _value;

        public Time(int hour, int minute, int second, int millisecond)
            : this(new TimeSpan(0, hour, minute, second, millisecond))
        {
        }

        private Time(TimeSpan value)
        {
            _value = value;
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            return _value.CompareTo(((Time)obj)._value);
        }

        public override bool Equals(object obj) => obj is Time other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();

        public static bool operator ==(Time left, Time right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Time left, Time right) => !(left == right);

        /// <summary>
        /// Formats with a date-time format string, e.g. "HH:mm".
        /// </summary>
        public string ToString(string format) => ZeroDate.Add(_value).ToString(format, CultureInfo.CurrentCulture);

        public override string ToString() => ToString("T");

        /// <summary>
        /// Reads a date-time (only its time of day counts) or a "HH:mm[:ss[.fff]]" text; writes
        /// "HH:mm:ss.fff".
        /// </summary>
        public class Converter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(Time);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                switch (reader.Value)
                {
                    case DateTime date:
                        return new Time(date.TimeOfDay);
                    case string text when TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var time):
                        return new Time(time);
                    case string text when DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date):
                        return new Time(date.TimeOfDay);
                    default:
                        // null keeps the bound the object already has.
                        return existingValue;
                }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(ZeroDate.Add(((Time)value)._value).ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture));
            }
        }
    }
}
