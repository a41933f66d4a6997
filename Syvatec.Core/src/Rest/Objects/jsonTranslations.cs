/*
 * Carries translations as one dictionary read through Newtonsoft.Json; Dispose empties and drops
 * it, and the interface methods, Add included, throw NotSupportedException.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects {
	[JsonObject("translations")]
	public class jsonTranslations : IRestData,IPropertyToDictionary {
		public Dictionary<string, object> values { get; set; }

		public void Add(string key, object value) {
			throw new NotSupportedException();
		}

		
		public void Dispose() {
			// The null-conditional call lets Dispose run safely when values was never set or was
			// already released.
			values?.Clear();

			values = null;
		}

		public T[] ToArray<T>() {

			throw new NotSupportedException();
		}

		public T ToValue<T>() {

			throw new NotSupportedException();
		}
	}
}
