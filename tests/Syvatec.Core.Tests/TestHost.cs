using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Syvatec.Core;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syvatec.Core.Tests
{
    /// <summary>
    /// Starts the core as the platform does: the MvvmCross setup creates App, then the repository
    /// over a fresh connection.sql in a temporary folder is registered last. Views go to a presenter
    /// that shows nothing.
    /// </summary>
    internal class TestHost : MvxSetup
    {
        readonly string _databasePath = Path.Combine(Path.GetTempPath(), $"syvatec-{Guid.NewGuid():N}", "connection.sql");

        public static TestHost Start()
        {
            var host = new TestHost();
            Directory.CreateDirectory(Path.GetDirectoryName(host._databasePath));
            host.Initialize();
            return host;
        }

        protected override IMvxApplication CreateApp() => new App();
        protected override IMvxViewPresenter CreateViewPresenter() => new SilentPresenter();
        protected override void InitializeLastChance() => Mvx.RegisterSingleton<IRepository>(new Repository(_databasePath));

        /// <summary>
        /// Waits for work the code leaves running in the background.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }
    }

    internal class SilentPresenter : IMvxViewPresenter
    {
        public Task<bool> Show(MvxViewModelRequest request) => Task.FromResult(true);
        public Task<bool> Close(IMvxViewModel viewModel) => Task.FromResult(true);
    }
}
