/*
 * Manages a stack of dynamic form views for one function, along with its breadcrumb trail, busy
 * state and command handling. PushViewModel and PopViewModel keep the view stack and the active
 * function's BreadCrumbStack in step. Both block on WaitSaveState while the outgoing view saves
 * its state. ActionCommand debounces taps, checks the current form, runs the requested action in
 * the background and publishes busy messages around it. A messenger UnsubscribeMessage detaches
 * both subscriptions and disposes every stacked view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Services;
using MvvmCross.Commands;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.Services.Messages;
using MvvmCross.Navigation;
using MvvmCross;
using MvvmCross.Base;
using Syvatec.Core.Rest.Objects;
using MvvmCross.Plugin.Messenger;

namespace Syvatec.Core.ViewModels
{
    public class DynamicViewModel : BaseViewModel
    {       
        private readonly ISyvatecService _syvatecService;
        private readonly IMvxMessenger _messanger;
        private readonly FunctionAction _action;

        /// <summary>
        /// Kept in fields because MvvmCross messenger subscriptions stay alive only while their
        /// token is referenced; UnsubscribeAll passes them back to the messenger.
        /// </summary>
        private readonly MvxSubscriptionToken _tokenUnsubscribe;
        private readonly MvxSubscriptionToken _tokenWebSocketNotify;

        /// <summary>
        /// The top of the stack is the visible form. When the last entry is popped, the owner of
        /// its value is disposed as well.
        /// </summary>
        private Stack<ModelView> _dynamicStack;

        private MvxCommand _removeCommand;
        private MvxCommand<jsonComponent_Command> _actionCommand;
        /// <summary>
        /// Debounce flag shared by DoRemove and DoAction. A tap arriving within about 200 ms of the
        /// previous accepted one is ignored.
        /// </summary>
        private bool click_action;
        private MvxCommand<string> _alertCommand;
        private bool _isValid;
        /// <summary>
        /// View names that PopViewModel was asked to close while another view was on top. They are
        /// popped later, as the stack unwinds to them.
        /// </summary>
        private Stack<string> viewsToPop = new Stack<string>();

        /// <summary>
        /// Starts unset. Push and Pop reset it and then block until another party calls Set on it,
        /// so a view that never signals would stall those calls.
        /// </summary>
        public ManualResetEvent WaitSaveState { get; } = new ManualResetEvent(false);
        

        public DynamicViewModel(ISyvatecService syvatecService, IMvxMessenger messanger, IMvxNavigationService navigationService) : base(navigationService)
        {
            _syvatecService = syvatecService;
            _messanger = messanger;
            // A websocket notification only refreshes Badge.
            _tokenWebSocketNotify = _messanger.Subscribe<WebSocketNotifyMessage>(OnWebSocketNotify);
            _tokenUnsubscribe = _messanger.Subscribe<UnsubscribeMessage>((a) => UnsubscribeAll());
            // Identifies this view model as a function action. DoRemove compares it with the
            // service's active function.
            _action = new FunctionAction() { Id = Guid.NewGuid(), ViewModel = this };
            _dynamicStack = new Stack<ModelView>();
        }

        private void UnsubscribeAll()
        {
            _messanger.Unsubscribe<WebSocketNotifyMessage>(_tokenWebSocketNotify);
            _messanger.Unsubscribe<UnsubscribeMessage>(_tokenUnsubscribe);

            Clear();
        }

        private void OnWebSocketNotify(MvxMessage obj)
        {            
            RaisePropertyChanged(() => Badge);
        }

        /// <summary>
        /// Counts the service's notification messages on every read. OnWebSocketNotify tells
        /// bindings to read it again.
        /// </summary>
        public int Badge { get { return _syvatecService.NotifyMessages.Count(); } }

        /// <summary>
        /// Pops every entry without saving view state. Only the final (bottom) pop disposes the
        /// value's owner, so the owner is disposed once.
        /// </summary>
        public void Clear()
        {
            while (_dynamicStack.Count > 0)
            {
                var modelView = _dynamicStack.Pop();
                if (_dynamicStack.Count == 0)
                {
                    modelView.Value?.Owner?.Dispose();
                }
                modelView.View.Closing = true;
                modelView.Dispose();
                modelView = null;
            }

            _dynamicStack.Clear();
        }

        /// <summary>
        /// Adds a placeholder breadcrumb for the new view. If a form is already shown, it freezes
        /// that form before pushing the new one, which records the active function's current
        /// Functions.
        /// </summary>
        public void PushViewModel(DynamicObject viewModel, IRestField dynamic)
        {
            //Push empty BradCrumb, Later on Header or Back will add a real Bread Crumb
            _syvatecService.ActiveFunction.BreadCrumbStack.Push(string.Empty);

            if (_dynamicStack.Count > 0)
            {
                var modelView = _dynamicStack.Peek();
                // The outgoing view saves its state and disables binding; the wait holds this
                // thread until that is signalled.
                WaitSaveState.Reset();
                modelView.View?.SaveStateAndDisableBinding(true);
                WaitSaveState.WaitOne();
                modelView.ClearBind();
                // Links the new form to the data of the form beneath it.
                viewModel.ParentForm = modelView.Value;
            }
            _dynamicStack.Push(new ModelView(this, viewModel, _syvatecService.ActiveFunction.Functions, dynamic));

            IsValid = true;
		}

		/// <summary>
		/// Returns true while views remain after the pop, or when the pop is deferred. Returns
		/// false when the stack was already empty.
		/// </summary>
		public bool PopViewModel(string view=null)
		{
			// Remove Not Needed BreadCrumb with prior views - Caused by the Header and inner sub views BreadCrumb implementation
			if (_syvatecService.ActiveFunction.BreadCrumbStack.Count > 0)
			{
				// Crumbs starting with "^" belong to headers or inner sub views. For a stack of
				// ^a, cur, ^b, prev (top first), these three steps remove ^a, cur and ^b, leaving
				// prev.
				while (_syvatecService.ActiveFunction.BreadCrumbStack.Peek()?.StartsWith("^") ?? false)
				{
					_syvatecService.ActiveFunction.BreadCrumbStack.Pop();
				}
			}

			// Remove Current View BreadCrumb
			if (_syvatecService.ActiveFunction.BreadCrumbStack.Count > 0)
			{
				_syvatecService.ActiveFunction.BreadCrumbStack.Pop();
			}

			// Remove Previous View BreadCrumb - Use BreadCrumb of a real view
			if (_syvatecService.ActiveFunction.BreadCrumbStack.Count > 0)
			{
				while (_syvatecService.ActiveFunction.BreadCrumbStack.Peek()?.StartsWith("^") ?? false)
				{
					_syvatecService.ActiveFunction.BreadCrumbStack.Pop();
				}
			}

			if (_dynamicStack.Count > 0)
			{
				// A null name pops the top view. A name that matches the top pops it. Any other
				// name is deferred.
				if (view == null || _dynamicStack.Peek().ViewName == view)
				{
					var next = false;
					var returned = false;
					while (!next)
					{
						next = true;

						WaitSaveState.Reset();
						Current?.View?.SaveStateAndDisableBinding(false);
						WaitSaveState.WaitOne();

						var modelView = _dynamicStack.Pop();
						if (_dynamicStack.Count == 0)
						{
							modelView.Value?.Owner?.Dispose();
                        }
						modelView.View.Closing = true;
						modelView.Dispose();
						modelView = null;

						_syvatecService.PopCollector();

						// If the newly exposed view was deferred earlier, it is popped too. For
						// example, with viewsToPop holding "B" and B under the closed view, the
						// loop runs again and removes B.
						if (viewsToPop.Count > 0 && _dynamicStack.Count > 0 && _dynamicStack.Peek().ViewName == viewsToPop.Peek())
						{
							viewsToPop.Pop();
							next = false;
						}
					}

					if (_dynamicStack.Count > 0)
					{
						_syvatecService.ActiveFunction.Functions = _dynamicStack.Peek().Functions;
						if (_syvatecService.ActiveFunction.Functions != _dynamicStack.Peek().Functions)
						{
							_syvatecService.ActiveFunction.FunctionsStack.Pop().Dispose();
							returned = true;
						}
					}

					// With no views left, the display is called with null function data.
					var args = new DynamicArgs(_dynamicStack.Count > 0 ? _syvatecService.ActiveFunction : null);
					_syvatecService.DisplayDynamicView(args, false);
					// Back in the caller of a sub-function: the callback its execfunction named runs now.
					if (returned)
						(_syvatecService as SyvatecService)?.EngageCallback(null);

					// Tells the caller whether any form is still shown.
					return _dynamicStack.Count > 0;
				}
				else
				{
					//Save View Name to be poped after other ModelView's will be poped.
					viewsToPop.Push(view);
					// Deferred; the view counts as still open.
					return true;
				}
            }

			return false;
		}

        public int ViewModelCount { get { return _dynamicStack.Count; } }
        /// <summary>
        /// A Stack enumerates from the top, so this returns the most recently pushed entry, the
        /// same one as Current, or null when the stack is empty.
        /// </summary>
        public ModelView ViewModelRoot { get { return _dynamicStack.FirstOrDefault(); } }
        public ModelView Current { get { if (_dynamicStack.Count == 0) return null; return _dynamicStack.Peek(); } }

        /// <summary>
        /// Only replaces the empty placeholder pushed by PushViewModel. Once a real crumb sits on
        /// top, later calls change nothing.
        /// </summary>
        public void AddBreadCrumb(string crumb)
        {
            if (_syvatecService.ActiveFunction != null && _syvatecService.ActiveFunction.BreadCrumbStack.Count() > 0 &&  _syvatecService.ActiveFunction.BreadCrumbStack.Peek() == string.Empty)
            {
                _syvatecService.ActiveFunction.BreadCrumbStack.Pop();
                _syvatecService.ActiveFunction.BreadCrumbStack.Push(crumb);
            }
        }

        public string BreadCrumb { get { return _syvatecService.ActiveFunction.BreadCrumb; } }

        #region Bind Properties

        public FunctionAction Action => _action;

        public MvxCommand RemoveCommand
        {
            get
            {
                _removeCommand = _removeCommand ?? new MvxCommand(DoRemove);
                return _removeCommand;
            }
        }
        private async void DoRemove()
        {
            // Ignores a second tap that arrives before the 200 ms timer clears the flag.
            if (click_action)
                return;

            click_action = true;
            Task.Run(() => Task.Delay(200).ContinueWith(e => click_action = false));

            // Closing runs off the UI thread; the 200 ms guard is independent of how long closing
            // takes. The active function is closed as its own last form closes it, so no disposed
            // function stays active.
            await Task.Run(async () =>await (_syvatecService.ActiveFunction == _action ? _syvatecService.CloseActiveFunctionAsync() : _syvatecService.CloseFunctionAsync(_action)));
        }

        public MvxCommand<jsonComponent_Command> ActionCommand
        {
            get
            {
                _actionCommand = _actionCommand ?? new MvxCommand<jsonComponent_Command>(DoAction);
                return _actionCommand;
            }
        }

        private void DoAction(jsonComponent_Command action)
        {
            if (click_action)
                return;
           
            click_action = true;
            Task.Run(() => Task.Delay(200).ContinueWith(e => click_action = false));
       
            // While the app is in debug pause, actions are refused with a dialog and the busy
            // state is never raised.
            if (App.DebuggingPause)
            {
                var ok = _syvatecService.Translations["Done"] as string;
                Mvx.Resolve<IDisplayDialog>().DisplayAlert(string.Empty, "Debug in pause.", ok);
                return;
            }

            // Every path after this publishes IsBusy false again, so the busy state is cleared on
            // early returns and exceptions too.
            var message = new SetIsBusyMessage(this, true);
            Mvx.Resolve<IMvxMessenger>().Publish(message);

            Task.Run(async () =>
            {
                try
                {
                // Cancel actions skip the idle wait and the validation checks and go straight to
                // EngageAction.
                if (action.type != jsonComponent_Command.EActionLinkType.cancel)
                {
                    DynamicController.WaitTasks();
                    // Polls every 25 ms until the controller reports idle, so validation sees the
                    // finished state of pending field updates.
                    while (!DynamicController.Sync.InIdle)
                    {
                        await Task.Delay(25);
                    }
                    await Mvx.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(async () =>
                    {
                        await (Current?.Controller?.Validate(false) ?? Task.CompletedTask);
                        RaiseAllPropertiesChanged();
                    });

                    var name = $"{action.name}_enabled";
                    // The form can disable a command with a boolean named after it. For example, a
                    // command named "save" is blocked when Current.Value["save_enabled"] is false.
                    if (Current.Value.ContainsKey(name) && !(bool)Current.Value[name])
                    {
                        message.IsBusy = false;
                        Mvx.Resolve<IMvxMessenger>().Publish(message);
                        return;
                    }

                    // Database submits also require the form to be valid after the validation
                    // above.
                    if (action.type == jsonComponent_Command.EActionLinkType.submitDB && !IsValid)
                    {
                        message.IsBusy = false;
                        Mvx.Resolve<IMvxMessenger>().Publish(message);
                        return;
                    }
                }

                await _syvatecService.EngageAction(action.action, action.parameters, null, null);
                message.IsBusy = false;
                Mvx.Resolve<IMvxMessenger>().Publish(message);
                }
                catch (Exception)
                {
                    message.IsBusy = false;
                    Mvx.Resolve<IMvxMessenger>().Publish(message);
                    throw;
                }
            });
        }

        public MvxCommand<string> AlertCommand
        {
            get
            {
                _alertCommand = _alertCommand ?? new MvxCommand<string>(DoAlert);
                return _alertCommand;
            }
        }

        private async void DoAlert(string alert)
        {
            await Mvx.Resolve<IDisplayDialog>().DisplayAlert(string.Empty, alert, "OK");
        }

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                if (_isValid == value)
                    return;
                _isValid = value;
                // Setting the same value raises nothing. While DynamicController.DisableBind is
                // set, the value changes silently.
                if (!DynamicController.DisableBind)
                    RaiseAllPropertiesChanged();
                
            }
        }

		#endregion
	}
}
