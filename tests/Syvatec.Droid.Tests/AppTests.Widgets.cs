// Lookup fields and the search panel's user and group pickers, driven through the start as a user would.
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Syvatec.Droid.Tests
{
    public sealed partial class AppTests
    {
        /// <summary>Part of a country typed drops down the server's matches; the one picked is saved with the record.</summary>
        [Fact]
        public void Lookup_PickedCountry_IsSaved()
        {
            OpenCustomers();
            Do("type Search Nordic", "tap Open");
            Has("[0] Germany", Do("type Country Ger"));
            Has("| NRD | Germany |", Do("dialog Germany", "menu Save", "wait Open"));
            Has("AutoCompleteTextViewEx \"Germany\"", Do("tap Open"));
        }

        /// <summary>Users and user groups typed in part are picked from the server's suggestions; the saved panel keeps them.</summary>
        [Fact]
        public void SearchPanel_UserAndGroupPickers_KeepThePicked()
        {
            OpenCustomers();
            Do("menu New search panel", "type cs_description Mine");
            Has("[0] bob - Bob Brown", Do("type cs_user bo"));
            Has("[0] SALES - Sales", Do("dialog bob - Bob Brown", "type cs_group Sa"));
            Do("dialog SALES - Sales", "tap Add property", "tap Name", "tap csp_save", "tap csp_save", "menu Search panels");
            var s = Do("tap Mine");
            Has("cs_description \"Mine\"", s);
            Has("cs_user \" \"", s);
            Has("cs_group \" \"", s);
            // The chips are drawn, not printed: what the app sent is read from the server.
            var panel = _server.Value.Services.GetRequiredService<SyvatecServer.Server>().Store.EnvOf("PROD").Panels.Single(p => (string)p["description"] == "Mine");
            Assert.Equal(("bob", "G-1"), ((string)panel["users"][0]["code"], (string)panel["usergroups"][0]["id"]));
        }
    }
}
