/*
 * Base for searchable components, adding search mode and ask-twice settings to jsonComponent.
 * Clone merges jsonComponent values first, then takes the template's search mode only while the
 * local one is single, always takes its asktwice flag, and fills empty labels.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Syvatec.Core.Rest.Objects
{
    public class jsonSearchable : jsonComponent
    {
        public enum EFieldSearchOptions
        {
            /// <summary>
            /// With StringEnumConverter, single is written as an empty string and read back from
            /// one.
            /// </summary>
            [EnumMember(Value = "")] single,
            range,
            list,
            choice
        }
        [JsonConverter(typeof(StringEnumConverter))]
        public EFieldSearchOptions searchoptions { get; set; }
        public bool asktwice { get; set; }
        public string asktwicefirstlabel { get; set; }
        public string asktwicesecondlabel { get; set; }
        public string asktwiceerrorlabel { get; set; }

        public void Clone(jsonSearchable other)
        {
            base.Clone(other);

            if (searchoptions==0)
                searchoptions = other.searchoptions;
            // Copied unconditionally, so a local true becomes false when the template's is false.
            asktwice = other.asktwice;
            if (string.IsNullOrEmpty(asktwicefirstlabel))
                asktwicefirstlabel = other.asktwicefirstlabel;
            if (string.IsNullOrEmpty(asktwicesecondlabel))
                asktwicesecondlabel = other.asktwicesecondlabel;
            if (string.IsNullOrEmpty(asktwiceerrorlabel))
                asktwiceerrorlabel = other.asktwiceerrorlabel;
        }
    }
}
