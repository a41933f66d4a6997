/*
 * Property descriptors for a class listing. jsonProperty carries a label, a name and a type read
 * from JSON as an enum name, and from that type derives an icon glyph, a text colour and whether
 * it can be picked. Setting Selected raises PropertyChanged and, on a change to true, publishes a
 * SelectPropertyMessage through the MvvmCross messenger. jsonSubProperty just wraps an array of
 * such records.
 */
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Services.Messages;

namespace Syvatec.Core.Rest.Objects
{
	public class jsonSubProperty :
		IRestData
	{
		public jsonProperty[] records { get; set; }

		#region Dispose
		private bool disposed = false;
		protected void Dispose(bool disposing) {
			if (disposed) return;
			records = null;
			disposed = true;
		}
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			System.GC.SuppressFinalize(this);
		}
		#endregion
		#region IRestData
		/// <summary>
		/// Neither conversion is supported, so callers must read records directly.
		/// </summary>
		public T ToValue<T>() {
			throw new System.NotSupportedException();
		}
		public T[] ToArray<T>() {
			throw new System.NotSupportedException();
		}
		#endregion
		~jsonSubProperty() {
			// Finalizer calls Dispose(false)
			Dispose(false);
		}
	}

	public class jsonProperty : INotifyPropertyChanged {
		public enum EPropertyType {
			property,
			@class,
			structure,
			detail,
			lookup,
			inherited,
			main
		}

		public string label { get; set; }
		public string name { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public EPropertyType type { get; set; }

		#region Diverse
		/// <summary>
		/// Each listed type has its own glyph; main, and any value not listed, falls to the default
		/// glyph.
		/// </summary>
		[JsonIgnore]
		public string Icon
		{
			get {
				switch (type) {
					case EPropertyType.@class:
					return "\uF0F6";
					case EPropertyType.detail:
					return "\uF15B";
					case EPropertyType.inherited:
					return "\uF0C5";
					case EPropertyType.lookup:
					return "\uF0EA";
					case EPropertyType.property:
					return "\uF15C";
					case EPropertyType.structure:
					return "\uF016";
					default:
					return "\uF015";
				}
			}
		}
		/// <summary>
		/// Plain properties are drawn black (RGB 0,0,0) and every other type in RGB 245,132,36, all
		/// fully opaque.
		/// </summary>
		[JsonIgnore]
		public MvxColor TextColor
		{
			get {
				switch (type) {
					case EPropertyType.property:
						return new MvxColor(0, 0, 0, 255);
					default:
						return new MvxColor(245, 132, 36, 255);
				}
			}
		}
		/// <summary>
		/// Only property, class and inherited entries can be selected; structure, detail, lookup
		/// and main cannot.
		/// </summary>
		[JsonIgnore]
		public bool Selectable {
			get {
				return (type == EPropertyType.property || type == EPropertyType.@class || type == EPropertyType.inherited);
			}
		}
		#endregion
		#region Functie
		[JsonIgnore]
		private bool _selected;
		public bool Selected {
			get {
				return _selected;
			}
			// PropertyChanged fires on every assignment, even an unchanged one, but the message
			// goes out only on a false-to-true transition: setting true twice publishes once, and
			// setting false publishes nothing.
			set {
				bool hasChanged = (_selected != value);
				_selected = value;
                onPropertyChanged(this, "Selected");
                if (hasChanged == true && _selected == true) {
                	var mvxMessage = new SelectPropertyMessage(this, this);
                	var messager = Mvx.Resolve<IMvxMessenger>();
                	messager.Publish<SelectPropertyMessage>(mvxMessage);
                }
            }
        }
		#endregion
		#region INotifyProperty members
		public event PropertyChangedEventHandler PropertyChanged;
		private void onPropertyChanged(object sender, string propertyName) {
			if (PropertyChanged != null) {
				PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
