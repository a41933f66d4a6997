using System.Linq;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.ViewModels;
using Xunit;

namespace Syvatec.Core.Tests
{
    public class FunctionMenuTests
    {
        /// <summary>
        /// Job 5: the application's menu becomes a tree of groups and leaves in the function list;
        /// a started function runs once, whichever menu entry or running entry starts it again.
        /// </summary>
        [Fact]
        public void Menu_ShowsTreeAndRunningFunctions()
        {
            TestHost.Start();
            var service = Mvx.Resolve<ISyvatecService>();
            var list = new FunctionViewModel(service, Mvx.Resolve<IMvxMessenger>(), Mvx.Resolve<IMvxNavigationService>());
            var application = new ApplicationItem(service, Mvx.Resolve<IMvxMessenger>(), Mvx.Resolve<IMvxNavigationService>())
            {
                Title = "CRM",
                Menu = new[]
                {
                    new jsonMenu { title = "Master data", items = new[] { new jsonMenu { title = "Customers", type = "execfunction", datas = "app(crm) name(customers)" } } },
                    new jsonMenu { title = "Orders", type = "execfunction", datas = "app(crm) name(orders)" }
                }
            };
            service.CurrentApplication = application;
            TestHost.WaitFor(() => list.Items?.Count == 2);

            var group = list.Items[0];
            list.SelectCommand.Execute(group);
            Assert.Equal(new[] { ("Master data", 0), ("Customers", 1), ("Orders", 0) }, list.Items.Select(i => (i.Title, i.Level)));
            var customers = list.Items[1];
            Assert.Same(group, customers.Parent);
            Assert.Null(group.Action);

            var action = customers.Action;
            application.AddFunction(ref action);
            var running = action;
            Assert.NotSame(customers.Action, running);
            Assert.Equal((customers.Action.Menu, application, customers), (running.Menu, running.Application, running.FunctionItem));
            application.AddFunction(ref action);
            var again = customers.Action;
            application.AddFunction(ref again);
            Assert.Same(running, action);
            Assert.Same(running, again);
            Assert.Same(running, Assert.Single(service.ActiveFunctions));

            list.ShowAllMenu = false;
            Assert.Same(running, Assert.Single(list.Items).Action);
            list.Filter = "ord";
            Assert.Equal("Orders", Assert.Single(list.Items).Title);
        }
    }
}
