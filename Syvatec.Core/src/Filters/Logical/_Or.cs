/*
 * Returns true at the first child that evaluates to true and false if none do; one child passes
 * its result through, and any exception becomes null.
 */
using System;
using System.Collections.Generic;


namespace Syvatec.Core.Filters.Logical
{
    internal class _Or : _LogicalBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            try
            {
                // With no children, value is null, so the call below throws and the catch returns
                // null.
                if (array != null && array.Count > 1)
                {
                    foreach (IBase item in array)
                    {
                        if ((bool)item.Eval(viewModel, parent))
                        {
                            return true;
                        }
                    }
                    return false;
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
