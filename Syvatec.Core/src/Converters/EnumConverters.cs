using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Syvatec.Core.Rest.Objects;

namespace Syvatec.Core.Converters
{
    /// <summary>
    /// Reads a server string into TEnum: a member's EnumMember value or its name, ignoring case.
    /// An empty or null string gives the member marked with EnumMember(""), and a string the client
    /// does not know gives "unknown" instead of failing the whole reply.
    /// </summary>
    public abstract class LenientEnumConverter<TEnum> : JsonConverter where TEnum : struct
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(TEnum);

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = reader.Value?.ToString() ?? string.Empty;
            foreach (var field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var member = field.GetCustomAttributes(typeof(EnumMemberAttribute), false).OfType<EnumMemberAttribute>().FirstOrDefault();
                if ((member != null && string.Equals(member.Value, text, StringComparison.OrdinalIgnoreCase))
                    || (text.Length > 0 && string.Equals(field.Name, text, StringComparison.OrdinalIgnoreCase)))
                    return field.GetValue(null);
            }
            return Enum.Parse(typeof(TEnum), "unknown");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    public class SourceConverter : LenientEnumConverter<jsonComponent_Command.EActionLinkSource> { }

    public class IconTypeConverter : LenientEnumConverter<jsonComponent_Command.EActionLinkIconType> { }

    public class TypeConverter : LenientEnumConverter<jsonComponent_Command.EActionLinkType> { }
}
