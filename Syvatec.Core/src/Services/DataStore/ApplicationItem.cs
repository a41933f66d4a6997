using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Services.DataStore
{
    /// <summary>
    /// One application of the session: its menu as FunctionItems, its running functions and its
    /// scope, whose owner is the global scope App.ViewModel.
    /// </summary>
    public class ApplicationItem : IDisposable
    {
        private readonly ISyvatecService _syvatecService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private jsonMenu[] _menu;
        private bool disposed;

        public ApplicationItem(ISyvatecService syvatecService, IMvxMessenger messenger, IMvxNavigationService navigationService)
        {
            _syvatecService = syvatecService;
            _messenger = messenger;
            _navigationService = navigationService;
            ViewModel = new DynamicObject() { Owner = App.ViewModel };
        }

        public jsonApplication Application { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public string Description { get; set; }
        public DynamicObject ViewModel { get; private set; }

        /// <summary>
        /// Every node of the menu tree, groups and leaves; roots have no Parent.
        /// </summary>
        public IEnumerable<FunctionItem> Functions { get; private set; } = new List<FunctionItem>();

        /// <summary>
        /// One entry per running function; its Action is the action of the function's own view
        /// model.
        /// </summary>
        public List<FunctionItem> RunningFunctions { get; } = new List<FunctionItem>();

        /// <summary>
        /// Setting the menu builds Functions: a node with items becomes a group, any other node a
        /// leaf whose Action names the menu entry to run.
        /// </summary>
        public jsonMenu[] Menu
        {
            get => _menu;
            set
            {
                _menu = value;
                var functions = new List<FunctionItem>();
                AddMenu(functions, value, null);
                Functions = functions;
            }
        }

        private List<FunctionItem> AddMenu(List<FunctionItem> functions, jsonMenu[] menus, FunctionItem parent)
        {
            var items = new List<FunctionItem>();
            foreach (var menu in menus ?? new jsonMenu[0])
            {
                var item = new FunctionItem() { Title = menu.title, Parent = parent };
                functions.Add(item);
                items.Add(item);
                if (menu.items != null)
                    item.SubMenus = AddMenu(functions, menu.items, item);
                else
                    item.Action = new FunctionAction() { Menu = menu, Application = this, FunctionItem = item };
            }
            return items;
        }

        /// <summary>
        /// Makes action the running instance of its function: a function already running is
        /// reused, otherwise a new DynamicViewModel is created, whose own action takes over menu,
        /// application and menu item and is listed among the running functions.
        /// </summary>
        public void AddFunction(ref FunctionAction action)
        {
            var current = action;
            var running = RunningFunctions.FirstOrDefault(i => i.Action == current)
                ?? RunningFunctions.FirstOrDefault(i => i.Action.FunctionItem == current.FunctionItem);
            if (running != null)
            {
                action = running.Action;
                return;
            }

            var viewModel = new DynamicViewModel(_syvatecService, _messenger, _navigationService);
            var function = viewModel.Action;
            function.Menu = current.Menu;
            function.Application = this;
            function.FunctionItem = current.FunctionItem;

            running = new FunctionItem() { Title = current.FunctionItem?.Title, Action = function, Selected = true };
            RunningFunctions.Add(running);
            _syvatecService.RunningFunctionsItems[function] = running;
            _syvatecService.ActiveFunctions.Add(function);
            action = function;
            _messenger.Publish(new RunningFunctionUpdatedMessage(this));
        }

        /// <summary>
        /// Removes the function from the running ones; the caller disposes it.
        /// </summary>
        public Task CloseFunctionAsync(FunctionAction action)
        {
            RunningFunctions.RemoveAll(i => i.Action == action);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            RunningFunctions.Clear();
            Functions = new List<FunctionItem>();
            _menu?.Dispose();
            _menu = null;
            ViewModel?.Dispose();
            ViewModel = null;
            Application = null;
        }
    }
}
