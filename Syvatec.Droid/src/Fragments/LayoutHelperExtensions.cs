/*
 * Android view helpers for sizing, color parsing and applying named styles from the service's
 * ViewFormat. ApplyStyle resolves ISyvatecService through Mvx on its first call and caches it in a
 * static field shared by every later call. For a matched style whose icon starts with "#x", it
 * builds an overlay inside the view: a RelativeLayout holding an icon, a centred label and a
 * hidden circular image, linked through Tag wrappers. It then sets colour, size, font and
 * alignment on TextViews, or a background on other views. All colour strings go through GetColor.
 */
using System;
using System.Globalization;
using System.Net;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Droid.Utils;
using IvCallBack = Android.Views.IViewTreeObserverOnGlobalLayoutListener;

namespace Syvatec.Droid.Fragments
{
    public static class LayoutHelperExtensions
    {
        /// <summary>
        /// Filled lazily on the first ApplyStyle call and reused afterwards; it is never reset.
        /// </summary>
        static ISyvatecService _syvatecService;

        /// <summary>
        /// Looks up a dimension by name in the platform "android" package. An unknown name gives an
        /// id of 0, and the method then returns 0 pixels.
        /// </summary>
        public static int GetResourceDimen(string dim)
        {
            int pixelSize = 0;

            int resId = global::Android.Content.Res.Resources.System.GetIdentifier(dim, "dimen", "android");
            if (resId > 0)
                pixelSize = global::Android.Content.Res.Resources.System.GetDimensionPixelSize(resId);

            return pixelSize;
        }

        /// <summary>
        /// Takes the default display's height from the current activity and subtracts the status
        /// bar and navigation bar heights. For example, 1920 - 63 - 126 = 1731 pixels.
        /// </summary>
        public static int GetVisibleHeight(this DynamicFragment view)
        {
            var displaySize = new Point();

            var display = SyvatecActivity.Activity?.WindowManager.DefaultDisplay;

            display.GetSize(displaySize);

            int height = displaySize.Y;

            height -= GetResourceDimen("status_bar_height");
            height -= GetResourceDimen("navigation_bar_height");

            return height;
        }

        public static int DipsToPixels(this View view, float dip)
        {
            // ApplyDimension scales by the display density. For example, 24 dip at density 2.0
            // gives 48.0, rounded to 48 pixels.
            return (int)Math.Round(TypedValue.ApplyDimension(ComplexUnitType.Dip, dip, view.Resources.DisplayMetrics));
        }

        /// <summary>
        /// The attribute is resolved through the theme to a resource id and loaded as a drawable
        /// from the application context. It must load as a ColorDrawable, or the cast throws.
        /// </summary>
        public static Color GetColorFromAttribute(this Context Context, int id)
        {
            var outValue = new TypedValue();
            Context.Theme?.ResolveAttribute(id, outValue, true);

            return ((ColorDrawable)global::Android.App.Application.Context.GetDrawable(outValue.ResourceId)).Color;
        }

        public static Color GetColor(string color)
        {
            // The hex digits are parsed as a raw bit pattern without the '#'. "#FF0000" becomes
            // 0x00FF0000 with alpha 0, which is raised to 192 to give translucent red. "#80FF0000"
            // keeps alpha 0x80. An explicit "#00" alpha is also raised to 192.
            if (color.StartsWith("#"))
            {
                int colorVal = Int32.Parse(color.Replace("#", ""), NumberStyles.AllowHexSpecifier);
                int alpha = Color.GetAlphaComponent(colorVal);
                int red = Color.GetRedComponent(colorVal);
                int green = Color.GetGreenComponent(colorVal);
                int blue = Color.GetBlueComponent(colorVal);

                if (alpha == 0)
                    alpha = 192;

                return Color.Argb(alpha, red, green, blue);
            }

            // Strings without '#', such as colour names, are left to Color.ParseColor, which
            // throws on input it does not recognise.
            return Color.ParseColor(color);
        }

        public static void ApplyStyle(this View view, string style)
        {
            if (_syvatecService == null)
                _syvatecService = Mvx.Resolve<ISyvatecService>();

            var styleInfo = _syvatecService.ViewFormat;

            // A null, empty or unknown style name leaves the view untouched.
            if (!string.IsNullOrEmpty(style) && styleInfo.styles.ContainsKey(style))
            {
                var item = styleInfo.styles[style];

                // The icon value is wrapped as an HTML character reference and decoded into one
                // character. For example, "#xf007" becomes "&#xf007;" and then the character
                // U+F007.
                if (!string.IsNullOrEmpty(item.icon) && item.icon.StartsWith("#x"))
                {
                    // The overlay is item.size dips wide and matches the parent's height. The view
                    // must be a ViewGroup: otherwise the cast gives null and AddView throws.
                    var rel = new RelativeLayout(view.Context)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(view.DipsToPixels(item.size), LinearLayout.LayoutParams.MatchParent)
                    };

                    (view as ViewGroup).AddView(rel);

                    // Fills the overlay and is centred vertically. Colour and size below apply
                    // only when the style sets them.
                    var icon = new TextAwesome(view.Context)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent)
                        {
                            Gravity = GravityFlags.CenterVertical
                        },
                        Text = WebUtility.HtmlDecode($"&{item.icon};"),
                    };

                    if (!string.IsNullOrEmpty(item.color))
                    {
                        icon.SetTextColor(GetColor(item.color));
                    }

                    if (item.size != 0)
                    {
                        icon.SetTextSize(ComplexUnitType.Sp, item.size);
                    }

                    rel.AddView(icon);

                    // Label centred over the icon, drawn in the theme's inverse foreground colour
                    // at 16 sp with font padding removed, so it sits centred.
                    var text = new TextView(view.Context)
                    {
                        LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent)
                        {
                            AlignWithParent = true
                        }
                    };

                    (text.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.CenterHorizontal);
                    (text.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.CenterInParent);
                    (text.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.CenterVertical);

                    text.SetIncludeFontPadding(false);
                    text.SetTextColor(GetColorFromAttribute(view.Context, Android.Resource.Attribute.ColorForegroundInverse));
                    text.SetTextSize(ComplexUnitType.Sp, 16);

                    rel.AddView(text);

                    // Circular image that starts invisible and covers the whole overlay, above the
                    // icon and the label.
                    var img = new ImageViewEx(view.Context)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent),
                        IsCircle = true,
                        Visibility = ViewStates.Invisible
                    };

                    rel.AddView(img);

                    // Tag chain: view to overlay, overlay to label, label to image. Each step is
                    // wrapped in JavaWrapper, so code holding the styled view can reach every
                    // overlay piece.
                    text.Tag = new JavaWrapper<ImageViewEx>(img);
                    rel.Tag = new JavaWrapper<TextView>(text);
                    view.Tag = new JavaWrapper<RelativeLayout>(rel);
                }

                if (view is TextView textView)
                {
                    // For text views, the back colour goes on the parent rather than on the text
                    // view itself.
                    if (!string.IsNullOrEmpty(item.backcolor) && view.Parent is View)
                    {
                        (view.Parent as View).SetBackgroundColor(GetColor(item.backcolor));
                    }

                    if (!string.IsNullOrEmpty(item.color))
                    {
                        (view as TextView).SetTextColor(GetColor(item.color));
                    }

                    if (item.size != 0)
                    {
                        (view as TextView).SetTextSize(ComplexUnitType.Sp, item.size);
                    }

                    // Values other than the three listed leave the current typeface unchanged.
                    if (item.fontattributes != jsonStyle.EStyleFontAttributes.none)
                        switch (item.fontattributes)
                        {
                            case jsonStyle.EStyleFontAttributes.bold:
                                (view as TextView).SetTypeface(null, TypefaceStyle.Bold);
                                break;
                            case jsonStyle.EStyleFontAttributes.italic:
                                (view as TextView).SetTypeface(null, TypefaceStyle.Italic);
                                break;
                            case jsonStyle.EStyleFontAttributes.bolditalic:
                                (view as TextView).SetTypeface(null, TypefaceStyle.BoldItalic);
                                break;
                        }

                    // Alignment requires the text view to sit in a RelativeLayout. Otherwise lp is
                    // null and any alignment case throws.
                    var lp = (view as TextView).LayoutParameters as RelativeLayout.LayoutParams;

                    if (item.textalign != jsonStyle.EStyleAlign.none)
                        switch (item.textalign)
                        {
                            // Each case adds one rule and removes the other two, so restyling with
                            // a new alignment replaces the previous one instead of combining with
                            // it.
                            case jsonStyle.EStyleAlign.left:
                                lp.AddRule(LayoutRules.AlignParentLeft);
                                lp.RemoveRule(LayoutRules.CenterInParent);
                                lp.RemoveRule(LayoutRules.AlignParentRight);
                                break;
                            case jsonStyle.EStyleAlign.center:
                                lp.RemoveRule(LayoutRules.AlignParentLeft);
                                lp.AddRule(LayoutRules.CenterInParent);
                                lp.RemoveRule(LayoutRules.AlignParentRight);
                                break;
                            case jsonStyle.EStyleAlign.right:
                                lp.RemoveRule(LayoutRules.AlignParentLeft);
                                lp.RemoveRule(LayoutRules.CenterInParent);
                                lp.AddRule(LayoutRules.AlignParentRight);
                                break;
                        }
                }
                else
                {
                    // Non-text views take the back colour directly as their own background.
                    if (!string.IsNullOrEmpty(item.backcolor))
                    {
                        view.SetBackgroundColor(GetColor(item.backcolor));
                    }
                }
            }
        }
    }
}
