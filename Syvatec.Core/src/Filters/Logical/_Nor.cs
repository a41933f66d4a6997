/*
 * Returns false as soon as a child is true while the parent's field is not null, and true
 * otherwise; a single child is negated by the same rule.
 */
using System;
using System.Collections.Generic;


namespace Syvatec.Core.Filters.Logical
{
    internal class _Nor : _LogicalBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            // A null parent, a missing child or a child result that is not a bool throws here and
            // becomes null.
            try
            {
                if (array != null && array.Count > 1)
                {
                    foreach (IBase item in array)
                    {
                        if ((bool)item.Eval(viewModel, parent) && !parent.field.IsNull)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                    return (bool)value.Eval(viewModel, parent) && !parent.field.IsNull ? false : true;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
