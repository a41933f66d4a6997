// Direct chat with a user (Administration → Users → Chat), run through the start as a user would: alice writes,
// bob sees it in a second session on the same server.
using System;
using System.IO;
using AndroidHost;
using Xunit;

namespace Syvatec.Droid.Tests
{
    public sealed partial class AppTests
    {
        [Fact]
        public void DirectChat_FromUsers_ReachesTheOtherUser()
        {
            using var server = BoardServer();
            Do(LogInSteps(server, "alice"));
            Do("dialog PROD", "wait app_list", "tap Administration", "tap Users", "wait carol 5", "type Search bob", "wait (1 rows) 5", "tap Chat");
            Has("toolbar_chat \"Direct chat: Bob Brown\"", Do("wait Direct chat 5"));
            Do("type layout_chat_message_text Hi Bob", "tap layout_chat_send", "wait Hi Bob | 5");

            var dir = Path.Combine(Path.GetTempPath(), "syvatec-droid-" + Guid.NewGuid().ToString("N"));
            var bob = new Host(dir);
            try
            {
                string B(string input) { var s = bob.Send(input); Assert.False(("\n" + s).Contains("\n! "), $"bob: {input} gave:\n{s}"); return s; }
                bob.Start();
                foreach (var i in LogInSteps(server, "bob")) B(i);
                B("wait app_badge \"3\" 5"); B("tap app_badge");
                Has("toolbar_chat \"Direct chat: Bob Brown\"", B("tap Hi Bob"));
                Do("type layout_chat_message_text Are you there?", "tap layout_chat_send");
                Has("Are you there? |", B("wait Are you there? 5"));
            }
            finally { bob.Dispose(); try { Directory.Delete(dir, true); } catch (IOException) { } }
        }
    }
}
