/*
 * Declares a REST interface that takes key and object value pairs through Add.
 */
namespace Syvatec.Core.Rest.Interfaces
{
    public interface IPropertyToDictionary : IRestInterface
    {
        void Add(string key, object value);
    }
}
