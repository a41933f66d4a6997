/*
 * Draws icon-font glyphs onto a Canvas and maps action-link icon types to glyph strings stored as
 * resources. SetTypeface loads the font from assets into one static TextPaint that FromFont
 * reuses, so it must run first for glyphs to render in that font.
 */
using System;
using System.Drawing;

using Android.Content;
using Android.Graphics;
using Android.Text;

using static Syvatec.Core.Rest.Objects.jsonComponent_Command;

namespace Syvatec.Droid.Utils
{
    public static class DrawIcon
    {
        static Typeface typeFace;
        /// <summary>
        /// Shared by every FromFont call, and each call overwrites its size, color, alignment and
        /// antialiasing.
        /// </summary>
        static TextPaint textPaint = new TextPaint();

        public static void SetTypeface(Context context, string font)
        {
            typeFace = Typeface.CreateFromAsset(context.Assets, font);
            textPaint.SetTypeface(typeFace);
        }

        public static void FromFont(this Canvas canvas, string icon, int size, Android.Graphics.Color color, 
                                    float x, float y, float width, float height = 0)
        {
            textPaint.TextSize = size;
            textPaint.Color = color;
            textPaint.TextAlign = Paint.Align.Left;
            textPaint.AntiAlias = true;
            // With width 0 the text starts at x; otherwise it is centred, so width 48 and a
            // measured 20.7, truncated to 20, give x + 14.
            canvas.DrawText(icon, x + (width == 0f ? 0 : (width - (int)textPaint.MeasureText(icon)) / 2),
                y + (height == 0f ? 0 : (height - Convert.ToInt32(textPaint.Descent() + textPaint.Ascent())) / 2),
                textPaint);
        }

        /// <summary>
        /// ICON_YES and ICON_OK map to the same glyph, and any type not listed returns an empty
        /// string, which draws nothing.
        /// </summary>
        public static string Text4IconType(EActionLinkIconType type, Context context)
        {
            switch (type)
            {
                case EActionLinkIconType.ICON_HELP: return context.GetString(Resource.String.md_help_outline);
                case EActionLinkIconType.ICON_YES: return context.GetString(Resource.String.md_check_circle_outline);
                case EActionLinkIconType.ICON_GOTO: return context.GetString(Resource.String.md_open_in_new);
                case EActionLinkIconType.ICON_REDO: return context.GetString(Resource.String.md_redo);
                case EActionLinkIconType.ICON_MORE: return context.GetString(Resource.String.md_more_horiz);
                case EActionLinkIconType.ICON_SELECT: return context.GetString(Resource.String.md_keyboard_arrow_right);
                case EActionLinkIconType.ICON_SAVE: return context.GetString(Resource.String.md_save);
                case EActionLinkIconType.ICON_BACK: return context.GetString(Resource.String.md_undo);
                case EActionLinkIconType.ICON_DROP: return context.GetString(Resource.String.md_clear);
                case EActionLinkIconType.ICON_WARNING: return context.GetString(Resource.String.md_warning);
                case EActionLinkIconType.ICON_OK: return context.GetString(Resource.String.md_check_circle_outline);
                case EActionLinkIconType.ICON_EDIT: return context.GetString(Resource.String.md_edit);
                case EActionLinkIconType.ICON_PAPERCLIP: return context.GetString(Resource.String.attach_file);
                case EActionLinkIconType.ICON_FILE_UPLOAD: return context.GetString(Resource.String.md_file_upload);
                default: return string.Empty;
            }
        }
    }
}
