// History of a record, trash of a class and custom search panels, driven through the start as a user would.
using System;
using Xunit;

namespace Syvatec.Droid.Tests
{
    public sealed partial class AppTests
    {
        /// <summary>A change made in the form shows in the record's history (also with a range picked up to today);
        /// a deleted record shows in the trash.</summary>
        [Fact]
        public void History_ShowsTheChange_AndTrashTheDeletedRecord()
        {
            OpenCustomers();
            Do("type Search Hispania", "tap Open", "tap Details", "type 5000 7500", "menu Save", "wait Open");
            Has("History - Hispania Textil S.L.", Do("tap History"));
            Has("credit | 5000 | 7500", Do("row history_list 0"));
            Do("tap history_back", "tap history_range_bottom", "type DatePicker " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), "dialog OK");
            var s = Do("type DatePicker " + DateTime.Today.ToString("yyyy-MM-dd"), "dialog OK");
            Has("history_list (1 rows)", s);
            HasNot("No results found", s);
            Do("tap history_close", "tap Open", "menu Delete", "menu Trash");
            Has("name | Hispania Textil S.L.", Do("type action_search Hispania"));
        }

        /// <summary>A new panel is saved and listed (back from a property's level shows the root properties again); run, its
        /// field filters the list; its row's swipe delete removes it.</summary>
        [Fact]
        public void SearchPanels_CreateRunAndDelete()
        {
            OpenCustomers();
            Do("menu Search panels", "tap Add Custom Search Panel", "type cs_description By name", "tap Add property");
            Has("prop_list (12 rows)", Do("tap Country", "tap csp_back"));
            Do("tap Name", "tap csp_save");
            Has("| By name", Do("tap csp_save"));
            var s = Do("tap cs_close", "type Name Veneta Ceramiche S.r.l.");
            Has("ListViewEx (1 rows)", s);
            Has("Veneta Ceramiche", s);
            Has("Are you sure to delete 'By name'?", Do("menu Search panels", "row cs_list 1 swipe_delete"));
            HasNot("By name", Do("dialog Yes"));
        }
    }
}
