/*
 * Callback delegate that receives the ListView and the positions named by reverseSortedPositions.
 */
using Android.Widget;

namespace Syvatec.Droid.Listeners
{
    public delegate void OnDismissCallback(ListView listView, int[] reverseSortedPositions);

}
