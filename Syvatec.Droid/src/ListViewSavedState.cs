/*
 * Carries a list view's record count, buffer identifier, scroll position and optional sort column
 * through Android's saved-state parcel. The Parcel constructor must read values in exactly the
 * order WriteToParcel writes them: TotalRecord, BufferGUID, FirstVisiblePosition, Top, then a 1/0
 * flag that says whether a sort column name and direction follow.
 */
using Android.OS;
using Android.Views.InputMethods;
using Android.Views;
using Android.Content;
using Syvatec.Droid.Adapter;using Android.Runtime;

namespace Syvatec.Droid
{
	public class ListViewSavedState : View.BaseSavedState
	{
		public ListViewSavedState(IParcelable superState)
			:base(superState){}

		public ListViewSavedState(Parcel superState)
			:base(superState){
			TotalRecord = superState.ReadInt();
			BufferGUID = superState.ReadString();
			FirstVisiblePosition = superState.ReadInt();
			Top = superState.ReadInt();
			// A flag of 1 means the column name and direction follow; 0 means no sort was saved,
			// so nothing more is read.
			if (superState.ReadInt () == 1) {
				CurrentSort = new ListViewSortColumnDescriptions () {
					ColumnName = superState.ReadString (),
					SortDirection = (ListViewSortColumnDescriptions.EListSortDirection)superState.ReadInt ()
				};
			} else {
				CurrentSort = null;
			}
		}

		public int FirstVisiblePosition {get; set;}
		public int Top {get; set;}
		public int TotalRecord {get; set;}
		public string BufferGUID {get; set;}
		public ListViewSortColumnDescriptions CurrentSort { get; set; }

		public override void WriteToParcel (Parcel dest, ParcelableWriteFlags flags)
		{
			base.WriteToParcel (dest, flags);
			dest.WriteInt (TotalRecord);
			dest.WriteString (BufferGUID);
			dest.WriteInt (FirstVisiblePosition);
			dest.WriteInt (Top);
			if (CurrentSort != null) {
				dest.WriteInt (1);
				dest.WriteString (CurrentSort.ColumnName);
				dest.WriteInt ((int)CurrentSort.SortDirection);
			} else {
				dest.WriteInt (0);
			}
		}
	}
}
