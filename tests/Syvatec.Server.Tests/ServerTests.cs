using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MvvmCross;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Core.WebSocket.Objects;
using Syvatec.Core.WebSocket.Services;
using Xunit;

namespace Syvatec.Server.Tests
{
    /// <summary>
    /// The core's own services driven against the server replacement on a loopback port.
    /// </summary>
    public class ServerTests
    {
        /// <summary>Job 3: alice has two environments and is asked; the token, user, translations,
        /// view formats, system info and applications of the chosen environment are loaded.</summary>
        [Fact]
        public void Login_AsksEnvironment_AndLoadsTheSession()
        {
            var host = ClientHost.Start("TEST");
            var connection = host.Connection("alice", "alice");
            Assert.Null(host.Login(connection));
            var choice = Assert.Single(host.Dialogs);
            Assert.Equal(new[] { "PROD", "TEST" }, choice.Buttons);
            Assert.Equal("TEST", connection.Environment);
            Assert.False(string.IsNullOrEmpty(connection.AuthToken));

            var service = host.Service;
            ClientHost.WaitFor(() => service.Applications != null && service.Translations != null && service.ViewFormat != null && service.SystemInfo != null && service.Languages != null);
            Assert.Equal(2, service.Languages.recordcount);
            Assert.Equal(("alice", "TEST", "dd/MM/yyyy"), (service.UserInfo.usercode, service.UserInfo.environmentname, service.UserInfo.dateformat));
            Assert.Equal(connection.LockSession, service.UserInfo.locksession);
            Assert.Equal("OK", service.Translations["Done"]);
            Assert.Equal(ClientHost.Host + "/ws", service.SystemInfo.websocketurl);
            Assert.Contains("customerRow", service.ViewFormat.formats.Keys);
            Assert.Equal(new[] { "Administration", "CRM" }, service.Applications.Keys.OrderBy(k => k));
        }

        /// <summary>Job 3: a stored token opens the session without the password.</summary>
        [Fact]
        public void Login_ResumesFromStoredToken()
        {
            var token = ClientHost.Session().Service.Connection.AuthToken;
            var host = ClientHost.Start();
            var connection = new Syvatec.Core.Services.DataStore.ConnectionItem { Name = "resume", SyvatecHost = ClientHost.Host, UserName = "alice", AuthToken = token, Environment = "PROD", RememberPassword = true };
            Assert.Null(host.Login(connection));
            Assert.Equal("Alice Smith", host.Service.UserInfo.username);
        }

        /// <summary>Job 3: a wrong password ends in the error callback with the server's text.</summary>
        [Fact]
        public void Login_WrongPassword_ReportsServerMessage()
        {
            var host = ClientHost.Start();
            var connection = host.Connection("bob", "nope");
            Assert.Equal("Invalid user name or password", host.Login(connection)?.Message);
            Assert.Null(host.Service.UserInfo);
        }

        /// <summary>Jobs 4-6: the application's menu tree, and a leaf's function definition read
        /// into forms, fields, view models and statements.</summary>
        [Fact]
        public async Task Menu_AndFunctionDefinition()
        {
            var service = ClientHost.Session().Service;
            var crm = service.Applications["CRM"];
            Assert.True(await service.ProcessMenuAsync(crm));
            Assert.Equal(new[] { "Master data", "Sales" }, crm.Menu.Select(m => m.title));
            var leaf = crm.Menu[0].items.Single();
            Assert.Equal(("execfunction", "app(crm) name(customers)"), (leaf.type, leaf.datas));

            var function = await service.ExecFunctionAsync(leaf);
            Assert.Equal(("crm", "customers"), (function.App, function.Function));
            var list = Assert.IsType<jsonComponent_Form>(function.view["frmList"]);
            var edit = Assert.IsType<jsonComponent_Form>(function.view["frmEdit"]);
            IEnumerable<IRestField> Fields(IEnumerable<IRestField> fields) => fields.SelectMany(f => new[] { f }.Concat(f is jsonComponent_Panel p ? Fields(p.formfields) : new IRestField[0]));
            var kinds = Fields(list.formfields.Concat(edit.formfields)).Select(f => f.GetType().Name).Distinct().ToList();
            foreach (var kind in new[] { "jsonItemEdit_String", "jsonItemEdit_Integer", "jsonItemEdit_Currency", "jsonItemEdit_Date", "jsonItemEdit_DateTime", "jsonItemEdit_Time",
                "jsonItemEdit_Bool", "jsonItemSelector", "jsonObjectSelector", "jsonObjectList", "jsonComponent_Panel", "jsonAttachment", "jsonComponent_Command" })
                Assert.Contains(kind, kinds);
            var rows = Fields(list.formfields).OfType<jsonObjectList>().Single();
            Assert.Equal(new[] { "open", "rowhistory" }, rows.actions.Select(a => a.action));
            Assert.Equal("^[A-Z0-9-]+$", Fields(edit.formfields).OfType<jsonItemEdit_String>().First(f => f.name == "code").regex.ToString());
            Assert.Equal(13, function.viewmodel["vmEdit"].properties.Length);

            Assert.IsType<jsonShowform>(function.controller["init"].statements.Single());
            var statements = function.controller.Values.SelectMany(a => a.statements).Select(s => s.GetType().Name).Distinct().ToList();
            foreach (var kind in new[] { "jsonServicecall", "jsonSetvar", "jsonShowform", "jsonCloseform", "jsonUpdateform", "jsonRefresh", "jsonRemove", "jsonExecfunction",
                "jsonShowhistory", "jsonShowtrash", "jsonManagesearchpanels", "jsonCreatesearchpanel", "jsonShowcollaboration" })
                Assert.Contains(kind, statements);
        }

        /// <summary>Job 6: the form's own save statement inserts a customer; its load statement
        /// then lists it; a duplicate code is refused with the server's message.</summary>
        [Fact]
        public async Task ServiceCall_InsertsRecord_ThatProcessViewReturns()
        {
            var service = ClientHost.Session().Service;
            var function = await service.ExecFunctionAsync(new jsonMenu { type = "execfunction", datas = "app(crm) name(customers)" });
            var scope = Scope(new DynamicObject { { "id", "" }, { "code", "T-100" }, { "name", "Test \"Quoted\" Ltd" }, { "credit", 1500.5 }, { "active", true } });
            await ((jsonServicecall)function.controller["save"].statements[0]).Engage(service, scope, function);
            var saved = Assert.IsType<DynamicObject>(scope.Owner["saved"]);
            Assert.StartsWith("C-", (string)saved["id"]);

            scope.Add("search", "quoted");
            await ((jsonServicecall)function.controller["load"].statements[0]).Engage(service, scope, function);
            var view = Assert.IsType<jsonProcessView>(scope.Owner["customers"]);
            var record = Assert.Single(view.records);
            Assert.Equal((saved["id"], "Test \"Quoted\" Ltd", 1500.5), (record["id"], record["name"], Convert.ToDouble(record["credit"])));

            var error = await Assert.ThrowsAsync<Exception>(() => ((jsonServicecall)function.controller["save"].statements[0]).Engage(service, scope, function));
            Assert.Equal("Code 'T-100' already exists", error.Message);
        }

        /// <summary>Job 10: the history of a record tells its insertion and a later change.</summary>
        [Fact]
        public async Task History_OfChangedRecord()
        {
            var service = ClientHost.Session().Service;
            var inserted = (DynamicObject)await service.ServiceCallAsync("save", "class(\"kCustomer\") id(\"\") code(\"H-1\") name(\"History Co\") forgetobject(\"true\") ");
            var id = (string)inserted["id"];
            await service.ServiceCallAsync("update", $"class(\"kCustomer\") id(\"{id}\") name(\"History Company\") forgetobject(\"true\") ");

            var history = await service.GetHistoryListAsync("kCustomer", id, "History Company", null, null);
            Assert.Equal("History", history.Type);
            var change = history.Items.Single(i => i.operation == jsonHistoryBaseClass.EHistoryOperation.update);
            var name = (jsonHistoryProperty)change.properties.Single();
            Assert.Equal(("name", "History Co", "History Company", "alice"), (name.name, name.oldValue, name.newValue, change.username));
            Assert.Contains(history.Items, i => i.operation == jsonHistoryBaseClass.EHistoryOperation.insert);
        }

        /// <summary>Job 7: a message sent to a board comes back over the WebSocket, and so does
        /// its change.</summary>
        [Fact]
        public async Task BoardMessage_IsPushedBackOverWebSocket()
        {
            var service = ClientHost.Session("bob", true).Service;
            var socket = (WebSocketService)Mvx.Resolve<IWebSocketService>();
            ClientHost.WaitFor(() => ClientHost.Server.Registered("PROD", "bob") == 1 && socket.State == WebSocketService.ConnectionState.Connected && service.BoardsById.ContainsKey("B-2"));

            var message = new jsonWsMessage { board_vbid = "B-2", text = "Shipment (late) & \"urgent\"" };
            await service.SendMessageAsync(message);
            ClientHost.WaitFor(() => service.MessagesById.ContainsKey(message.vbid ?? ""));
            var pushed = service.MessagesById[message.vbid];
            Assert.Equal(("bob", "Shipment (late) & \"urgent\""), (pushed.creator, pushed.text));
            Assert.Contains(pushed, service.Messages["B-2"]);

            pushed.text = "Shipment on Friday";
            await service.UpdateMessageAsync(pushed);
            ClientHost.WaitFor(() => service.MessagesById[message.vbid] != pushed);
            Assert.Equal("Shipment on Friday", service.MessagesById[message.vbid].text);
        }

        /// <summary>Job 7: a new board for a customer, its recipients, and a message read by its
        /// recipient, told back over the WebSocket.</summary>
        [Fact]
        public async Task NewBoard_RecipientsAndMarkRead()
        {
            var alice = ClientHost.Session().Service;
            Assert.True(await alice.AllowedBoardListAsync("kCustomer", "C-3"));
            var type = alice.AllowedBoards.Single(b => b.boardtypeid == "BT-2");
            var board = await alice.InsertBoardAsync(type);
            Assert.Equal(("Credit approval: Deluxe Foods GmbH", "C-3"), (board.description, board.element));
            ClientHost.WaitFor(() => board.Recipients == "Carol White");
            var message = new jsonWsMessage { board_vbid = board.id, text = "Raise to 20.000?" };
            await alice.SendMessageAsync(message);

            var carol = ClientHost.Session("carol", true).Service;
            var socket = (WebSocketService)Mvx.Resolve<IWebSocketService>();
            ClientHost.WaitFor(() => ClientHost.Server.Registered("PROD", "carol") == 1 && socket.State == WebSocketService.ConnectionState.Connected);
            Assert.Contains(carol.NewMessages, m => m.vbid == message.vbid);
            await carol.MarkAsReadAsync(board.id);
            ClientHost.WaitFor(() => carol.NewMessages.All(m => m.vbid != message.vbid));
            Assert.Equal("carol", carol.MessagesById[message.vbid].Reader);
        }

        /// <summary>Job 11: the custom search panels of a class, the class's properties and their
        /// labels, the filter types; a saved panel is listed and a deleted one is gone.</summary>
        [Fact]
        public async Task CustomSearchPanels_ListSaveDelete()
        {
            var service = ClientHost.Session().Service;
            var panels = await service.GetCustomSearchPanelsAsync("kCustomer");
            Assert.Equal("By country", Assert.Single(panels.records).description);
            var root = await service.GetSubPropertiesAsync("kCustomer");
            Assert.Equal(jsonProperty.EPropertyType.@class, root.records.Single(p => p.name == "country").type);
            Assert.Equal(new[] { "code", "description" }, (await service.GetSubPropertiesAsync("kCustomer.country")).records.Select(p => p.name));
            Assert.Equal(new[] { "Country" }, await service.GetSubPropertiesLabelAsync("kCustomer.country.description"));
            Assert.Equal("starts with", (await service.GetFilterTypeListAsync())["2"]);

            var panel = new jsonCustomSearchPanel { id = Guid.NewGuid().ToString(), classname = "kCustomer", description = "By name", customfilter = "", users = new DynamicObject[0], usergroups = new DynamicObject[0],
                properties = new[] { new jsonSearchPanelProperty { name = "Name", property = "name", searchmode = 2, description = "Name" } } };
            await service.InsertCustomSearchPanel(panel);
            Assert.Contains((await service.GetCustomSearchPanelsAsync("kCustomer")).records, p => p.id == panel.id && p.properties.Single().property == "name");
            await service.DeleteCustomSearchPanel(panel);
            Assert.DoesNotContain((await service.GetCustomSearchPanelsAsync("kCustomer")).records, p => p.id == panel.id);
        }

        /// <summary>Job 12: a servicecall answered with a PDF is handed to the file viewer with its name.</summary>
        [Fact]
        public async Task ServiceCall_ReturnsPdf()
        {
            var service = ClientHost.Session().Service;
            var shown = new TaskCompletionSource<(string, string, byte[])>();
            Mvx.RegisterSingleton<IDisplayFile>(new FileRecorder(shown));
            Assert.Null(await service.ServiceCallAsync("printview", "name(\"vCustomer\") query(\"acme\") "));
            var (name, extension, bytes) = await shown.Task;
            Assert.Equal(("vCustomer.pdf", "pdf"), (name, extension));
            var text = Encoding.Latin1.GetString(bytes);
            Assert.StartsWith("%PDF-1.4", text);
            Assert.Contains("(ACME | ACME Corp.", text);
            Assert.EndsWith("%%EOF\n", text);
        }

        /// <summary>Job 13: an uploaded file is served back at the URL the server answers.</summary>
        [Fact]
        public async Task Upload_IsServedAtReturnedUrl()
        {
            var service = ClientHost.Session().Service;
            var content = Encoding.UTF8.GetBytes("contract text");
            var upload = await service.UploadFileAsync("contract.txt", new MemoryStream(content), null);
            using var http = new HttpClient();
            Assert.Equal(content, await http.GetByteArrayAsync(upload.url));
        }

        /// <summary>Job 15: after logout the session's token is refused.</summary>
        [Fact]
        public async Task Logout_EndsTheSession()
        {
            var service = ClientHost.Session().Service;
            Assert.True(await service.BoardListAsync());
            service.LogoutAsync();
            Exception refused = null;
            ClientHost.WaitFor(() => (refused = Record.ExceptionAsync(() => service.BoardListAsync()).Result) != null);
            Assert.Equal("Unauthorized", refused.Message);
        }

        static DynamicObject Scope(DynamicObject current)
        {
            var function = new DynamicObject { { "current", current }, { "saved", null }, { "customers", null } };
            return new DynamicObject { Owner = function };
        }

        class FileRecorder : IDisplayFile
        {
            readonly TaskCompletionSource<(string, string, byte[])> _shown;
            public FileRecorder(TaskCompletionSource<(string, string, byte[])> shown) => _shown = shown;

            public async Task ShowAsync(string file_name, string extension, Stream file_stream)
            {
                var bytes = new MemoryStream();
                await file_stream.CopyToAsync(bytes);
                _shown.TrySetResult((file_name, extension, bytes.ToArray()));
            }
        }
    }
}
