/*
 * A statement that, when engaged, redraws the current view of the active function's view model by
 * calling Update(false). The call is wrapped in a debug routine start and end when App.DebugOutput
 * is set.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject(Id = "updateform")]
    public class jsonUpdateform : IRestStatement, IDisposable
    {
        private bool disposed;

        public string view { get; set; }

        public async Task Engage(SyvatecService syvatecService, DynamicObject viewModel, jsonFunction function = null)
        {
            // EndRoutine runs only after Update finishes. An exception from Update leaves the
            // routine opened here without an end.
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "UpdateForm");

            // The chain is followed each time Engage runs, so the view updated is whichever one is
            // current at that moment.
            await syvatecService.ActiveFunction.ViewModel.Current.View.Update(false);

            App.DebugOutput?.EndRoutine();
        }


        #region IDisposable Support
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                view = null;

                disposed = true;
            }
        }

        public new void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~jsonUpdateform()
        {
            Dispose(false);
        }
        #endregion
    }
}
