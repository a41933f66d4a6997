/*
 * Declares a filter that is set up either from a string or from a view model dictionary, and
 * exposes its value and the names it depends on.
 */
using System.Collections.Generic;


namespace Syvatec.Core.Rest.Interfaces
{
    public interface IRestSyvatecFilter : IRestInterface
    {
        void Init(string value_string);
        void Init(IDictionary<string, object> viewModel);
        object Value { get; }
        List<string> Dependencies { get; }
    }
}
