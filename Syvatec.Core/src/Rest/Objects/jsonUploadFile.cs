/*
 * Data object holding a single url string; it offers no value or array conversion, and Dispose
 * clears the url once.
 */
using System;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
	public class jsonUploadFile :
		IRestData
	{
		public string url { get; set; }
		#region IRestData
		public T[] ToArray<T>() {
			throw new NotSupportedException();
		}
		public T ToValue<T>() {
			throw new NotSupportedException();
		}
		#endregion
		#region Dispose
		private bool disposed = false;
		/// <summary>
		/// The disposed flag makes repeat calls, including the one from the finalizer, do nothing.
		/// </summary>
		protected void Dispose(bool disposing) {
			if (disposed) return;
			url = null;
			disposed = true;
		}
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}
		#endregion
		~jsonUploadFile() {
			// Finalizer calls Dispose(false)
			Dispose(false);
		}

	}
}
