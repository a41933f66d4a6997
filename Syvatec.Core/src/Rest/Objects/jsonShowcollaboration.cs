/*
 * A REST statement that opens the collaboration board for an element. Engage reads the element's
 * id from the view model and refreshes the service's allowed boards for that class and id. It then
 * looks for a board bound to that id. If it finds one, it switches on FilterAll and navigates to
 * it. Otherwise it navigates to the first allowed board.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Syvatec.Core.Rest.Objects
{

    [JsonObject("showcollaboration")]
    public class jsonShowcollaboration : Interfaces.IRestStatement, IDisposable
    {
        public string elementclassname { get; set; }
        public string elementid { get; set; }

        #region Dispose
        public void Dispose()
        {
        }
        #endregion

        #region Routine Runner
        public async Task Engage(Services.SyvatecService syvatecService, ViewModels.DynamicObject viewModel, jsonFunction function = null)
        {
            App.DebugOutput?.StartRoutine(Core.Interfaces.DebugItem.EDebugItemType.Statement, "ShowCollaboration");
            App.DebugOutput?.LogRoutine($"elementClassName({elementclassname??"null"}) elementId({elementid??"null"})");

            // The first character of elementid is dropped to form the view model key, so "#id"
            // reads viewModel["id"]. A null elementid throws here.
            var id = viewModel[elementid.Substring(1)].ToString();

            // The list is emptied before the fetch so it doesn't keep boards from an earlier
            // element.
            syvatecService.AllowedBoards.Clear();
            await syvatecService.AllowedBoardListAsync(elementclassname, id);
            var board = syvatecService.Boards.Where(i => id.Equals(i.element)).FirstOrDefault();
            // If the allowed list is empty, null is passed as the navigation parameter.
            if(board == null)
                await MvvmCross.Mvx.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Navigate<ViewModels.BoardViewModel, WebSocket.Objects.jsonWsBoard>(
                    (WebSocket.Objects.jsonWsBoard)syvatecService.AllowedBoards.FirstOrDefault()
                );
            else
            {
                board.FilterAll = true;
                await MvvmCross.Mvx.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Navigate<ViewModels.BoardViewModel, WebSocket.Objects.jsonWsBoard>(
                    board
                );
            }
            // An exception above skips this call.
            App.DebugOutput?.EndRoutine();
        }
        #endregion

    }

}
