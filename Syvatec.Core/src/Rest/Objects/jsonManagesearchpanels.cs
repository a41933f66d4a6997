/*
 * Handles a "managesearchpanels" statement: Engage awaits the list of custom search panels for the
 * class named in "class" from syvatecService, then navigates to CustomSearchPanelsViewModel with
 * that result as its parameter. viewModel and function are not used.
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
	[JsonObject("managesearchpanels")]
	public class jsonManagesearchpanels :
		IRestStatement
	{
		[JsonProperty("class")]
		public string _class { get; set; }
		public async Task Engage(SyvatecService syvatecService,DynamicObject viewModel, jsonFunction function = null) {
			App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "ManageSearchPanels");
			App.DebugOutput?.LogRoutine($"class({_class??"null"})");
			// The fetch completes before navigation starts, so the opened view receives whatever
			// the service returned for this class, passed on unchanged.
			jsonCustomSearchPanels contentCUSTOMSEARCHPANELS = await syvatecService.GetCustomSearchPanelsAsync(_class);

			// open
			var navigationService = Mvx.Resolve<IMvxNavigationService>();
			navigationService.Navigate<CustomSearchPanelsViewModel, jsonCustomSearchPanels>(contentCUSTOMSEARCHPANELS);
			contentCUSTOMSEARCHPANELS = null;
			App.DebugOutput?.EndRoutine();
		}

		#region Dispose
		/// <summary>
		/// Clears only the class name; the disposing flag is not consulted.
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
		~jsonManagesearchpanels() {
			// Finalizer calls Dispose(false)
			Dispose(false);
		}
		#endregion
	}
}
