/*
 * Carries a drawer view, its slide offset and a new state to event handlers.
 */
using System;
using Android.Views;

namespace Syvatec.Droid
{
	public class ActionBarDrawerEventArgs : EventArgs
	{

		public View DrawerView { get; set; }

		public float SlideOffset { get; set; }

		public int NewState { get; set; }
	}
}
