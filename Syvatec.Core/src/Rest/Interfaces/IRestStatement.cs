/*
 * Declares an executable REST statement. Its asynchronous Engage call gets the concrete
 * SyvatecService, the view model and an optional function that defaults to null.
 */
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Services;


namespace Syvatec.Core.Rest.Interfaces
{
    public interface IRestStatement : IRestInterface
    {
        Task Engage(SyvatecService syvatecService, DynamicObject viewModel, jsonFunction function = null);
    }
}
