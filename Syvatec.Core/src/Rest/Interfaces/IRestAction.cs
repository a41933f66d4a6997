/*
 * Declares a REST action that holds an array of statements alongside a DynamicObject view model.
 */
using MvvmCross.ViewModels;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;


namespace Syvatec.Core.Rest.Interfaces
{
    public interface IRestAction : IRestInterface
    {
        IRestStatement[] statements { get; set; }
        DynamicObject ViewModel { get; set; }
    }
}
