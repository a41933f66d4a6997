using System;
using System.Collections.Generic;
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
    /// over a fresh connection.sql in a temporary folder is registered last. Views are recorded by
    /// a presenter that shows nothing.
    /// </summary>
    internal class TestHost : MvxSetup
    {
        public readonly RecordingPresenter Presenter = new RecordingPresenter();
        public readonly string DatabasePath = Path.Combine(Path.GetTempPath(), $"syvatec-{Guid.NewGuid():N}", "connection.sql");

        public static TestHost Start()
        {
            var host = new TestHost();
            Directory.CreateDirectory(Path.GetDirectoryName(host.DatabasePath));
            host.Initialize();
            return host;
        }

        protected override IMvxApplication CreateApp() => new App();
        protected override IMvxViewPresenter CreateViewPresenter() => Presenter;
        protected override void InitializeLastChance() => Mvx.RegisterSingleton<IRepository>(new Repository(DatabasePath));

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

    internal class RecordingPresenter : IMvxViewPresenter
    {
        public readonly List<IMvxViewModel> Shown = new List<IMvxViewModel>();
        public readonly List<IMvxViewModel> Closed = new List<IMvxViewModel>();

        public Task<bool> Show(MvxViewModelRequest request)
        {
            lock (Shown) Shown.Add(((MvxViewModelInstanceRequest)request).ViewModelInstance);
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            lock (Closed) Closed.Add(viewModel);
            return Task.FromResult(true);
        }
    }
}
