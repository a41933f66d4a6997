/*
 * Holds the state of one function run: an Id, a stack of jsonFunction entries over a fallback root
 * function, a stack of DynamicCollector instances and a stack of breadcrumb labels. Setting a
 * non-empty Id pushes a fresh collector, and CurrentCollector prefers NativeCollector over the top
 * of that stack. Dispose(true) clears the view model, disposes the stacked functions, the root
 * function and the remaining collectors, then drops most references.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross;
using MvvmCross.Logging;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Services.DataStore
{
    public class FunctionAction : IDisposable
    {
        private Guid? _id;

        public Guid? Id
        {
            get => _id;
            // Each assignment of a non-null, non-empty Guid pushes a new collector before the
            // value is stored, even when the same Guid is assigned again; null and Guid.Empty are
            // only stored.
            set
            {
                if (value != null && value != Guid.Empty)
                {
                    PushCollector();
                }

                _id = value;
            }
        }
        public jsonMenu Menu { get; set; }
        public ApplicationItem Application { get; set; }
        public DynamicViewModel ViewModel { get; set; }
        public DynamicCollector NativeCollector { get; set; }
        /// <summary>
        /// A set NativeCollector hides the pushed stack; otherwise the most recently pushed
        /// collector is returned, or null when none is left.
        /// </summary>
        public DynamicCollector CurrentCollector
        {
            get
            {
                if (NativeCollector != null)
                {
                    return NativeCollector;
                }
                
                if (_dynamicCollector.Count == 0)
                {
                    return null;
                }

                return _dynamicCollector.Peek();
            }
        }
        public void PushCollector()
        {
            _dynamicCollector.Push(new DynamicCollector());
        }
        public void PopCollector()
        {
            // Stack.Pop throws on an empty stack, and the removed collector is disposed, so
            // callers must not keep a reference to it.
            _dynamicCollector.Pop().Dispose();
        }
        /// <summary>
        /// While FunctionsStack has entries, its top wins; the setter only writes the fallback,
        /// which shows again once the stack is emptied.
        /// </summary>
        public jsonFunction Functions { 
            get
            {
                if (FunctionsStack.Count > 0)
                {
                    return FunctionsStack.Peek();
                }
                else
                {
                    return _functions;
                }
            }
            set
            {
                _functions = value;
            }
        }

        public FunctionItem FunctionItem { get; set; }
        public Stack<jsonFunction> FunctionsStack { get; private set; } = new Stack<jsonFunction>();
        private Stack<DynamicCollector> _dynamicCollector = new Stack<DynamicCollector>();
        public Stack<string> BreadCrumbStack { get; private set; } = new Stack<string>();

        public string BreadCrumb
        {
            get
            {
                // Fewer than two non-empty labels give no breadcrumb at all.
                if (BreadCrumbStack.Count((i) => !string.IsNullOrEmpty(i)) <= 1)
                {
                    return null;
                }
                // A Stack enumerates newest first, so Skip(1) drops the most recent entry and
                // Reverse restores push order: pushing "A", "B", "C" yields "A§B".
                return string.Join("§", BreadCrumbStack.Skip(1).Where((i) => !string.IsNullOrEmpty(i)).Reverse());
            }
        }

        private jsonFunction _functions;

        #region IDisposable Support
        private bool disposed = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    ViewModel.Clear();

                    // Stacked functions are disposed one by one, then the fallback _functions,
                    // then any collectors still pushed.
                    while (FunctionsStack.Count > 0)
                    {
                        FunctionsStack.Pop().Dispose();
                    }
                    FunctionsStack.Clear();
                    BreadCrumbStack.Clear();
                    _functions?.Dispose();
                    while (_dynamicCollector.Count > 0)
                    {
                        _dynamicCollector.Pop().Dispose();
                    }
                }

                _dynamicCollector = null;

                // Assigning null does not push a collector, which matters because
                // _dynamicCollector is already null at this point.
                Id = null;
                Menu = null;
                Application = null;
                ViewModel = null;
                _functions = null;
                FunctionItem = null;
                FunctionsStack = null;
                BreadCrumbStack = null;
                disposed = true;
            }
        }

        ~FunctionAction()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
            Dispose(false);
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
