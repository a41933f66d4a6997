/*
 * Handles a "showtrash" statement: Engage awaits a history list for the class in "class" with no
 * record id, then opens HistoryViewModel with it, the same view that showhistory uses for a single
 * record. viewModel and function are not used.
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
	[JsonObject("showtrash")]
	public class jsonShowtrash :
		IRestStatement
	{
		[JsonProperty("class")]
		public string _class { get; set; }
		public async Task Engage(SyvatecService syvatecService,DynamicObject viewModel, jsonFunction function = null) {
			App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "ShowTrash");
			App.DebugOutput?.LogRoutine($"class({_class??"null"})");
			jsonHistory contentHistory = null;
			// Unlike showhistory, only the class and a null id are passed, with no title.
			contentHistory = await syvatecService.GetHistoryListAsync(_class, null);

			// open
			var navigationService = Mvx.Resolve<IMvxNavigationService>();
			navigationService.Navigate<HistoryViewModel, jsonHistory>(contentHistory);
			contentHistory = null;
			App.DebugOutput?.EndRoutine();
		}

		#region Dispose
		/// <summary>
		/// Nothing is released; the class name is left as is.
		/// </summary>
		protected void Dispose(bool disposing) {
		}
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}
		~jsonShowtrash() {
			// Finalizer calls Dispose(false)
			Dispose(false);
		}
		#endregion
	}
}
