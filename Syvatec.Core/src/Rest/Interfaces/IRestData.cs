/*
 * Declares REST data that can be read as a single value or as an array of a chosen type.
 */
namespace Syvatec.Core.Rest.Interfaces
{
    public interface IRestData : IRestInterface
    {
        T ToValue<T>();
        T[] ToArray<T>();
    }
}
