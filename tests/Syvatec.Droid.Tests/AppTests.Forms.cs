// The server-defined forms of the functions "customers" and "orders", driven through the start.
using System.IO;
using Xunit;

namespace Syvatec.Droid.Tests
{
    public sealed partial class AppTests
    {
        string OpenCustomers()
        {
            LogIn("alice");
            return Do("tap CRM", "tap Master data", "tap Customers", "wait ACME Corp.");
        }

        /// <summary>A new record is checked (required, pattern, range) before the save goes out; saved, the list shows it.</summary>
        [Fact]
        public void Form_NewCustomer_IsValidatedThenSavedIntoTheList()
        {
            OpenCustomers();
            Do("menu New", "tap Details");
            var s = Do("menu Save");
            Has("Toolbar toolbar \"Customer\"", s);
            Has("(hint: Name *) error: \"Required\"", s);
            HasNot("Required, ", s);
            s = Do("type Code t6 x", "type Name Test \"Six\"", "type Credit 2000000", "menu Save");
            Has("error: \"Bad format\"", s);
            Has("error: \"Please enter a number between 0 and 1000000\"", s);
            HasNot("error:", Do("type Code T6", "type Credit 100"));
            s = Do("menu Save");
            Has("Toolbar toolbar \"Customers\"", s);
            Has("Test \"Six\" | 100 | T6", s);
        }

        /// <summary>A row opens its record with every field filled; a change is saved; the sub-function returns to it.</summary>
        [Fact]
        public void Form_OpenRow_ShowsTheRecordAndSavesIt()
        {
            OpenCustomers();
            var s = Do("tap Open", "tap Details");
            Has("EditTextEx \"ACME Corp.\"", s);
            Has("SpinnerView \"Key account\"", s);
            Has("AutoCompleteTextViewEx \"United States\"", s);
            Has("EditTextEx \"Pays on time.\"", s);
            Has("TimePickerView \"08:00\"", s);
            Has("EditTextEx \"1200\"", s);
            Has("SwitchEx [x]", s);
            Has("[0] ACME Corp.", Do("type Notes Pays early", "tap SwitchEx", "menu Save"));
            s = Do("tap Open", "tap Details");
            Has("EditTextEx \"Pays early\"", s);
            Has("SwitchEx [ ]", s);
            Has("ListViewEx (3 rows)", Do("menu Orders"));
            Has("EditTextEx \"Pays early\"", Do("menu Close"));
            Has("Toolbar toolbar \"Customers\"", Do("menu Cancel"));
            Has("[1] Customers", Do("menu Close"));
        }

        /// <summary>The orders list is paged by the server; scrolling past the first page loads the next one.</summary>
        [Fact]
        public void Form_Orders_LoadsTheNextPage()
        {
            LogIn("alice");
            var s = Do("tap CRM", "tap Sales", "tap Orders", "wait 2024-001");
            Has("ListViewEx (25 rows)", s);
            Has("[19] 2024-020", s);
        }

        /// <summary>The print call returns a PDF, written to a file and handed to a viewer.</summary>
        [Fact]
        public void Form_Print_HandsThePdfToAViewer()
        {
            OpenCustomers();
            var s = Do("menu Print");
            Has("-- request for another app: android.intent.action.VIEW application/pdf ", s);
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(_data, "Documents", "vCustomer.pdf")));
        }

        /// <summary>The file picked for an attachment field is uploaded and the field shows it.</summary>
        [Fact]
        public void Form_Attachment_UploadsThePickedFile()
        {
            var file = Path.Combine(_data, "contract.pdf");
            Directory.CreateDirectory(_data);
            File.WriteAllText(file, "contract");
            OpenCustomers();
            Do("tap Open", "tap Details");
            Has("-- request for another app", Do("tap <f03e>"));
            var s = Do("dialog " + file);
            Has("/files/PROD/", s);
            Has("/contract.pdf\"", s);
        }
    }
}
