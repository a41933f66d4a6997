// Direct chat with a user (Administration → Users → Chat), run through the start as a user would: alice writes,
// bob sees it in a second session on the same server.
using Xunit;

namespace Syvatec.Droid.Tests
{
    public sealed partial class AppTests
    {
        [Fact]
        public void DirectChat_FromUsers_ReachesTheOtherUser()
        {
            using var server = StartServer();
            LogIn("alice", Authority(server));
            Do("tap Administration", "tap Users", "wait carol 5", "type Search bob", "wait (1 rows) 5", "tap Chat");
            Has("toolbar_chat \"Direct chat: Bob Brown\"", Do("wait Direct chat 5"));
            Do("type layout_chat_message_text Hi Bob", "tap layout_chat_send", "wait Hi Bob | 5");
            AsBob(server, (bob, B) =>
            {
                B("wait app_badge \"3\" 5"); B("tap app_badge");
                Has("toolbar_chat \"Direct chat: Bob Brown\"", B("tap Hi Bob"));
                Do("type layout_chat_message_text Are you there?", "tap layout_chat_send");
                Has("Are you there? |", B("wait Are you there? 5"));
            });
        }
    }
}
