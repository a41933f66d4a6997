/*
 * Combines filter validation, plain validation and disposal, and exposes a typed SyvatecFilter.
 */
using System;
using Syvatec.Core.Filters;


namespace Syvatec.Core.Interfaces
{
    public interface IValidator<T> : IFilterValidator, IValidator, IDisposable
    {
        SyvatecFilter<T> Filter { get; }
    }
}
