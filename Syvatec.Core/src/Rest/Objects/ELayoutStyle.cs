/*
 * Lists the layout styles a formatted layout can take: vertical, horizontal or cell.
 */
namespace Syvatec.Core.Rest.Objects
{
    public enum ELayoutStyle
    {
        vertical,
        horizontal,
        cell
    }
}
