using System;
using System.Linq;
using MvvmCross;
using MvvmCross.ViewModels;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.ViewModels;
using Xunit;

namespace Syvatec.Core.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void Repository_KeepsConnectionAndSettingInItsFile()
        {
            var host = TestHost.Start();
            var connections = Mvx.Resolve<IConnectionService>();
            var settings = Mvx.Resolve<ISettingService>();

            var item = new ConnectionItem { Name = "Test", SyvatecHost = "127.0.0.1:5080", UserName = "alice", Password = "secret", RememberPassword = true, LastExecution = DateTime.MinValue };
            connections.Add(item);
            item.AuthToken = "T1";
            item.Update();
            settings.Update("DebugMode", true.ToString());

            var reopened = new Repository(host.DatabasePath);
            var kept = Assert.Single(reopened.Connections);
            Assert.Equal(("Test", "127.0.0.1:5080", "alice", "T1"), (kept.Name, kept.SyvatecHost, kept.UserName, kept.AuthToken));
            Assert.Null(kept.Password);
            Assert.Equal("True", reopened.Settings["DebugMode"].Value);
            Assert.True(settings.GetValue<bool>("DebugMode"));
            Assert.False(settings.GetValue<bool>("DisableBoard"));
        }

        /// <summary>
        /// Job 1: the empty list opens the add screen, the saved connection is listed, the
        /// favourites choice hides it, and a confirmed delete removes it.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task ConnectionList_AddFilterDelete()
        {
            var host = TestHost.Start();
            await Mvx.Resolve<IMvxAppStart>().StartAsync();
            var main = Assert.IsType<MainViewModel>(host.Presenter.Shown.Single());
            main.NavigateTo(0);
            var recent = Assert.IsType<RecentViewModel>(host.Presenter.Shown[1]);

            TestHost.WaitFor(() => host.Presenter.Shown.Count == 3);
            var add = Assert.IsType<AddViewModel>(host.Presenter.Shown[2]);
            add.Name = " Local ";
            add.SyvatecHost = "127.0.0.1:5080";
            add.UserName = "alice";
            add.SaveCommand.Execute(null);

            Assert.Contains(add, host.Presenter.Closed);
            var item = Assert.Single(Mvx.Resolve<IRepository>().Connections);
            Assert.Equal("Local", item.Name);
            var group = Assert.Single(recent.Items);
            Assert.Equal("Never", group.Key);
            Assert.Same(item, Assert.Single(group));

            main.RecentFilter = "Favorites";
            Assert.True(recent.FavoriteFilter);
            Assert.Empty(recent.Items);
            main.RecentFilter = "Recent";

            var dialogs = (IDisplayDialogSource)Mvx.Resolve<IDisplayDialog>();
            string question = null;
            dialogs.DisplayedAlert += (sender, e) => { question = e.Message; e.Bool_Result = e.Accept == "Yes"; return System.Threading.Tasks.Task.CompletedTask; };
            recent.DeleteCommand.Execute(item);
            TestHost.WaitFor(() => recent.Items.Count == 0);
            Assert.Equal("Are you sure to delete 'Local'?", question);
            Assert.Empty(new Repository(host.DatabasePath).Connections);
        }
    }
}
