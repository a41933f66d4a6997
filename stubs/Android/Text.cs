// Stand-in for the Android platform, written for this project: Android.Text (text watchers, editable text bound to
// its TextView, spans kept as plain text, input types, TextUtils, a line layout).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using Java.Lang;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        TextVariationUri = 16, TextVariationEmailAddress = 32, TextVariationPassword = 128, TextVariationVisiblePassword = 144
, NumberVariationPassword = 16, DatetimeVariationDate = 16, DatetimeVariationTime = 32,
        NumberFlagSigned = 4096, NumberFlagDecimal = 8192, TextFlagCapWords = 8192, TextFlagCapSentences = 16384
, TextFlagMultiLine = 131072, TextFlagNoSuggestions = 524288
    }
    internal static class InputTypesParser
    {
        public static InputTypes Parse(string s) => s.Split('|').Aggregate(InputTypes.Null, (t, p) =>
        {
            switch (p.Trim())
            {
                case "text": return t | InputTypes.ClassText; case "number": return t | InputTypes.ClassNumber; case "phone": return t | InputTypes.ClassPhone;
                case "numberDecimal": return t | InputTypes.ClassNumber | InputTypes.NumberFlagDecimal; case "numberSigned": return t | InputTypes.ClassNumber | InputTypes.NumberFlagSigned;
                case "textPassword": return t | InputTypes.ClassText | InputTypes.TextVariationPassword; case "numberPassword": return t | InputTypes.ClassNumber | InputTypes.NumberVariationPassword;
                case "textEmailAddress": return t | InputTypes.ClassText | InputTypes.TextVariationEmailAddress; case "textUri": return t | InputTypes.ClassText | InputTypes.TextVariationUri;
                case "textMultiLine": return t | InputTypes.ClassText | InputTypes.TextFlagMultiLine; case "textNoSuggestions": return t | InputTypes.ClassText | InputTypes.TextFlagNoSuggestions;
                case "textVisiblePassword": return t | InputTypes.ClassText | InputTypes.TextVariationVisiblePassword; case "date": return t | InputTypes.ClassDatetime | InputTypes.DatetimeVariationDate;
                case "time": return t | InputTypes.ClassDatetime | InputTypes.DatetimeVariationTime; case "datetime": return t | InputTypes.ClassDatetime;
                case "textCapSentences": return t | InputTypes.ClassText | InputTypes.TextFlagCapSentences; case "textCapWords": return t | InputTypes.ClassText | InputTypes.TextFlagCapWords;
                default: return t;
            }
        });
    }

    public interface ITextWatcher : INoCopySpan
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(ICharSequence s, int start, int count, int after);
        void OnTextChanged(ICharSequence s, int start, int before, int count);
    }
    public interface INoCopySpan : IJavaObject { }
    public interface ISpanned : ICharSequence { }
    public interface ISpannable : ISpanned { }
    public interface IEditable : ISpannable, IAppendable
    {
    }
    public interface IAppendable : IJavaObject { }

    public interface IInputFilter : IJavaObject { ICharSequence Filter(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend); }
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        readonly int _max; public InputFilterLengthFilter(int max) { _max = max; }
        public ICharSequence Filter(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            // Android's LengthFilter also steps keep back by one when the cut would end on a high
            // surrogate, and returns empty text if nothing then remains. This stub cuts at keep as
            // it is, so it can split a surrogate pair.
            int keep = _max - (dest.Length() - (dend - dstart));
            if (keep <= 0) return new Java.Lang.String("");
            if (keep >= end - start) return null;
            return source.SubSequenceFormatted(start, start + keep);
        }
    }
    public interface IKeyListener : IJavaObject { }

    /// <summary>Plain text with spans remembered (not rendered).</summary>
    public class SpannableString : Java.Lang.Object, ISpannable
    {
        protected string S;
        public SpannableString(string s) { S = s ?? ""; }
        public int Length() => S.Length;
        public ICharSequence SubSequenceFormatted(int start, int end) => new SpannableString(S.Substring(start, end - start));
        public override string ToString() => S;
        public IEnumerator<char> GetEnumerator() => S.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => S.GetEnumerator();
    }
    public class SpannedString : SpannableString, ISpanned { public SpannedString(string s) : base(s) { } }

    /// <summary>A TextView's editable text: reads and changes go to the view (and its watchers).</summary>
    internal sealed class TextViewEditable : Java.Lang.Object, IEditable
    {
        readonly TextView _v; public TextViewEditable(TextView v) { _v = v; }
        string S => _v.RawText;
        public int Length() => S.Length;
        public ICharSequence SubSequenceFormatted(int start, int end) => new Java.Lang.String(S.Substring(start, end - start));
        public override string ToString() => S;
        public IEnumerator<char> GetEnumerator() => S.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => S.GetEnumerator();
    }

    public class TextPaint : Paint
    {
        public TextPaint() { }
    }

    public static class TextUtils
    {
        public enum TruncateAt { Start, Middle, End }
        public static bool Equals(string a, string b) => a == b;
        /// <summary>Shortens the text to about avail pixels (character widths from the paint's measure).</summary>
        public static ICharSequence EllipsizeFormatted(ICharSequence text, TextPaint p, float avail, TruncateAt where)
        {
            var s = text?.ToString() ?? "";
            if (p.MeasureText(s) <= avail) return new Java.Lang.String(s);
            // Android measures the real glyph widths and the ellipsis. This stub guesses a
            // character count from the width of "x" alone, one fewer than would fit: avail 50 with
            // "x" 10 pixels wide keeps 4 characters plus the ellipsis.
            int n = System.Math.Max(0, (int)(avail / System.Math.Max(1f, p.MeasureText("x"))) - 1);
            if (n >= s.Length) return new Java.Lang.String(s);
            switch (where)
            {
                case TruncateAt.Start: return new Java.Lang.String("…" + s.Substring(s.Length - n));
                case TruncateAt.Middle: return new Java.Lang.String(s.Substring(0, n / 2) + "…" + s.Substring(s.Length - (n - n / 2)));
                default: return new Java.Lang.String(s.Substring(0, n) + "…");
            }
        }
        public static string Ellipsize(string text, TextPaint p, float avail, TruncateAt where) => EllipsizeFormatted(new Java.Lang.String(text ?? ""), p, avail, where).ToString();
    }
}

namespace Android.Text.Method
{
}
