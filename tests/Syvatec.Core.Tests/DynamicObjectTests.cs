using System.Collections.Concurrent;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Converters;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;
using Xunit;

namespace Syvatec.Core.Tests
{
    public class DynamicObjectTests
    {
        class Row { public string Name { get; set; } }

        static DynamicObject Scope() => new DynamicObject { { "amount", 12 }, { "count", 4 }, { "flag", true }, { "name", "ACME Ltd" }, { "list", new object[] { "a", "b" } } };

        [Theory]
        [InlineData(@"{""&amount"": {""$gt"": 10}}", true)]
        [InlineData(@"{""&amount"": {""$gt"": 10, ""$lt"": 11}}", false)]
        [InlineData(@"{""&amount"": {""$in"": [12, 13]}, ""&count"": {""$in"": [4]}}", true)]
        [InlineData(@"{""$and"": [{""&amount"": {""$lt"": 20}}, {""&name"": {""$regex"": ""^acme"", ""$ne"": ""x""}}]}", false)]
        [InlineData(@"{""&name"": {""$in"": [""/Ltd$/"", ""Other""]}}", true)]
        [InlineData(@"{""$add"": [""&amount"", 3]}", 15.0)]
        [InlineData(@"{""$subtract"": [""&amount"", ""2.5""]}", 9.5)]
        [InlineData(@"{""$round"": [2.345, 2]}", 2.35)]
        [InlineData(@"{""$max"": [3, ""&amount"", 7]}", 12.0)]
        [InlineData(@"{""$inc"": ""&count""}", 5)]
        [InlineData(@"{""$last"": ""&list""}", "b")]
        [InlineData(@"{""$switch"": [{""$eval"": ""&missing""}, ""one"", {""$eval"": ""&flag""}, ""two"", ""none""]}", "two")]
        [InlineData(@"{""$placeholder"": [""&missing"", ""-""]}", "-")]
        [InlineData(@"{""$cond"": [{""&amount"": {""$lte"": 12}}, ""low"", ""high""]}", "low")]
        [InlineData(@"{""&amount"": {""$not"": {""$gt"": 20}}}", true)]
        public void Filter_EvaluatesAgainstTheViewModel(string expression, object expected)
        {
            Assert.Equal(expected, new SyvatecFilter<object>(expression, Scope()).Value);
        }

        /// <summary>
        /// Pointers read and write through to the object they point at, also into nested objects
        /// and array slots, a pointer to a name that does not exist yet is bound once it is added, and a pointer
        /// into a reference follows it when the reference is pointed elsewhere. A plain object's
        /// empty property in an array slot reads as null and can be written.
        /// </summary>
        [Fact]
        public void References_FollowTheirSource()
        {
            TestHost.Start();
            var function = Scope();
            var form = new DynamicObject { Owner = function };
            function["items:1"] = 5;
            Assert.Equal(5, function["items:1"]);
            function.Add("customer", new DynamicObject { { "city", "Bern" } });

            form.AddPointerOf("total", "amount");
            form.AddPointerOf("city", "customer.city");
            form.AddPointerOf("second", "items:1");
            form.AddPointerOf("later", "late");
            Assert.Equal((12, "Bern", (object)5), (form["total"], form["city"], form["second"]));

            form["total"] = 20;
            function["customer.city"] = "Basel";
            function["items:1"] = 6;
            Assert.Equal((20, "Basel", (object)6), (function["amount"], form["city"], form["second"]));

            form.Add("late", 7);
            TestHost.WaitFor(() => Equals(form["later"], 7));
            form["late"] = 8;
            Assert.Equal(8, form["later"]);

            form.Add("cust", new DynamicObject { { "city", "Bern" } });
            form.AddPointerOf("custcity", "cust.city");
            function.Add("fcust", new DynamicObject { { "city", "Basel" } });
            form.AddPointerOf("cust", "fcust");
            function["fcust.city"] = "Zug";
            Assert.Equal("Zug", form["custcity"]);

            function.Add("rows", new object[] { new Row() });
            Assert.Null(function["rows:0.Name"]);
            function["rows:0.Name"] = "first";
            Assert.Equal("first", function["rows:0.Name"]);
        }

        /// <summary>
        /// setvar writes into the scope it names: action, function (Owner), app or global; a
        /// reference is read from the action's chain and copied, "this" as a copy of the action
        /// that keeps its sender, and a model creates or resets the variable with the given defaults.
        /// A setvar read from the server keeps its fields when its value, an object, comes first.
        /// </summary>
        [Fact]
        public async Task Setvar_WritesIntoItsScope()
        {
            TestHost.Start();
            var service = (SyvatecService)Mvx.Resolve<ISyvatecService>();
            var app = new DynamicObject { Owner = App.ViewModel };
            var function = new DynamicObject { Owner = app };
            var action = new DynamicObject { Owner = function };
            function.Add("customer", new DynamicObject { { "code", "C-1" } });

            await new jsonSetvar { name = "copy", value = "&customer", scope = jsonSetvar.ESetVarScope.app }.Engage(service, action);
            await new jsonSetvar { name = "done", value = "true", scope = jsonSetvar.ESetVarScope.global }.Engage(service, action);
            await new jsonSetvar { name = "local", value = 3, scope = jsonSetvar.ESetVarScope.action }.Engage(service, action);

            Assert.Equal("C-1", app["copy.code"]);
            Assert.NotSame(function["customer"], app["copy"]);
            Assert.Equal(true, App.ViewModel["done"]);
            Assert.Equal(3, action["local"]);
            Assert.False(function.ContainsKey("local"));

            var sender = new DynamicObject { { "code", "S-1" } };
            action.Sender = sender;
            await new jsonSetvar { name = "&self", value = "this", scope = jsonSetvar.ESetVarScope.function }.Engage(service, action);
            var self = Assert.IsType<DynamicObject>(function["self"]);
            Assert.Equal((3, typeof(int)), (self["local"], self.GetType("local")));
            Assert.False(sender.IsDisposed);
            Assert.Same(sender, self.Sender);

            var countryModel = new jsonModel { Name = "country", definitions = new ConcurrentDictionary<string, jsonModeldef>() };
            countryModel.definitions["code"] = new jsonModeldef { Name = "code", primitive = jsonModelviewProp.EModelviewPropPrimitive.@string };
            var definition = new jsonFunction { model = new ConcurrentDictionary<string, jsonModel>() };
            definition.model["country"] = countryModel;
            await new jsonSetvar { name = "country", model = "country", value = new DynamicObject { { "code", "CH" } } }.Engage(service, action, definition);
            await new jsonSetvar { name = "country", model = "country", value = new DynamicObject { { "code", "DE" } } }.Engage(service, action, definition);
            Assert.Equal(("DE", "C-1"), (function["country.code"], function["customer.code"]));
            Assert.False(function.ContainsKey("code"));

            var serializer = new JsonSerializer();
            serializer.Converters.Add(new JsonInterfaceConverter<IRestInterface>("jsonSetvar"));
            var read = JObject.Parse(@"{""value"": {""code"": ""C-2""}, ""name"": ""read"", ""scope"": ""app""}").ToObject<jsonSetvar>(serializer);
            Assert.Equal(("read", jsonSetvar.ESetVarScope.app), (read.name, read.scope));
        }

        /// <summary>
        /// An action's parameters take the values of the references they name, each whole name
        /// on its own, also where one name begins another.
        /// </summary>
        [Fact]
        public void Parse_PutsTheReferencedValuesIntoTheParameters()
        {
            TestHost.Start();
            var service = (SyvatecService)Mvx.Resolve<ISyvatecService>();
            var record = new DynamicObject { { "code", "C-1" }, { "codename", "Acme" } };
            Assert.Equal("code(C-1) name(Acme)", service.Parse("code(&code) name(&codename)", record));
        }
    }
}
