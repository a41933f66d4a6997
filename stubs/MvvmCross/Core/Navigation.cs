// Replacement for MvvmCross written for this project: navigation service and the presenter interface the
// platform implements.
using System;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    /// <summary>Shows and closes views; implemented by the platform and registered in IoC. Called on the main
    /// thread.</summary>
    public interface IMvxViewPresenter
    {
        /// <summary>request is an MvxViewModelInstanceRequest holding the ready view model when it comes from
        /// navigation.</summary>
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<bool> Navigate(Type viewModelType);
        Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param);
        Task<bool> Navigate(IMvxViewModel viewModel);
        Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param);
        Task<bool> Close(IMvxViewModel viewModel);
    }

    /// <summary>Builds the view model and runs its lifecycle on the calling thread (IMvxViewModelLoader), then
    /// hands an MvxViewModelInstanceRequest to the IMvxViewPresenter on the main thread and waits for it, then
    /// waits for the view model's Initialize(). Without a registered presenter nothing is shown and the result
    /// is true.</summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        readonly IMvxViewPresenter _presenter;
        readonly IMvxViewModelLoader _viewModelLoader;

        /// <param name="presenter">null: resolved from IoC at each call.</param>
        /// <param name="viewModelLoader">null: resolved from IoC at each call, else the default loader.</param>
        public MvxNavigationService(IMvxViewPresenter presenter, IMvxViewModelLoader viewModelLoader)
        {
            _presenter = presenter;
            _viewModelLoader = viewModelLoader;
        }

        protected IMvxViewPresenter Presenter
            => _presenter ?? (Mvx.IoCProvider.TryResolve(out IMvxViewPresenter p) ? p : null);

        protected IMvxViewModelLoader ViewModelLoader
            => _viewModelLoader ?? (Mvx.IoCProvider.TryResolve(out IMvxViewModelLoader l) ? l : new MvxDefaultViewModelLoader());

        protected IMvxMainThreadAsyncDispatcher Dispatcher
            => Mvx.IoCProvider.TryResolve(out IMvxMainThreadAsyncDispatcher d) ? d : new MvxInlineMainThreadDispatcher();

        public Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel => Navigate(typeof(TViewModel));

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
            => Navigate(typeof(TViewModel), param);

        public virtual Task<bool> Navigate(Type viewModelType)
            => Show(new MvxViewModelInstanceRequest(viewModelType), r => ViewModelLoader.LoadViewModel(r));

        public virtual Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param)
            => Show(new MvxViewModelInstanceRequest(viewModelType), r => ViewModelLoader.LoadViewModel(r, param));

        public virtual Task<bool> Navigate(IMvxViewModel viewModel)
            => Show(new MvxViewModelInstanceRequest(viewModel), r => ViewModelLoader.LoadViewModel(r));

        public virtual Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param)
            => Show(new MvxViewModelInstanceRequest(viewModel), r => ViewModelLoader.LoadViewModel(r, param));

        /// <summary>A failure (lifecycle or presenter) is logged and faults the returned task.</summary>
        protected virtual async Task<bool> Show(MvxViewModelInstanceRequest request, Func<MvxViewModelRequest, IMvxViewModel> load)
        {
            try
            {
                var viewModel = request.ViewModelInstance = load(request);
                var shown = true;
                var presenter = Presenter;
                if (presenter != null)
                    await Dispatcher.ExecuteOnMainThreadAsync(async () => shown = await presenter.Show(request), false).ConfigureAwait(false);
                if (viewModel.InitializeTask != null) await viewModel.InitializeTask.ConfigureAwait(false);
                return shown;
            }
            catch (Exception e)
            {
                MvxLog.Instance?.Error($"Navigation to {request.ViewModelType?.Name} failed: {e}");
                throw;
            }
        }

        public virtual async Task<bool> Close(IMvxViewModel viewModel)
        {
            try
            {
                var closed = true;
                var presenter = Presenter;
                if (presenter != null)
                    await Dispatcher.ExecuteOnMainThreadAsync(async () => closed = await presenter.Close(viewModel), false).ConfigureAwait(false);
                return closed;
            }
            catch (Exception e)
            {
                MvxLog.Instance?.Error($"Closing {viewModel?.GetType().Name} failed: {e}");
                throw;
            }
        }
    }
}
