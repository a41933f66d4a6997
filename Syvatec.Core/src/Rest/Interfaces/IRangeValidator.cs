/*
 * Declares a flag for checking a range, with comparable minimum and maximum bounds.
 */
using System;


namespace Syvatec.Core.Rest.Interfaces
{
    public interface IRangeValidator
    {
        bool CheckRange { get; }
        IComparable MinValue { get; }
        IComparable MaxValue { get; }
    }
}
