/*
 * Handles a "createsearchpanel" statement read from JSON: Engage builds a new, empty custom search
 * panel for the class given in "class" and navigates to CustomSearchPanelViewModel with it.
 * Nothing is fetched from syvatecService, and viewModel and function are not used; the optional
 * debug output brackets the work with start and end entries.
 */
using MvvmCross;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
	[JsonObject("createsearchpanel")]
	public class jsonCreatesearchpanel :
		IRestStatement
	{
		[JsonProperty("class")]
		public string _class { get; set; }
		public async Task Engage(SyvatecService syvatecService,DynamicObject viewModel, jsonFunction function = null) {
			App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "CreateSearchPanel");
			App.DebugOutput?.LogRoutine($"class({_class??"null"})");
			// The panel gets a freshly generated GUID string as id, and empty strings and empty
			// arrays rather than nulls; UpdateOnClose is set to true.
			jsonCustomSearchPanel searchPanel = new jsonCustomSearchPanel() {
				id = Guid.NewGuid().ToString(),
				classname = _class,
				customfilter = string.Empty,
				description = string.Empty,
				properties = new jsonSearchPanelProperty[] { },
				users = new DynamicObject[] { },
				usergroups = new DynamicObject[] { },
				UpdateOnClose = true,
			};
			var navigationService = Mvx.Resolve<IMvxNavigationService>();
			navigationService.Navigate<CustomSearchPanelViewModel, jsonCustomSearchPanel>(searchPanel);
			searchPanel = null;
			App.DebugOutput?.EndRoutine();
		}

		#region Dispose
		/// <summary>
		/// Only clears the class name; the disposing flag is ignored, so the finalizer path does
		/// the same.
		/// </summary>
		protected void Dispose(bool disposing) {
			_class = null;
		}
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}
		~jsonCreatesearchpanel() {
			// Finalizer calls Dispose(false)
			Dispose(false);
		}
		#endregion
	}
}
