/*
 * Saves a spinner's selected value with the view state: WriteToParcel adds it after the base
 * state, and the Parcel constructor reads it back in that same order, with a marker string
 * standing for null.
 */
using Android.OS;
using Android.Views;

namespace Syvatec.Droid
{
    internal class SpinnerSavedState : View.BaseSavedState
    {
        public SpinnerSavedState(IParcelable superState) : base(superState) { }

        public SpinnerSavedState(Parcel superState) : base(superState)
        {
            SelectedObject = superState.ReadString();
            if (SelectedObject == "<null>")
                SelectedObject = null;
        }

        public string SelectedObject { get; set; }


        public override void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            base.WriteToParcel(dest, flags);
            if (SelectedObject == null)
                dest.WriteString("<null>");
            else
                dest.WriteString(SelectedObject);
        }

    }
}
