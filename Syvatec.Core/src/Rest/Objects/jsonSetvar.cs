using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    /// <summary>
    /// Statement that sets the variable name in the scope chosen by scope to value: a literal, a
    /// "&amp;reference" (copied), "this", "null", "true" or "false". With model the variable is
    /// created as an empty object of that model instead, taking value's entries as defaults.
    /// </summary>
    [JsonObject("setvar")]
    public class jsonSetvar : IRestStatement, IRestInterface
    {
        /// <summary>
        /// Scopes from the innermost: the action's own variables, the function's, the
        /// application's and the global ones; objectmodel writes into the function scope.
        /// </summary>
        public enum ESetVarScope
        {
            action,
            function,
            app,
            global,
            objectmodel
        }

        public string name { get; set; }
        public object value { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ESetVarScope scope { get; set; } = ESetVarScope.function;
        public string model { get; set; }

        public Task Engage(SyvatecService syvatecService, DynamicObject viewModel, jsonFunction function = null)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "SetVar");
            App.DebugOutput?.LogRoutine($"{name ?? "null"} value({value ?? "null"}) scope({scope})");
            try
            {
                if (string.IsNullOrEmpty(model))
                    viewModel.Set(value, name, scope);
                else
                {
                    if (function == null)
                        function = syvatecService.ActiveFunction.Functions;
                    viewModel.CreateFromModelWithDefault(name, function.model[model], value as DynamicObject, scope);
                }
            }
            finally
            {
                App.DebugOutput?.EndRoutine();
            }
            return Task.CompletedTask;
        }

        #region IDisposable Support
        private bool disposed = false;

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                    (value as IDisposable)?.Dispose();
                name = null;
                value = null;
                model = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonSetvar()
        {
            Dispose(false);
        }
        #endregion
    }
}
