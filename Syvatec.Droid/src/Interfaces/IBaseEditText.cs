/*
 * Contract for text inputs: command actions, text size by unit, touch handling, prefix, suffix and
 * dropdown icon strings, and a busy flag.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Syvatec.Core.Rest.Objects;

namespace Syvatec.Droid.Interfaces
{
    public interface IBaseEditText
    {
        void InitActions(jsonComponent_Command[] actions);
        void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size);
        bool OnTouchEvent(MotionEvent e);
        bool HasActions { get; }
        string Prefix { get; set; }
        string Suffix { get; set; }
        string DropdownIcon { get; set; }
        bool IsBusy {get;set;}
    }
}
