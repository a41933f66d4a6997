// The developer tab's statement trace, and closing a running function from the Running tab.
using Xunit;

namespace Syvatec.Droid.Tests
{
    public sealed partial class AppTests
    {
        /// <summary>With the Dev tab's switch on, the statements each action ran are traced; the trace pauses the form until it
        /// is closed, clears, and is handed to an e-mail app for the debug e-mail.</summary>
        [Fact]
        public void DebugTrace_ShowsTheStatements_PausesAndIsSent()
        {
            Do("back", "menu home", "row right_drawer 1", "tap settings_debug", "type settings_email dev@example.com");
            Do("menu home", "row right_drawer 0", "tap fab_add");
            LogIn("alice");
            var s = Do("tap CRM", "tap Dev", "tap switch_debug", "tap All", "tap Master data", "tap Customers", "wait Debug in pause.");
            Has("Statement | ShowForm | main view(frmList) viewmodel(vmList)", s);
            Has("| Service | ServiceCall | processview query(null) name(\"vCustomer\")", s);
            Has("DebugList (0 rows)", Do("dialog OK", "tap btn_debug_clear"));
            s = Do("tap btn_debug_close", "tap Open", "wait view(frmEdit)", "tap btn_debug_clear", "tap btn_debug_close", "menu Save", "wait CloseForm");
            Has("Statement | ServiceCall | saved ", s);
            Has("| Elasped: ", s);
            s = Do("tap btn_debug_send");
            Has("-- request for another app: android.intent.action.SENDTO mailto:dev@example.com", s);
            Has("name(\"ACME Corp.\")", s.Substring(s.IndexOf("-- request")));
        }

        /// <summary>A running function's context menu closes it; the other one keeps working.</summary>
        [Fact]
        public void RunningTab_Close_ClosesThatFunction()
        {
            OpenCustomers();
            Do("menu home", "tap Sales", "tap Orders", "wait 2024-001", "menu home", "tap Running");
            Has("-- menu: menu_close \"Close\"", Do("long Orders"));
            var s = Do("dialog Close");
            Has("[0] Customers", s);
            HasNot("Orders", s);
            Has("EditTextEx \"ACME Corp.\"", Do("tap Customers", "wait ACME Corp.", "tap Open"));
        }
    }
}
