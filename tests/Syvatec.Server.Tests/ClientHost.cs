using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.ViewModels;
using Syvatec.Core;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.Services.DataStore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syvatec.Server.Tests
{
    /// <summary>
    /// The server replacement, started once on a free loopback port, and the client core set up as
    /// the platform does (App, then the repository over a fresh connection.sql). Dialogs are
    /// recorded; a choice is answered with <see cref="Choice"/>.
    /// </summary>
    internal class ClientHost : MvxSetup
    {
        static readonly Lazy<WebApplication> _server = new Lazy<WebApplication>(() =>
        {
            var app = SyvatecServer.ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().Wait();
            return app;
        });

        public static string Host => new Uri(_server.Value.Urls.First()).Authority;
        public static SyvatecServer.Server Server => _server.Value.Services.GetRequiredService<SyvatecServer.Server>();

        readonly string _database = Path.Combine(Path.GetTempPath(), $"syvatec-server-{Guid.NewGuid():N}", "connection.sql");
        public readonly List<DisplayDialogArgs> Dialogs = new List<DisplayDialogArgs>();
        public string Choice;

        public SyvatecService Service => (SyvatecService)Mvx.Resolve<ISyvatecService>();

        /// <summary>Only a session that uses the boards opens the WebSocket (setting DisableBoard),
        /// so no socket of an earlier test is still connecting while the next one runs.</summary>
        public static ClientHost Start(string choice = null, bool boards = false)
        {
            var host = new ClientHost { Choice = choice };
            Directory.CreateDirectory(Path.GetDirectoryName(host._database));
            Syvatec.Core.App.ViewModel.Clear();
            host.Initialize();
            Mvx.Resolve<ISettingService>().Update("DisableBoard", (!boards).ToString());
            Mvx.Resolve<IDisplayDialogSource>().DisplayedAlert += (sender, e) =>
            {
                lock (host.Dialogs) host.Dialogs.Add(e);
                if (e.DialogType == DisplayDialogArgs.DisplayDialogType.CHOICE && host.Choice != null)
                    e.String_Result = host.Choice;
                return Task.CompletedTask;
            };
            return host;
        }

        protected override IMvxApplication CreateApp() => new App();
        protected override void InitializeLastChance() => Mvx.RegisterSingleton<IRepository>(new Repository(_database));

        /// <summary>A saved connection to the server, as the connection list holds it.</summary>
        public ConnectionItem Connection(string user, string password)
        {
            var connection = new ConnectionItem { Name = user, SyvatecHost = Host, UserName = user, Password = password, RememberPassword = true };
            Mvx.Resolve<IConnectionService>().Add(connection);
            return connection;
        }

        /// <summary>Logs in through the core; null on success, else the error the core reported.</summary>
        public Exception Login(ConnectionItem connection)
        {
            var done = new TaskCompletionSource<Exception>();
            _ = Service.LoginAsync(connection, () => done.TrySetResult(null), e => done.TrySetResult(e));
            Assert.True(done.Task.Wait(15000), "login did not end");
            return done.Task.Result;
        }

        /// <summary>Logs a user in on PROD and waits for the session's loads.</summary>
        public static ClientHost Session(string user = "alice", bool boards = false)
        {
            var host = Start(null, boards);
            var connection = host.Connection(user, user);
            connection.Environment = "PROD";
            Assert.Null(host.Login(connection));
            WaitFor(() => host.Service.Applications != null && host.Service.Translations != null && host.Service.ViewFormat != null && host.Service.SystemInfo != null);
            return host;
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
