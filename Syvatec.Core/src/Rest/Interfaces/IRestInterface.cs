using System;

namespace Syvatec.Core.Rest.Interfaces
{
    /// <summary>
    /// Common base of every object the server sends through JsonInterfaceConverter; such objects
    /// own what they hold and are disposed by whoever keeps them.
    /// </summary>
    public interface IRestInterface : IDisposable
    {
    }
}
