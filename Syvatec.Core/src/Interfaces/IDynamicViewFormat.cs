/*
 * Declares layout creation for an element under a parent in an ELayoutStyle, with height
 * defaulting to 0.
 */
using Syvatec.Core.Rest.Objects;


namespace Syvatec.Core.Interfaces
{
    public interface IDynamicViewFormat
    {
        object CreateFormattedLayout(ELayoutStyle parameter_style, object parent, jsonElement element, int height = 0);
    }
}
