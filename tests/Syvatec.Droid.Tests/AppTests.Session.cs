// Session jobs run through the start as a user would: stored-token resume, connection light, function search and
// running functions, the developer tab, and the crash report of the previous run.
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AndroidHost;
using Xunit;

namespace Syvatec.Droid.Tests
{
    public sealed partial class AppTests
    {
        [Fact]
        public void LogIn_WithARememberedToken_SkipsThePasswordOnTheNextStart()
        {
            // The connection is saved with remember on, so the login below may keep a token for
            // the second start further down.
            AddConnection("Local", "alice", remember: true);
            Do("tap Local", "type login_password alice", "tap login_button", "dialog PROD", "wait app_list");
            // The first host is disposed before a second Host is built over the same _data folder.
            // That start should open on SyvatecActivity with the user shown and no password field.
            _host.Dispose();
            using var again = new Host(_data);
            again.Start();
            again.Send("tap Local");
            var s = again.Send("wait app_list");
            Assert.StartsWith("== SyvatecActivity", s);
            Has("app_user \"Alice Smith\"", s);
            HasNot("login_password", s);
        }

        [Fact]
        public void LogIn_WithATokenTheServerDropped_AsksForThePasswordAgain()
        {
            AddConnection("Local", "alice", remember: true);
            Do("tap Local", "type login_password alice", "tap login_button", "dialog PROD", "wait app_list", "tap app_exit", "dialog Yes");
            // After leaving through app_exit, tapping the connection again must show LoginView
            // instead of the app list. A new password login still has to reach app_list.
            Assert.StartsWith("== LoginView", Do("tap Local"));
            Has("app_user \"Alice Smith\"", Do("type login_password alice", "tap login_button", "wait app_list"));
        }

        [Fact]
        public void LogIn_ToAnUnreachableServer_ShowsTheErrorAndStopsBeingBusy()
        {
            // Port 1 on loopback is the target. The dialog must say "Connection refused", and
            // login_busy must be gone once the dialog is dismissed.
            Do("type conn_name Dead", "type conn_host 127.0.0.1:1", "type conn_user alice", "menu action_save");
            var s = Do("tap Dead", "type login_password alice", "tap login_button", "wait -- dialog");
            Has("Connection refused", s);
            HasNot("login_busy", Do("dialog OK"));
        }

        /// <summary>The light is green once the socket is open, red when the server is gone, and green again once it is
        /// back within the reconnect window.</summary>
        [Fact]
        public void ConnectionLight_TurnsGreenOnceTheSocketIsOpen()
        {
            // Binding to port 0 lets the operating system pick a free loopback port, which is read
            // back into urls. Stopping the probe frees that port for the server. Both server
            // starts below reuse the same urls, so the app reconnects to the same address.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var urls = new[] { "--urls", "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port };
            probe.Stop();
            var server = SyvatecServer.ServerApp.Create(urls);
            server.StartAsync().Wait();
            LogIn("alice", Authority(server));
            // #FF00C000 is the green and #FFC00000 the red named in the summary above.
            Has("app_connection \"<f111>\" (color #FF00C000)", Do("wait (color #FF00C000)"));
            // The server is stopped with a token that is already cancelled, and the light must
            // then turn red.
            server.StopAsync(new CancellationToken(true)).Wait();
            Do("wait (color #FFC00000)");
            server = SyvatecServer.ServerApp.Create(urls);
            server.StartAsync().Wait();
            // Here the wait is given 20 as its last argument, where other waits in these tests
            // pass 5. The longer wait gives the reconnect time to reach the server again.
            Do("wait (color #FF00C000) 20");
            server.StopAsync(new CancellationToken(true)).Wait();
        }

        /// <summary>A function whose definition can't be fetched, because the server is gone, is told and closed.</summary>
        [Fact]
        public void Function_ThatCannotLoad_IsToldAndClosed()
        {
            var server = StartServer();
            LogIn("alice", Authority(server));
            Do("tap CRM", "tap Master data");
            // The server stops after the menu is open but before Customers is tapped, so fetching
            // that function's definition fails. The Running list is then expected to be empty.
            server.StopAsync(new CancellationToken(true)).Wait();
            Has("-- dialog \"Exception\"", Do("tap Customers", "wait Exception"));
            Has("list (0 rows)", Do("dialog OK", "tap Running"));
        }

        [Fact]
        public void FunctionMenu_SearchesAndListsTheRunningFunctions()
        {
            LogIn("alice");
            var s = Do("tap CRM", "type menu_search cust");
            Has("[0] Customers", s);
            HasNot("Sales", s);
            // The last step types an empty search, so the Running tab is checked without the
            // "cust" filter.
            Do("tap Customers", "wait ACME Corp.", "menu home", "type menu_search ");
            s = Do("tap Running");
            Has("[*Running*]", s);
            Has("[0] Customers", s);
            HasNot("Master data", s);
        }

        [Fact]
        public void DebugMode_AddsTheDeveloperTabWithTheFunctionScope()
        {
            // Debug is switched on in settings before any connection exists. On the way back the
            // list must not show "Settings", and a connection is then added and logged into by
            // hand.
            var s = Do("back", "menu home", "row right_drawer 1", "tap settings_debug", "menu home", "row right_drawer 0");
            HasNot("\"Settings\"", s);
            Do("tap fab_add");
            AddConnection("Local", "alice");
            Do("tap Local", "type login_password alice", "tap login_button", "dialog PROD", "wait app_list");
            Has("[Dev]", Do("tap CRM"));
            Do("tap Master data", "tap Customers", "wait ACME Corp.", "menu home");
            s = Do("tap Dev", "tap Function");
            Has("Toolbar toolbar \"CRM\" / \"FUNCTION\"", s);
            Has("customers | jsonProcessView", s);
        }

        [Fact]
        public void CrashReport_OfThePreviousRunShowsOnStartUntilCleared()
        {
            _host.Dispose();
            var file = Path.Combine(_data, "Documents", "CrashReport.log");
            // The report is written after the first host is disposed and before the new one
            // starts, so it is there when the new one starts. Choosing Clear in its dialog must
            // delete the file.
            File.WriteAllText(file, "Time: now\r\nError: Unhandled Exception\r\nSystem.Exception: boom");
            using var again = new Host(_data);
            var s = again.Start();
            Has("-- dialog \"Crash Report\"", s);
            Has("System.Exception: boom", s);
            again.Send("dialog Clear");
            Assert.False(File.Exists(file));
        }
    }
}
