/*
 * Keeps the function menu for the current application in one of two views: a full tree of
 * functions, or the application's running functions. The full tree holds root functions plus the
 * children of expanded items, each with an indent level. Messenger subscriptions made in the
 * constructor drive refreshes, selection and teardown, and UnsubscribeAll releases them and clears
 * the list, selection and command. Choosing an item either toggles its submenu, which patches the
 * visible list in place, or selects it, which makes it the service's active function. A non-empty
 * filter replaces the list with a flat, title-sorted search result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.Services.Messages;
using Syvatec.Core.Services.DataStore;

namespace Syvatec.Core.ViewModels 
{
	public class FunctionViewModel : BaseViewModel
	{
		private readonly ISyvatecService _syvatecService;
		private readonly IMvxMessenger _messanger;
		private readonly MvxSubscriptionToken _tokenRunningFunctionUpdated;
		private readonly MvxSubscriptionToken _tokenFunctionsLoaded;
		private readonly MvxSubscriptionToken _tokenSetFunction;
		private readonly MvxSubscriptionToken _tokenUnsubscribe;
		private readonly MvxSubscriptionToken _tokenRefresh;

		private string _subTitle;
		private ObservableCollection<FunctionItem> _items;
		private MvxCommand<FunctionItem> _selectCommand;
		private string _filter;
		private FunctionAction _selectedFunction;
		private bool _showAllMenu = true;

		public FunctionViewModel(ISyvatecService syvatecService, IMvxMessenger messanger, IMvxNavigationService navigationService) : base(navigationService)
		{
			_syvatecService = syvatecService;
			_messanger = messanger;
			_tokenRunningFunctionUpdated = _messanger.Subscribe<RunningFunctionUpdatedMessage>(OnRunningFunctionUpdated);
			_tokenFunctionsLoaded = _messanger.Subscribe<FunctionsLoadedMessage>(OnFunctionsLoaded);
			_tokenSetFunction = _messanger.Subscribe<SetFunctionMessage>((msg) => 
			{
				SelectedFunction = msg.Function;
			});
			_tokenRefresh = _messanger.Subscribe<RefreshMenuMessage>((a) =>
			{
				Refresh();
			});
			// Receiving this message tears down every subscription made here, including this one.
			_tokenUnsubscribe = _messanger.Subscribe<UnsubscribeMessage>((a) =>
			{
				UnsubscribeAll();
			});
		}

		public void UnsubscribeAll()
		{
			_messanger?.Unsubscribe<RunningFunctionUpdatedMessage>(_tokenRunningFunctionUpdated);
			_messanger?.Unsubscribe<FunctionsLoadedMessage>(_tokenFunctionsLoaded);
			_messanger?.Unsubscribe<SetFunctionMessage>(_tokenSetFunction);
			_messanger?.Unsubscribe<RefreshMenuMessage>(_tokenRefresh);
			_messanger?.Unsubscribe<UnsubscribeMessage>(_tokenUnsubscribe);
			_items = null;
			_selectedFunction = null;
			_selectCommand = null;
		}

		private void OnFunctionsLoaded(MvxMessage obj)
		{
			RaisePropertyChanged(() => Title);
			RaisePropertyChanged(() => SubTitle);
			Filter = string.Empty;

			// When the running-functions view ends up empty, the full menu is shown instead so the
			// list is not blank.
			if (!ShowAllMenu && Items.Count == 0)
			{
				ShowAllMenu = true;
				Refresh();
			}
		}

		private void OnRunningFunctionUpdated(MvxMessage obj)
		{
			Refresh();

			if (!ShowAllMenu && Items.Count == 0)
			{
				ShowAllMenu = true;
				Refresh();
			}
		}

		public string Title
		{ 
			get 
			{
				return _syvatecService.CurrentApplication?.Title;
			}
		}

		public string SubTitle
		{
			get { return _subTitle; }
			set { SetProperty(ref _subTitle, value); }
		}

		public ObservableCollection<FunctionItem> Items
		{
			get { return _items; }
			set { SetProperty(ref _items, value); }
		}

		public MvxCommand<FunctionItem> SelectCommand
		{
			get
			{
				_selectCommand = _selectCommand ?? new MvxCommand<FunctionItem>(DoSelect);
				return _selectCommand;
			}
		}

		private void DoSelect(FunctionItem menu)
		{
			// Items with submenus act as folders: choosing one only toggles its expansion and
			// patches the list, leaving the selection unchanged.
			if (menu.SubMenus != null)
			{
				menu.Expanded = !menu.Expanded;
				RefreshMenu(menu);
				return;
			}

			SelectedFunction = menu.Action;
		}

		public string Filter
		{
			get { return _filter; }
			set 
			{
				// A null or empty filter restores the normal view, and any other text runs a
				// case-insensitive title search.
				SetProperty(ref _filter, value);

				if (string.IsNullOrEmpty(_filter))
				{
					Refresh();
					return;
				}

				Search(_filter);
			}
		}

		public FunctionAction SelectedFunction
		{
			get { return _selectedFunction; }
			set
			{
				// Assigning the same function again is ignored only while the service still has an
				// active function. If the service has cleared it, re-selecting pushes it again.
				if (_selectedFunction == value && _syvatecService.ActiveFunction != null)
					return;

				SetProperty(ref _selectedFunction, value);

				if (_selectedFunction != null)
				{
					if (_syvatecService.ActiveFunction != value)
						_syvatecService.ActiveFunction = value;

					// Only the running-functions view is rebuilt after a selection change.
					if (!ShowAllMenu)
						Refresh();
				}
			}
		}

		public bool ShowAllMenu
		{
			get { return _showAllMenu; }
			set 
			{ 
				SetProperty(ref _showAllMenu, value);
				Refresh();
			}
		}

		/// <summary>
		/// Flattens the tree depth-first, adding each menu before its children and descending only
		/// into expanded items. For example, root A expanded with children B and C, then root D,
		/// gives A(0), B(1), C(1), D(0).
		/// </summary>
		private void GetSubMenu(List<FunctionItem> items, List<FunctionItem> menus, int level = 0)
		{
			foreach (var menu in menus)
			{
				items.Add(menu);
				menu.Level = level;

				if (menu.SubMenus != null && menu.Expanded)
				{
					GetSubMenu(items, menu.SubMenus, level + 1);
				}
			}
		}

		public void Refresh()
		{
			var items = new List<FunctionItem>();
			if (_showAllMenu)
			{
				if (_syvatecService.CurrentApplication != null)
					GetSubMenu(items, _syvatecService.CurrentApplication.Functions.Where(i => i.Parent == null).ToList());

				SubTitle = TextSource.GetText("Menu");
			}
			else
			{
				items = _syvatecService.CurrentApplication?.RunningFunctions ?? new List<FunctionItem>();
				SubTitle = string.Empty;

				if (items.Count == 0)
				{
					SubTitle = TextSource.GetText("No results found");
				}
			}
			var collection = new ObservableCollection<FunctionItem>(items);

			Items = collection;
		}

		public void Search(string search)
		{
			// Setting ShowAllMenu first rebuilds the full tree, and the search result below then
			// replaces it.
			ShowAllMenu = true;
			search = search.ToLower();
			// The Select runs on every function before the Where, so all functions are reset to
			// collapsed at level 0, not just the matches. The query is deferred, so it runs again
			// when the collection is built after Count.
			var items = _syvatecService.CurrentApplication.Functions.Select(x =>
			{
				x.Expanded = false;
				x.Level = 0;
				return x;
			}).Where(menu => menu.Title.ToLower().Contains(search)).OrderBy(menu => menu.Title);

			if (items.Count() == 0)
			{
				SubTitle = TextSource.GetText("No results found");
			}
			else
			{
				SubTitle = TextSource.GetText("Search");
			}

			var collection = new ObservableCollection<FunctionItem>(items);

			Items = collection;
		}

		private void RemoveItems(ObservableCollection<FunctionItem> items, FunctionItem item)
		{
			items.Remove(item);

			// An item's descendants are in the list only while it is expanded, so removal recurses
			// only then.
			if (item.SubMenus != null && item.Expanded)
			{
				foreach (var menu in item.SubMenus)
				{
					RemoveItems(items, menu);
				}
			}
		}

		private void InsertItems(ObservableCollection<FunctionItem> items, ref int index, FunctionItem item, int level)
		{
			item.Level = level;
			// The pre-increment places each item right after the last one inserted, and the ref
			// keeps that position across recursive calls. For example, with the parent at 3, child
			// B (expanded, holding X) and child C land at 4, 5 and 6.
			items.Insert(++index, item);

			if (item.SubMenus != null && item.Expanded)
			{
				foreach (var menu in item.SubMenus)
				{
					InsertItems(items, ref index, menu, level + 1);
				}
			}
		}

        public void RefreshMenu(FunctionItem menu)
        {
            var original = Items;

            // DoSelect has already toggled Expanded, so true here means the children must now be
            // shown below the menu.
            if (menu.Expanded)
            {
                int index = original.IndexOf(menu);
                foreach (var m in menu.SubMenus)
                {
                    InsertItems(original, ref index, m, menu.Level + 1);
                }
            }
            else
            {
                foreach (var m in menu.SubMenus)
                {
                    RemoveItems(original, m);
                }
            }
            // The collection is edited in place, so every property is re-announced for bound
            // views.
            RaiseAllPropertiesChanged();
        }
	}
}
