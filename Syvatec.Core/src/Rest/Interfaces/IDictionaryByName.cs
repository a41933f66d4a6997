/*
 * Declares a REST interface that carries a settable Name string.
 */
namespace Syvatec.Core.Rest.Interfaces
{
    public interface IDictionaryByName : IRestInterface
    {
        string Name { get; set; }
    }
}
