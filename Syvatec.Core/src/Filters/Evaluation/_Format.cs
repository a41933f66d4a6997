using System;
using System.Collections.Generic;
using System.Globalization;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Format : _EvaluationBase
    {
        /// <summary>
        /// [value, format]: a date or number is written with the .NET format string in the current
        /// culture, e.g. [1234.5, "N2"] gives "1,234.50" under an English culture. Without a format,
        /// or for other values, the plain text is returned; null stays null.
        /// </summary>
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var result = value?.Eval(viewModel, parent);
            var format = array.Count > 1 ? array[1].Eval(viewModel, parent) as string : null;
            if (result is IFormattable && !string.IsNullOrEmpty(format))
                return (result as IFormattable).ToString(format, CultureInfo.CurrentCulture);
            return result?.ToString();
        }
    }
}
