/*
 * Handles a "showhistory" statement: Engage resolves the record id and a title from the current
 * viewModel, awaits the history list for that class and record from syvatecService, and navigates
 * to HistoryViewModel with it.
 */
using MvvmCross;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
	[JsonObject("showhistory")]
	public class jsonShowhistory :
		IRestStatement
	{
		[JsonProperty("class")]
		public string _class { get; set; }
		public string id { get; set; }
		public SyvatecFilter title { get; set; }

		public async Task Engage(SyvatecService syvatecService,DynamicObject viewModel, jsonFunction function = null) {
			App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "ShowHistory");
			// The first character of id is dropped and the rest is used as the viewModel key, so
			// id "@code" reads viewModel["code"]; an empty or null id throws here.
			var _id = viewModel[id.Substring(1)].ToString();
			App.DebugOutput?.LogRoutine($"class({_class??"null"}) id({_id??"null"})");
			jsonHistory contentHistory = null;
			string strTitle = null;
			// The title filter is evaluated against viewModel and disposed as soon as its value
			// has been read.
			using (SyvatecFilter<string> titleFilter = new SyvatecFilter<string>(title. ToString(), viewModel)) {
				strTitle = (string)titleFilter.Value;
			}
			// The awaited list is fetched in full before navigation begins.
			contentHistory = await syvatecService.GetHistoryListAsync(_class, _id, strTitle,null,null);

			// open
			var navigationService = Mvx.Resolve<IMvxNavigationService>();
			navigationService.Navigate<HistoryViewModel, jsonHistory>(contentHistory);
			contentHistory = null;
			App.DebugOutput?.EndRoutine();
		}

		#region Dispose
		protected void Dispose(bool disposing) {
		}
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}
		~jsonShowhistory() {
			// Finalizer calls Dispose(false)
			Dispose(false);
		}
		#endregion
	}
}
