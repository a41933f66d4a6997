/*
 * Holds system settings read through Newtonsoft.Json; it only carries data, so the IRestData
 * conversion methods throw NotSupportedException.
 */
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;
using System;

namespace Syvatec.Core.Rest.Objects {
	[JsonObject("systemInfo")]
	public class jsonSysteminfo : IRestData {
		public bool logEnabled { get; set; }
		public int incrementalsearchCount { get; set; }
		public string websocketurl { get;set;

		}

		public void Dispose() {
			websocketurl = null;
		}
		
		/// <summary>
		/// Callers must read the properties directly, since no array form exists.
		/// </summary>
		public T[] ToArray<T>() {
			throw new NotSupportedException();
		}
		
		public T ToValue<T>() {
			throw new NotSupportedException();
		}
	}
}
