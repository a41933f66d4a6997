// Message boards, notification messages, the web message dialog and board attachments, run
// through the start as a user would. Each test has a server of its own: reading and writing messages changes the
// unread state the others start from.
using System;
using System.IO;
using System.Linq;
using AndroidHost;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Syvatec.Droid.Tests
{
    public sealed partial class AppTests
    {
        /// <summary>Alice (PROD) on a fresh server, on her notification list.</summary>
        string AliceOnTheNotifications(WebApplication server)
        {
            // Logs in against the given server, not the shared one, so the unread state is that
            // server's own; the wait holds the tap back until the badge shows one unread
            // notification.
            LogIn("alice", Authority(server));
            return Do("wait app_badge \"1\" 5", "tap app_badge");
        }

        /// <summary>Alice on the chat of "Customer discussion: ACME Corp." through her notification.</summary>
        string AliceOnTheAcmeBoard(WebApplication server)
        {
            AliceOnTheNotifications(server);
            // The first notification row leads to the ACME discussion board, as the notification
            // tests check.
            return Do("row idNotifyMessageList 0");
        }

        /// <summary>
        /// Polls up to 50 times, 100 ms apart, calling screen each time so the current screen is
        /// read; the text also matches the edited "(Friday)" message, so it is true only once no
        /// version of the message shows.
        /// </summary>
        static bool Gone(Func<string> screen)
        {
            for (int i = 0; i < 50 && screen().Contains("Shipment is late"); i++) System.Threading.Thread.Sleep(100);
            return !screen().Contains("Shipment is late");
        }

        /// <summary>Runs <paramref name="run"/> with bob logged in, in a second session on the same server.</summary>
        static void AsBob(WebApplication server, Action<Host, Func<string, string>> run)
        {
            // A folder of its own keeps the second session's stored data apart from the main
            // host's _data.
            var dir = Path.Combine(Path.GetTempPath(), "syvatec-droid-" + Guid.NewGuid().ToString("N"));
            var bob = new Host(dir);
            try
            {
                // Checks the same way as Do: any reply line starting with "! " fails the test; the
                // leading "\n" lets the first line match too.
                string B(string input) { var s = bob.Send(input); Assert.False(("\n" + s).Contains("\n! "), $"bob: {input} gave:\n{s}"); return s; }
                bob.Start();
                // The same steps as LogIn but without picking the environment or waiting for the
                // app list.
                foreach (var i in LogInSteps(Authority(server), "bob")) B(i);
                // run gets the host, for reading its screen later, and the checking sender.
                run(bob, B);
            }
            finally { bob.Dispose(); try { Directory.Delete(dir, true); } catch (IOException) { } }
        }

        [Fact]
        public void Board_SendEditDelete_ArePushedToAnotherSession()
        {
            // A server of its own, because the messages sent below change the unread state other
            // tests start from.
            using var server = StartServer();
            // The first user is on the board before the second session logs in.
            AliceOnTheAcmeBoard(server);
            AsBob(server, BobSeesAlice);
        }

        void BobSeesAlice(Host bob, Func<string, string> B)
        {
            // The second session starts with two unread notifications; the wait makes sure both
            // arrived before the list is opened.
            B("wait app_badge \"2\" 5"); B("tap app_badge");
            // The notification with the HTML text leads this session to the same board.
            Has("toolbar_chat \"Customer discussion: ACME Corp.\"", B("tap <b>Approved</b> up to 50.000."));

            // Do acts in the first session and B in the second, so each check confirms a push to
            // the other side.
            var s = Do("type layout_chat_message_text Shipment is late", "tap layout_chat_send", "wait Shipment is late 5");
            // The trailing " |" ends the match at the cell, so it does not also match the edited
            // "(Friday)" text later.
            Has("Shipment is late |", s);
            Has("Shipment is late |", B("wait Shipment is late 5"));

            Has("-- menu: \"Edit\", \"Delete\"", Do("long Shipment is late"));
            // Edit puts the message's text back into the input field.
            Has("layout_chat_message_text \"Shipment is late\"", Do("dialog Edit"));
            Do("type layout_chat_message_text Shipment is late (Friday)", "tap layout_chat_send", "wait (Friday) 5");
            s = B("wait (Friday) 5");
            Has("Shipment is late (Friday) |", s);
            // The old text, ended by " |", is gone, so the edit replaced the message instead of
            // adding one.
            HasNot("Shipment is late |", s);

            Do("long Shipment is late (Friday)", "dialog Delete");
            // Method groups are passed so Gone re-reads each screen on every poll.
            Assert.True(Gone(bob.Screen), "bob still sees the deleted message:\n" + bob.Screen());
            Assert.True(Gone(_host.Screen), "alice still sees the deleted message:\n" + _host.Screen());
        }

        [Fact]
        public void Notifications_ListJumpsToTheBoard()
        {
            using var server = StartServer();
            var s = AliceOnTheNotifications(server);
            Has("[0] ACME asked for a higher credit limit.", s);
            s = Do("row idNotifyMessageList 0");
            Has("toolbar_chat \"Customer discussion: ACME Corp.\"", s);
            // Opening the board marks the notification read: the chat reports one unread message
            // and the badge drops to zero.
            Has("1 unread message", s);
            Has("app_badge \"0\"", s);
        }

        [Fact]
        public void Notifications_EraseAll_ClosesTheList()
        {
            using var server = StartServer();
            AliceOnTheNotifications(server);
            var s = Do("tap notify_erase");
            // Erasing every notification closes the list and clears the badge.
            HasNot("idNotifyMessageList", s);
            Has("app_badge \"0\"", s);
        }

        [Fact]
        public void HtmlMessage_OpensTheWebMessageDialog()
        {
            using var server = StartServer();
            AliceOnTheAcmeBoard(server);
            var s = Do("tap <b>Approved</b> up to 50.000.");
            Has("-- dialog", s);
            // The web dialog shows the message text without its markup.
            Has("WebViewEx web \"Approved up to 50.000.\"", s);
        }

        [Fact]
        public void Board_PictureAttachment_ShowsInTheChatAndTheGallery()
        {
            using var server = StartServer();
            AliceOnTheAcmeBoard(server);
            var png = Path.Combine(_data, "shot.png");
            // The file is written under _data so its path can answer the picker dialog.
            File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            Has("Gallery", Do("tap layout_chat_attachment"));
            // Gallery asks another app for content; the next step answers it with the file's path.
            Has("request for another app: android.intent.action.GET_CONTENT", Do("dialog Gallery"));
            var s = Do("dialog " + png);
            Has("layout_chat_listView (5 rows)", s);
            s = Do("tap layout_chat_gallery");
            // The gallery lists the one picture just sent.
            Has("image_gallery_grid (1 rows)", s);
            s = Do("row image_gallery_grid 0");
            // Opening the picture hands it to a viewer by type.
            Has("android.intent.action.VIEW image/png", s);
            Has("/shot.png", s);
            // Back leaves the viewer, closes the drawer (open since the login), then the gallery.
            Has("toolbar_chat \"Customer discussion: ACME Corp.\"", Do("back", "back", "back"));

            // A send the server refuses (alice was taken off the board meanwhile) is told, and the app is not left busy.
            server.Services.GetRequiredService<SyvatecServer.Server>().Store.EnvOf("PROD").Boards.Single(b => (string)b["id"] == "B-2")["recipients"] = new JsonArray("bob");
            // The store's board B-2 now lists only the second user as recipient, so the server
            // refuses this send.
            s = Do("tap layout_chat_attachment", "dialog Gallery", "dialog " + png);
            Has("-- dialog \"Exception\": Unknown board 'B-2'", s);
            // The busy indicator is gone after the refusal.
            HasNot("syvatec_busy", s);
        }

        [Fact]
        public void NewBoard_FirstMessageIsSentToIt()
        {
            using var server = StartServer();
            LogIn("alice", Authority(server));
            Do("tap CRM", "tap Master data", "tap Customers", "wait ACME Corp.", "tap Open", "wait toolbar \"Customer\" 5", "menu Board");
            Do("menu home Customer discussion: ACME Corp.", "row board_spinner 1");
            // The second row of the board list opens the credit approval board, which has no
            // messages yet.
            var s = Do("row layout_board_listView 1");
            Has("toolbar_chat \"Credit approval: ACME Corp.\"", s);
            Has("layout_chat_listView (0 rows)", s);
            s = Do("type layout_chat_message_text Please approve", "tap layout_chat_send", "wait Please approve 5");
            // The "] " prefix ties the message to the start of a row.
            Has("] Please approve |", s);
        }
    }
}
