/*
 * Event data that carries a FunctionAction, fixed at construction, and a Name that starts null and
 * can be set afterwards.
 */
using System;
using Syvatec.Core.Services.DataStore;

namespace Syvatec.Core.Services
{
    public class DynamicArgs:EventArgs
    {
        public DynamicArgs(FunctionAction action)
        {
            Action=action;
            Name=null;
        }

        public FunctionAction Action
        {get; private set;}

        public string Name
        {
            set;
            get;
        }
    }
}
