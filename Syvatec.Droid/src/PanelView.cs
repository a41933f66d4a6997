/*
 * Lays out a panel that serves as its own content container, nests under an optional parent panel,
 * and builds its validation context from the parent's list followed by its own.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Views;
using Android.Content;
using Android.Util;
using Syvatec.Core.Interfaces;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid
{
    internal class PanelView : LinearLayoutEx, IContents
    {
        #region Properties
        public IContents ParentPanel { get; set; }
        public ViewGroup Contents => this;
        public int Level { get; set; }
        public List<string> ValidationContext
        {
            // Own entries are appended after the parent's, so contexts accumulate down nested
            // panels: parent ["a"] plus own ["b"] gives ["a","b"]. With no parent, a copy of the
            // own list or an empty list is returned.
            get { return ParentPanel != null ? (_validationContext != null ? ParentPanel.ValidationContext.Concat(_validationContext).ToList() : ParentPanel.ValidationContext) : (_validationContext != null ? _validationContext.ToList() : new List<string>()); }
            set { _validationContext = value; }
        }
        #endregion


        #region Fields
        private List<string> _validationContext;
        #endregion


        #region Constructors
        public PanelView(Context context) : base(context) { }
        #endregion
    }
}
