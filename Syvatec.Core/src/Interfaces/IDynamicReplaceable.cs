/*
 * Declares one parameterless ReplaceRef operation that implementers carry out when called.
 */
namespace Syvatec.Core.Interfaces
{
    public interface IDynamicReplaceable
    {
        void ReplaceRef();
    }
}
