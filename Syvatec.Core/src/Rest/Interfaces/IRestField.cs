/*
 * Declares a REST field that initialises a view model and renders itself through an IDynamicView
 * with a parent and a format.
 */
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;


namespace Syvatec.Core.Rest.Interfaces
{
    public interface IRestField : IRestInterface
    {
        void InitViewModel(DynamicObject viewModel);
        void View(IDynamicView view, object parent, object format);
    }
}
