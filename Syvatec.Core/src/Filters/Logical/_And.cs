/*
 * Returns true only when every child evaluates to true, stopping at the first false; with one
 * child, that child's result passes through unchanged.
 */
using System;
using System.Collections.Generic;


namespace Syvatec.Core.Filters.Logical
{
    internal class _And : _LogicalBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            // Any exception, such as a child result that is not a bool, becomes null.
            try
            {
                if (array != null && array.Count > 1)
                {
                    foreach (IBase item in array)
                    {
                        if (!(bool)item.Eval(viewModel, parent))
                            return false;
                    }
                    return true;
                }
                else
                    return value.Eval(viewModel, parent);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
