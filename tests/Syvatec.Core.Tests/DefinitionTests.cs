using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Syvatec.Core.Rest.Converters;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;
using Xunit;
using static Syvatec.Core.Rest.Objects.jsonComponent_Command;

namespace Syvatec.Core.Tests
{
    public class DefinitionTests
    {
        const string Function = @"{""success"": true, ""data"": {
  ""name"": ""customers"", ""title"": ""Customers"",
  ""model"": [{""name"": ""customer"", ""definitions"": [{""name"": ""code"", ""primitive"": ""string""}, {""name"": ""address"", ""primitive"": ""object"", ""objectmodel"": ""address""}]}],
  ""viewmodel"": [{""name"": ""vmList"", ""oncreate"": ""load"", ""properties"": [{""name"": ""search"", ""primitive"": ""string""}]}],
  ""components"": [],
  ""view"": [{""component_form"": {""name"": ""frmList"", ""title"": ""Customers"", ""formfields"": [
       {""itemEdit_String"": {""name"": ""search"", ""bind"": ""&search"", ""title"": ""Search"", ""visible"": {""&search"": {""$ne"": ""x""}}}},
       {""objectList"": {""name"": ""list"", ""bind"": ""&list"", ""actions"": [{""component_command"": {""name"": ""open"", ""title"": ""Open"", ""action"": ""open"", ""type"": ""edit"", ""icontype"": ""sparkle"", ""source"": ""row""}}]}},
       {""component_command"": {""name"": ""close"", ""title"": ""Close"", ""action"": ""close"", ""type"": """", ""icontype"": ""close""}}]}}],
  ""controller"": [
    {""action"": {""name"": ""init"", ""statements"": [{""setvar"": {""name"": ""count"", ""value"": ""&_RowCount"", ""scope"": ""app""}}, {""showform"": {""name"": ""main"", ""view"": ""frmList"", ""viewmodel"": ""vmList""}}]}},
    {""action"": {""name"": ""Load"", ""statements"": [{""servicecall"": {""name"": ""customerlist"", ""service"": ""processview"", ""parameters"": {""name"": ""vCustomer"", ""query"": ""&search""}}}]}}]
}}";

        /// <summary>
        /// A function definition is read as RestService reads a reply: fields, forms and statements
        /// get their classes from the wrapper keys, and the named collections are keyed by name.
        /// </summary>
        [Fact]
        public void FunctionDefinition_ReadsViewsAndController()
        {
            TestHost.Start();
            var serializer = new JsonSerializer();
            serializer.Converters.Add(new JsonInterfaceConverter<IRestInterface>(typeof(jsonFunction).Name));
            var root = serializer.Deserialize<jsonRootobject>(new JsonTextReader(new StringReader(Function)));

            var function = Assert.IsType<jsonFunction>(root.data);
            var form = Assert.IsType<jsonComponent_Form>(function.view["FRMLIST"]);
            Assert.Equal("frmList", form.name);
            Assert.Collection(form.formfields,
                f => Assert.Equal("&search", Assert.IsType<jsonItemEdit_String>(f).bind),
                f => Assert.Equal((EActionLinkSource.row, EActionLinkIconType.unknown, EActionLinkType.edit),
                    Assert.IsType<jsonObjectList>(f).actions.Select(a => (a.source, a.icontype, a.type)).Single()),
                f => Assert.Equal((EActionLinkSource.none, EActionLinkIconType.close, EActionLinkType.other),
                    (((jsonComponent_Command)f).source, ((jsonComponent_Command)f).icontype, ((jsonComponent_Command)f).type)));
            Assert.True(((jsonItemEdit_String)form.formfields[0]).visible.IsFilter);

            var init = function.controller["init"].statements;
            var setvar = Assert.IsType<jsonSetvar>(init[0]);
            Assert.Equal(("count", "&_RowCount", jsonSetvar.ESetVarScope.app), (setvar.name, setvar.value, setvar.scope));
            Assert.Equal("frmList", Assert.IsType<jsonShowform>(init[1]).view);
            var call = Assert.IsType<jsonServicecall>(function.controller["load"].statements.Single());
            Assert.Equal("&search", call.parameters["query"]);
            Assert.Equal(jsonModelviewProp.EModelviewPropPrimitive.@object, function.model["customer"].definitions["address"].primitive);
            Assert.Equal("load", function.viewmodel["vmList"].oncreate);
        }
    }
}
