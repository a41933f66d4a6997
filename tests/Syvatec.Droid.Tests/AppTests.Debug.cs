// Job 17: closing a running function from the Running tab.
using Xunit;

namespace Syvatec.Droid.Tests
{
    public sealed partial class AppTests
    {
        /// <summary>J17: a running function's context menu closes it; the other one keeps working.</summary>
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
