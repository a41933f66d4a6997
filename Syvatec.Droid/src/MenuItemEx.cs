/*
 * Pairs a command described by a jsonComponent_Command with its Android menu item. It supplies a
 * title, a visibility filter, a visibility switch that works once the item is attached, and an
 * icon resource chosen from the command's icon type.
 */
using System;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Filters;

namespace Syvatec.Droid
{
	public class MenuItemEx
	{
		public int Id { get; set; }
		public jsonComponent_Command Action { get; set; }
		/// <summary>
		/// Needs Action and its title set.
		/// </summary>
		public string Title { get { return Action.title.ToString (); } }
		public SyvatecFilter<bool> Visible { get; set; }
		public Android.Views.IMenuItem MenuItem;
		public bool IsVisible {
			// Reports false and ignores writes until MenuItem is attached.
			get { return (MenuItem == null) ? false : MenuItem.IsVisible; }
			set {
				if (MenuItem != null) {
					MenuItem.SetVisible (value);
				}
			}
		}

		/// <summary>
		/// Null for any icon type not listed, so callers can skip setting an icon.
		/// </summary>
		public int? IconRes {
			get {
				switch (Action.icontype) {
				case jsonComponent_Command.EActionLinkIconType.add:
					return Resource.Drawable.baseline_add_24;
				case jsonComponent_Command.EActionLinkIconType.addfile:
					return Resource.Drawable.baseline_attach_file_24;
				case jsonComponent_Command.EActionLinkIconType.copy:
					return Resource.Drawable.baseline_file_copy_24;
				case jsonComponent_Command.EActionLinkIconType.filter:
					return Resource.Drawable.baseline_filter_alt_24;
				case jsonComponent_Command.EActionLinkIconType.folder:
					return Resource.Drawable.baseline_folder_24;
				case jsonComponent_Command.EActionLinkIconType.refresh:
					return Resource.Drawable.baseline_autorenew_24;
				default:
					return null;
				}
			}
		}
	}
}
