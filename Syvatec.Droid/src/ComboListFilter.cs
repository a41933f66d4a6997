/*
 * Provides a text field that filters a ComboListAdapter as the user types and shows or hides a
 * separate FilterResult view holding the matches. Each text change passes the text to the
 * adapter's PartialText and makes FilterResult visible, while DropDownEvent toggles FilterResult.
 * SetMyText places a chosen entry's code in either Prefix or Suffix, depending on
 * SuffixFieldFixed, and puts its value in Search.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace Syvatec.Droid
{
    #region ComboListFilter
    [Register("Syvatec.Droid.ComboListFilter")]
    public class ComboListFilter : EditTextEx
    {
        #region Constructors

        public ComboListFilter(Context context) : base(context)
        {
            Init();
        }

        public ComboListFilter(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init();
        }

        #endregion

        #region Methods

        private void Init()
        {
            DropdownIcon = Context.GetString(Resource.String.material_design_icons_menu_down);
            ShowSoftInputOnFocus = true;
            SetSelectAllOnFocus(true);
        }

        #endregion

        #region Properties
        private bool disposed;
        private string[] _currentDisplayFields;

        public ComboListAdapter Adapter { get; set; }
        public View FilterResult { get; set; }

        /// <summary>
        /// The disposed flag makes repeat calls skip this class's cleanup but still forward to the
        /// base each time. The adapter is disposed only on the explicit path, never from the
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Adapter?.Dispose();
                }

                FilterResult = null;
                SearchField = null;
                SearchMode = null;
                Adapter = null;
                _currentDisplayFields = null;

                disposed = true;
            }
            base.Dispose(disposing);
        }

        ~ComboListFilter()
        {
            Dispose(false);
        }

        /// <summary>
        /// When opening, the current Text is pushed to the adapter first so the list shows matches
        /// for what is already typed.
        /// </summary>
        public override void DropDownEvent(object sender, System.EventArgs e)
        {
            if (FilterResult.Visibility == ViewStates.Gone)
            {
                if (Adapter != null)
                    Adapter.PartialText = Text;

                FilterResult.Visibility = ViewStates.Visible;
            }
            else FilterResult.Visibility = ViewStates.Gone;
        }

        public string[] CurrentDisplayFields
        {
            get { return _currentDisplayFields; }
            set
            {
                _currentDisplayFields = value;

                // A new set of display fields empties Prefix, Suffix and Search, then asks the
                // adapter to rebind its rows.
                SetMyText(string.Empty, string.Empty, string.Empty);

                Adapter?.NotifyDataSetChanged();
            }
        }

        public bool SuffixFieldFixed { get; set; }
        public string SearchField { get; set; }
        public string SearchMode { get; set; }

        #endregion

        protected override void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
            base.OnTextChanged(text, start, lengthBefore, lengthAfter);

            // Returns before FilterResult is used while no adapter is assigned, which also covers
            // text changes raised before Adapter is set.
            if (Adapter == null)
                return;

            // Any edit clears Search, and the raw text becomes the adapter's filter.
            Search = string.Empty;

            Adapter.PartialText = text.ToString();

            FilterResult.Visibility = ViewStates.Visible;
        }

        public void Clear()
        {
            Text = string.Empty;
            Prefix = string.Empty;
            Suffix = string.Empty;
            FilterResult.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// The code goes to Prefix, or to Suffix when SuffixFieldFixed is set, and the other is
        /// emptied. The caret is placed at search.Length, e.g. search "ab" puts it at offset 2.
        /// </summary>
        public void SetMyText(string search, string value, string code)
        {
            if (!SuffixFieldFixed)
            {
                Prefix = code;
                Suffix = string.Empty;
            }
            else
            {
                Prefix = string.Empty;
                Suffix = code;
            }

            Search = value;
            SetSelection(search.Length, search.Length);
        }
    }
    #endregion
}
