// Tests of the jobs the Android UI offers, driven through the start (stubs/AndroidHost) as a user would, against the
// server replacement started in-process on a free loopback port.
using System;
using System.IO;
using System.Linq;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syvatec.Droid.Tests
{
    public sealed partial class AppTests : IDisposable
    {
        static WebApplication StartServer()
        {
            // Port 0 lets the system pick a free loopback port; the bound address is read back
            // from Urls.
            var app = SyvatecServer.ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" });
            // Waiting for the start makes Urls carry the real port before any test reads it.
            app.StartAsync().Wait();
            return app;
        }
        /// <summary>
        /// Started once, on the first use by a test that does not start a server of its own.
        /// </summary>
        static readonly Lazy<WebApplication> _server = new Lazy<WebApplication>(StartServer);
        static string Server => Authority(_server.Value);
        /// <summary>
        /// The authority is host and port, the form typed into the connection's host field.
        /// </summary>
        static string Authority(WebApplication server) => new Uri(server.Urls.First()).Authority;

        /// <summary>
        /// xUnit creates a new instance per test, so each test's host starts on an empty folder of
        /// its own.
        /// </summary>
        readonly string _data = Path.Combine(Path.GetTempPath(), "syvatec-droid-" + Guid.NewGuid().ToString("N"));
        readonly Host _host;
        string _screen;

        /// <summary>
        /// The start screen is kept so AddConnection can check that the first screen is the add
        /// view.
        /// </summary>
        public AppTests() { _host = new Host(_data); _screen = _host.Start(); }
        /// <summary>
        /// A folder that cannot be deleted is left behind rather than failing the test.
        /// </summary>
        public void Dispose() { _host.Dispose(); try { Directory.Delete(_data, true); } catch (IOException) { } }

        /// <summary>
        /// Sends the inputs in order and stops at the first whose reply has a line starting with "!
        /// ", naming that input; with no inputs the last screen is returned unchanged.
        /// </summary>
        string Do(params string[] inputs)
        {
            foreach (var i in inputs)
            {
                _screen = _host.Send(i);
                Assert.False(("\n" + _screen).Contains("\n! "), $"input {i} gave:\n{_screen}");
            }
            return _screen;
        }

        static void Has(string part, string screen) => Assert.True(screen.Contains(part), $"missing {part} in:\n{screen}");
        static void HasNot(string part, string screen) => Assert.False(screen.Contains(part), $"unexpected {part} in:\n{screen}");

        /// <summary>The first start opens the add screen on the empty list; the saved connection shows in the list.</summary>
        string AddConnection(string name, string user, bool remember = false)
        {
            // Only valid as the first step after a start, since only then is the add view showing.
            Assert.StartsWith("== AddView", _screen);
            Do("type conn_name " + name, "type conn_host " + Server, "type conn_user " + user);
            if (remember) Do("tap conn_remember");
            return Do("menu action_save");
        }

        /// <summary>
        /// Saves a connection named after the user, opens it by its name and uses the user code as
        /// password.
        /// </summary>
        static string[] LogInSteps(string server, string user) => new[]
        {
            "type conn_name " + user, "type conn_host " + server, "type conn_user " + user, "menu action_save",
            "tap " + user, "type login_password " + user, "tap login_button"
        };

        string LogIn(string user, string server = null)
        {
            // Without a server, the shared server is used.
            Do(LogInSteps(server ?? Server, user));
            // Picks the PROD environment and waits for the application list.
            return Do("dialog PROD", "wait app_list");
        }

        [Fact]
        public void AddConnection_ShowsItInTheList()
        {
            var s = AddConnection("Local", "alice");
            Assert.StartsWith("== MainActivity", s);
            Has($"| Local | {Server} | alice", s);
        }

        [Fact]
        public void EditConnection_RenamesIt()
        {
            AddConnection("Local", "alice");
            // Row 1 holds the saved connection; its edit action opens the form filled with its
            // name.
            Has("conn_name \"Local\"", Do("row list 1 recent_edit"));
            var s = Do("type conn_name Office", "menu action_save");
            Has($"| Office | {Server} | alice", s);
            HasNot("| Local |", s);
        }

        [Fact]
        public void DeleteConnection_AsksAndRemovesIt()
        {
            AddConnection("Local", "alice");
            Has("Are you sure to delete 'Local'?", Do("row list 1 recent_delete"));
            HasNot("| Local |", Do("dialog Yes"));
        }

        [Fact]
        public void LogIn_ShowsTheApplications()
        {
            var s = LogIn("alice");
            Assert.StartsWith("== SyvatecActivity", s);
            Has("app_user \"Alice Smith\"", s);
            Has($"app_info \"PROD @ {Server}\"", s);
            Has("| CRM |", s);
            Has("| Administration |", s);
        }

        [Fact]
        public void LogIn_WithAWrongPassword_ShowsTheServerMessage()
        {
            AddConnection("Local", "alice");
            // A wrong password keeps the login view and shows the server's message.
            var s = Do("tap Local", "type login_password nope", "tap login_button");
            Assert.StartsWith("== LoginView", s);
            Has("-- dialog: Invalid user name or password", s);
        }

        [Fact]
        public void FunctionMenu_OpensAndExpands()
        {
            LogIn("alice");
            var s = Do("tap CRM");
            Has("Toolbar toolbar \"CRM\"", s);
            Has("[0] Master data", s);
            Has("[1] Customers", Do("tap Master data"));
        }

        [Fact]
        public void SearchConnections_FiltersTheList()
        {
            AddConnection("Local", "alice");
            Has("| Local |", Do("type menu_search Lo"));
            Has("No results found", Do("type menu_search Zz"));
        }

        [Fact]
        public void QuickConnect_LogsInWithoutSaving()
        {
            // Back leaves the add view; quick connect logs in with host, user and password typed
            // in, without saving a connection.
            Do("back", "tap fab_play", "type play_host " + Server, "type play_user carol", "type play_password carol");
            var s = Do("menu action_login", "wait app_list");
            Has("app_user \"Carol White\"", s);
            // No environment is picked here, yet the user lands in TEST.
            Has($"app_info \"TEST @ {Server}\"", s);
        }

        [Fact]
        public void Settings_AreKeptAcrossStarts()
        {
            Do("back", "menu home", "row right_drawer 1", "tap settings_debug", "type settings_email dev@example.com");
            // The first host is closed so a second one can start on the same data folder.
            _host.Dispose();
            using var again = new Host(_data);
            again.Start();
            again.Send("back");
            again.Send("menu home");
            var s = again.Send("row right_drawer 1");
            // Settings changed in the first start are read back from the folder by the second.
            Has("settings_debug \"Debug mode\" [x]", s);
            Has("settings_email \"dev@example.com\"", s);
        }

        [Fact]
        public void LogOut_ReturnsToTheConnections()
        {
            LogIn("alice");
            Has("Are you sure you want to quit?", Do("tap app_exit"));
            var s = Do("dialog Yes");
            Assert.StartsWith("== MainActivity", s);
            // Logging out returns to the connection list, where the saved connection is still
            // listed.
            Has("| alice |", s);
        }

        [Fact]
        public void Function_OpensItsForm()
        {
            var s = OpenCustomers();
            Has("dynamic_content", s);
            Has("Veneta Ceramiche", s);
            // The form opens without any dialog.
            HasNot("-- dialog", s);
        }
    }
}
