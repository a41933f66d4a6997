using System.Collections.Generic;
using System.Threading.Tasks;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _ServiceCall : _EvaluationBase
    {
        /// <summary>
        /// [service, parameters]: calls the server service with the parameter text, whose
        /// "&amp;name" references are first replaced from the view model, and gives its reply data.
        /// The call runs on the thread pool, so evaluating on the UI thread cannot deadlock.
        /// </summary>
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var service = value?.Eval(viewModel, parent) as string;
            var parameters = array.Count > 1 ? array[1].Eval(viewModel, parent)?.ToString() ?? string.Empty : string.Empty;
            if (string.IsNullOrEmpty(service) || SyvatecService.Service == null)
                return null;
            if (viewModel is DynamicObject dynamicObject)
                parameters = SyvatecService.Service.Parse(parameters, dynamicObject);
            return Task.Run(() => SyvatecService.Service.ServiceCallAsync(service, parameters)).GetAwaiter().GetResult();
        }
    }
}
