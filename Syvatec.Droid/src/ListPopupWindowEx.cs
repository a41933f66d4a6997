/*
 * Wraps ListPopupWindow so its inner PopupWindow is reachable. Reflection reads the private mPopup
 * field once at construction. The popup gets an elevation and reports whether it sits above its
 * anchor.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang.Reflect;

namespace Syvatec.Droid
{
    public class ListPopupWindowEx : ListPopupWindow
    {
        #region Constructors

        public ListPopupWindowEx(Context context) : base(context, null, 4)
        {
            // The popup is read from ListPopupWindow's private field, so _popup stays null when
            // that field is absent or empty.
            var field = Java.Lang.Class.FromType(typeof(ListPopupWindow)).GetDeclaredField(@"mPopup");
            if (field != null)
            {
                field.Accessible = true;

                Java.Lang.Object o = field.Get(this);

                if (o != null)
                    _popup = (PopupWindow)o;
            }

            _popup.Elevation = context.Resources.GetDimension(Resource.Dimension.elevation_size);
        }

        #endregion

        #region Members

        PopupWindow _popup = null;

        #endregion

        #region Behaviors

        protected override void Dispose(bool disposing)
        {
            _popup = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Reports false once _popup is null, for example after Dispose.
        /// </summary>
        public bool IsAboveAnchor => (_popup != null) && _popup.IsAboveAnchor;
        #endregion
    }
}
