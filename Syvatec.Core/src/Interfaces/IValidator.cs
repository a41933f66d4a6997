/*
 * Declares a named validator that checks a DynamicObject, gives a message through the out error,
 * and carries context strings and an integer priority.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;


namespace Syvatec.Core.Interfaces
{
    public interface IValidator
    {
        string Name { get; }
        bool Validate(DynamicObject values, out string error);
        List<string> Context { get; }
        int Priority { get; }
    }
}
