/*
 * Describes a field by name, component, component reference and family. IDictionaryByName.Name is
 * mapped onto name. InitViewModel and View are empty virtual hooks that derived types can
 * override. Dispose is virtual so subclasses can extend cleanup.
 */
using System;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    public class jsonFamily : IRestField, IDictionaryByName
    {
        #region Local Variables
        bool disposed;
        #endregion

        public string name
        {
            get;
            set;
        }

        /// <summary>
        /// Explicit interface implementation. It is reachable only through an IDictionaryByName
        /// reference, and it reads and writes name.
        /// </summary>
        string IDictionaryByName.Name { get => name; set => name = value; }

        public string component
        {
            get;
            set;
        }

        public string componentref
        {
            get;
            set;
        }


        #region family
        public string family
        {
            get;
            set;
        }
        #endregion


        public virtual void InitViewModel(DynamicObject viewModel)
        {
        }

        public virtual void View(IDynamicView view, object parent, object format)
        {
        }

        /// <summary>
        /// Fills in only a missing component. If component is null or empty, it takes
        /// other.component; otherwise nothing changes. No other field is copied.
        /// </summary>
        public void Clone(jsonFamily other)
        {
            if (String.IsNullOrEmpty(component))
                component = other.component;
        }

        #region DisposeClass

        /// <summary>
        /// Both the explicit and the finalizer paths null the four strings.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                name = null;
                component = null;
                componentref = null;
                family = null;

                disposed = true;
            }
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonFamily()
        {
            Dispose(false);
        }
        #endregion
    }
}
