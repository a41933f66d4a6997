/*
 * Saved view state for an expansion panel, carrying its size, a weight and a full-screen flag
 * through a Parcel. The Parcel constructor reads the fields in the order WriteToParcel writes
 * them, after the base state: Size as int, Weight as float, InFullScreen as int 0 or 1.
 */
using Android.OS;
using Android.Views;

namespace Syvatec.Droid.MaterialDesign.ExpansionPanel
{
   internal class ExpandableSavedState : View.BaseSavedState
   {
      public int Size { get; set; }
      public float Weight { get; set; }
      public bool InFullScreen { get; set; }

      public ExpandableSavedState(IParcelable superState) : base(superState)
      {
      }

      public ExpandableSavedState(Parcel superState) : base(superState)
      {
         Size = superState.ReadInt();
         Weight = superState.ReadFloat();
         // A Parcel has no bool, so the flag is read back from the int written below: any non-zero
         // value means true.
         InFullScreen = superState.ReadInt() != 0 ? true : false;
      }

      public override void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
      {
         base.WriteToParcel(dest, flags);
         dest.WriteInt(Size);
         dest.WriteFloat(Weight);
         dest.WriteInt(InFullScreen ? 1 : 0);
      }
   }
}
