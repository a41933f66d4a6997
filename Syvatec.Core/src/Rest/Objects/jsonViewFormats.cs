/*
 * Models the view formats sent by the server: named styles, and named formats that each hold one
 * layout per device orientation. jsonViewFormats.InitFormat walks every format and orientation,
 * and each jsonViewformatdevice compiles its element tree into an ordered list of deferred steps
 * and a total height. LayoutFormat later picks a format and orientation and replays those steps
 * against an IDynamicViewFormat root, using a stack of containers, to build the views and return
 * them by element name. InitFormat must run first; without it the replay has no steps and returns
 * an empty map with height 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Plugin.DeviceInfo;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Converters;
using Syvatec.Core.Interfaces;
using MvvmCross;
using Syvatec.Core.Filters;

namespace Syvatec.Core.Rest.Objects
{
	/// <summary>
	/// One named style entry; plain data whose enum fields are written in JSON as their member
	/// names.
	/// </summary>
	[JsonObject("style")]
	public class jsonStyle :
		IDictionaryByName
	{
		public enum EStyleDeviceType {
			desktop,
			desktopandroid,
			desktopios,
			desktopwindows,
			tablet,
			tabletandroid,
			tabletios,
			tabletwindows,
			phone,
			phoneandroid,
			phoneios,
			phonewindows,
			@default
		}

		/// <summary>
		/// With StringEnumConverter, an empty string in JSON maps to none through the EnumMember
		/// value, and none is written back as "".
		/// </summary>
		public enum EStyleAlign {
			[EnumMember(Value = "")]
			none,
			left,
			center,
			right
		}

		public enum EStyleFontAttributes {
			[EnumMember(Value = "")]
			none,
			italic,
			bold,
			bolditalic,
		}

		public string Name { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public EStyleDeviceType devicetype { get; set; }
		public string remarks { get; set; }
		public string color { get; set; }
		public string backcolor { get; set; }
		public int size { get; set; }
		public string font { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public EStyleFontAttributes fontattributes { get; set; }
		public string icon { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public EStyleAlign iconalign { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public EStyleAlign textalign { get; set; }
		public bool showtext { get; set; }
		public bool showlabel { get; set; }

		#region Dispose
		private bool disposed = false;
		/// <summary>
		/// Clears only the string members, and only once.
		/// </summary>
		protected void Dispose(bool disposing) {
			if (disposed) return;
			Name = null;
			remarks = null;
			color = null;
			backcolor = null;
			font = null;
			icon = null;
			disposed = true;
		}
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}
		#endregion
		~jsonStyle() {
			// Finalizer calls Dispose(false)
			Dispose(false);
		}

	}

	/// <summary>
	/// A named format: a style filter shared by all of its device layouts, and those layouts, which
	/// jsonViewFormats.LayoutFormat looks up by orientation string.
	/// </summary>
	[JsonObject("format")]
	public class jsonFormat :
		IDictionaryByName
	{
		public string Name { get; set; }
		public string remarks { get; set; }
		public SyvatecFilter<string> style { get; set; }
		public string timestamp { get; set; }
		[JsonConverter(typeof(DictionaryByNameConverter<jsonViewformatdevice>))]
		public ConcurrentDictionary<string, jsonViewformatdevice> viewformatdevices { get; set; }

		/// <summary>
		/// viewformatdevices must be non-null; each device receives the same style filter as its
		/// default style.
		/// </summary>
		public void InitFormat() {
			foreach (var viewformatdevice in viewformatdevices.Values) {
				viewformatdevice.InitFormat(style);
			}
		}

		#region Dispose
		private bool disposed = false;
		protected void Dispose(bool disposing) {
			if (disposed) return;
			if (disposing) {
				// Free any other managed objects here. 
				if (viewformatdevices != null) {
					viewformatdevices.Clear();
				}
			}
			Name = null;
			remarks = null;
			style = null;
			timestamp = null;
			viewformatdevices = null;
			disposed = true;
		}
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}
		~jsonFormat() {
			// Finalizer calls Dispose(false)
			Dispose(false);
		}
		#endregion
	}

	[JsonObject("viewformatdevices")]
	public class jsonViewformatdevice :
		IDictionaryByName
	{
		#region Layout
		/// <summary>
		/// One layout step: root builds the views, the top of the stack is the current container,
		/// and result collects leaf views by name.
		/// </summary>
		private delegate void LayoutDelegate(IDynamicViewFormat root, Stack<object> stack, System.Collections.Generic.Dictionary<string, ObjectLayout> result);
		/// <summary>
		/// A built leaf view paired with its effective style: the element's own style, or the
		/// nearest inherited one.
		/// </summary>
		public class ObjectLayout : IDisposable {
			public object View { get; set; }
			public string Style { get; set; }
			#region Dispose
			private bool disposed = false;
			protected void Dispose(bool disposing) {
				if (disposed) return;
				View = null;
				Style = null;
				disposed = true;
			}
			public void Dispose() {
				// Dispose of unmanaged resources.
				Dispose(true);
				// Suppress finalization.
				GC.SuppressFinalize(this);
			}
			#endregion
			~ObjectLayout() {
				// Finalizer calls Dispose(false)
				Dispose(false);
			}
		}
		/// <summary>
		/// One line during compilation: the elements that share a Line number and the tallest
		/// height among them.
		/// </summary>
		private class LayoutElement : IDisposable {
			public int Height { get; set; } = 0;
			public List<jsonElement> Elements { get; set; } = new List<jsonElement>();
			#region Dispose
			private bool disposed = false;
			protected void Dispose(bool disposing) {
				if (disposed) return;
				if (disposing) {
					// Free any other managed objects here.
					Elements?.Clear();
				}
				Elements = null;
				disposed = true;
			}
			public void Dispose() {
				// Dispose of unmanaged resources.
				Dispose(true);
				// Suppress finalization.
				GC.SuppressFinalize(this);
			}
			#endregion
			~LayoutElement() {
				// Finalizer calls Dispose(false)
				Dispose(false);
			}
		}
		/// <summary>
		/// Steps appended by InitFormat and replayed in order by LayoutFormat; each push has a
		/// matching pop later in the list, so the order must stay intact. Run InitFormat only once
		/// per device, because a second run appends another copy and the replay would add each
		/// element name to result twice, which Dictionary.Add rejects.
		/// </summary>
		private List<LayoutDelegate> _layoutAction = new List<LayoutDelegate>();
		#endregion

		/// <summary>
		/// Name is read from the JSON "orientation" key.
		/// </summary>
		[JsonProperty("orientation")]
		public string Name { get; set; }
		public string remarks { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public jsonStyle.EStyleDeviceType devicetype { get; set; }
		public jsonElement[] elements { get; set; }
		/// <summary>
		/// Set only by the top-level InitFormat and stays 0 until then.
		/// </summary>
		[JsonIgnore]
		public int Height { get; set; }
		/// <summary>
		/// The filter is converted to a string once and becomes the default style for every element
		/// that has none of its own.
		/// </summary>
		public void InitFormat(SyvatecFilter<string> style) {
			InitFormat(elements, (string)style, null);
		}
		private Dictionary<int, LayoutElement> CalcFormat(jsonElement[] _elements) {
			Dictionary<int, LayoutElement> result = new Dictionary<int, LayoutElement>();
			foreach (var element in _elements) {
				if (!result.ContainsKey(element.Line)) {
					result.Add(element.Line, new LayoutElement());
				}
				result[element.Line].Elements.Add(element);
				result[element.Line].Height = Math.Max(result[element.Line].Height, element.height);
			}
			return result;
		}
		/// <summary>
		/// Compiles one level: a vertical container, then a horizontal row per line holding its
		/// elements, then the matching pops; sections recurse at their position. Each lambda
		/// captures its own line and element from the foreach, so every step replays with the
		/// values it was built for.
		/// </summary>
		private void InitFormat(jsonElement[] _elements, string style, jsonElement parent_element = null) {
			Dictionary<int, LayoutElement> lines = CalcFormat(_elements);

			_layoutAction.Add((IDynamicViewFormat root, Stack<object> stack, Dictionary<string, ObjectLayout> result) => {
				// The top-level container gets no element; a nested one gets its section element.
				stack.Push(root.CreateFormattedLayout(ELayoutStyle.vertical, stack.Peek(), parent_element, 0));
			});
			foreach (var line in lines) {
				_layoutAction.Add((IDynamicViewFormat root, Stack<object> stack, Dictionary<string, ObjectLayout> result) => {
					// The row height is the height of the line's tallest element.
					stack.Push(root.CreateFormattedLayout(ELayoutStyle.horizontal, stack.Peek(), parent_element, line.Value.Height));
				});
				foreach (var element in line.Value.Elements) {
					// A section pushes a cell container, compiles its children inside it with its
					// own style or the inherited one, then pops the cell.
					if (element.Kind == jsonElement.EElementType.section) {
						_layoutAction.Add((IDynamicViewFormat root, Stack<object> stack, Dictionary<string, ObjectLayout> result) => {
							stack.Push(root.CreateFormattedLayout(ELayoutStyle.cell, stack.Peek(), element, 0));
						});
						InitFormat(element.elements, string.IsNullOrEmpty(element.style) ? style : element.style, element);
						_layoutAction.Add((IDynamicViewFormat root, Stack<object> stack, Dictionary<string, ObjectLayout> result) => {
							stack.Pop();
						});
					}
					else {
						_layoutAction.Add((IDynamicViewFormat root, Stack<object> stack, Dictionary<string, ObjectLayout> result) => {
							// The leaf cell is created under the current row. result ignores case,
							// so leaves named "Total" and "total" collide and Add throws.
							result.Add(element.Name, new ObjectLayout() { View = root.CreateFormattedLayout(ELayoutStyle.cell, stack.Peek(), element, 0), Style = string.IsNullOrEmpty(element.style) ? style : element.style });
						});
					}
				}
				_layoutAction.Add((IDynamicViewFormat root, Stack<object> stack, Dictionary<string, ObjectLayout> result) => {
					stack.Pop();
				});
			}
			// Pops the vertical container pushed at the start of this level.
			_layoutAction.Add((IDynamicViewFormat root, Stack<object> stack, Dictionary<string, ObjectLayout> result) => {
				stack.Pop();
			});
			// Only the outermost call sets Height, for example 30 + 10 = 40 for the lines above; a
			// section's inner lines count only through the height of the line the section sits on.
			if (parent_element == null) {
				Height = lines.Values.Sum(i => i.Height);
			}
		}
		/// <summary>
		/// Seeds the stack with parent so the first vertical container is created under it; after a
		/// balanced replay only parent remains and is popped. Returns a case-insensitive map from
		/// element name to built view and style.
		/// </summary>
		public Dictionary<string, ObjectLayout> LayoutFormat(IDynamicViewFormat root, object parent) {
			Dictionary<string, ObjectLayout> result = new Dictionary<string, ObjectLayout>(StringComparer.OrdinalIgnoreCase);
			var stack = new Stack<object>();
			stack.Push(parent);
			foreach (var function in _layoutAction) {
				function(root, stack, result);
			}
			stack.Pop();
			return result;
		}

		#region Dispose
		private bool disposed = false;
		protected void Dispose(bool disposing) {
			if (disposed) return;
			if (disposing) {
				// Free any other managed objects here. 
				elements?.Dispose();
				_layoutAction?.Dispose();
			}
			Name = null;
			remarks = null;
			elements = null;
			_layoutAction = null;
			disposed = true;
		}
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}
		~jsonViewformatdevice() {
			// Finalizer calls Dispose(false)
			Dispose(false);
		}
		#endregion
	}

	/// <summary>
	/// Root of the view formats response, holding styles and formats by name.
	/// </summary>
	[JsonObject("viewformats")]
	public class jsonViewFormats :
		IRestData
	{
		[JsonConverter(typeof(DictionaryByNameConverter<jsonStyle>))]
		public ConcurrentDictionary<string, jsonStyle> styles { get; set; }
		[JsonConverter(typeof(DictionaryByNameConverter<jsonFormat>))]
		public ConcurrentDictionary<string, jsonFormat> formats { get; set; }

		#region IRestData
		public T[] ToArray<T>() {
			throw new NotSupportedException();
		}
		public T ToValue<T>() {
			throw new NotSupportedException();
		}
		#endregion

		/// <summary>
		/// formats must be non-null; every device of every format is compiled here.
		/// </summary>
		public void InitFormat() {
			foreach (var format in formats.Values) {
				format.InitFormat();
			}
		}
		/// <summary>
		/// Example: format "row" with checkable true uses "row_checkable" if it exists, otherwise
		/// "row". The device matching deviceOrientation is used, or else the first entry the
		/// dictionary yields, whose order is not defined. An unknown format or a format with no
		/// devices gives height 0 and null. height is the value computed by InitFormat, not
		/// measured here.
		/// </summary>
		public Dictionary<string, jsonViewformatdevice.ObjectLayout> LayoutFormat(string format, object parent, IDynamicViewFormat root, string deviceOrientation, out int height, bool checkable = false) {
			if (checkable && formats.ContainsKey(format + "_checkable")) {
				format += "_checkable";
			}
			if (formats.ContainsKey(format)) {
				var _format = formats[format];
				if (_format.viewformatdevices.ContainsKey(deviceOrientation)) {
					height = _format.viewformatdevices[deviceOrientation].Height;
					return _format.viewformatdevices[deviceOrientation].LayoutFormat(root, parent);
				}
				else {
					if (_format.viewformatdevices.FirstOrDefault().Value != null) {
						height = _format.viewformatdevices.FirstOrDefault().Value.Height;
						return _format.viewformatdevices.FirstOrDefault().Value.LayoutFormat(root, parent);
					}
				}
			}
			height = 0;
			return null;
		}

		#region Dispose
		private bool disposed = false;
		/// <summary>
		/// Empties the dictionaries but does not dispose the styles and formats they held.
		/// </summary>
		protected void Dispose(bool disposing) {
			if (disposed) return;
			if (disposing) {
				// Free any other managed objects here.
				styles?.Clear();
				formats?.Clear();
			}
			styles = null;
			formats = null;
			disposed = true;
		}
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}
		#endregion
		~jsonViewFormats() {
			// Finalizer calls Dispose(false)
			Dispose(false);
		}
	}
}
