/*
 * Session and locale settings of the signed-in user, read from a "userinfo" JSON object.
 * CorrectFormat rewrites the date and time patterns in place into .NET pattern letters, where "M"
 * is month and "m" is minute. HasAvatar reports whether an avatar value was sent.
 */
using Newtonsoft.Json;
using System;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
	[JsonObject("userinfo")]
	public class jsonUserinfo : IRestData {
		/// <summary>
		/// locksession is a public field, not a property; Json.NET still reads it, and Dispose
		/// clears it with the rest.
		/// </summary>
		public string locksession;
		public string sessionname { get; set; }
		public string username { get; set; }
		public string environmentname { get; set; }
		public string languagecode { get; set; }
		public string languagedescription { get; set; }
		public string dateformat { get; set; }
		public string timeformat { get; set; }
		public string decimalseparator { get; set; }
		public string thousandseparator { get; set; }
		public string currencysymbol { get; set; }
		public string dateseparator { get; set; }
		public string timeseparator { get; set; }
		public string userid { get; set; }
		public string usercode { get; set; }
		public bool logEnabled { get; set; }
		public string syvateclanguagecode { get; set; }
		public string Avatar { get; set; }
		public bool HasAvatar
		{
			get {
				return !string.IsNullOrEmpty(Avatar);
			}
		}
		#region IRestData
		public T[] ToArray<T>() {
			throw new NotSupportedException();
		}
		public T ToValue<T>() {
			throw new NotSupportedException();
		}
		#endregion
		/// <summary>
		/// Both formats must be non-null or this throws. Every "m" in dateformat becomes "M", so
		/// "dd-mm-yyyy" turns into "dd-MM-yyyy"; in timeformat "h" becomes "H" and then "n" becomes
		/// "m", so "hh:nn" turns into "HH:mm". A second call changes nothing further.
		/// </summary>
		public void CorrectFormat() {
			dateformat = dateformat.Replace("m", "M");
			timeformat = timeformat.Replace("h", "H").Replace("n", "m");
		}

		#region Dispose
		private bool disposed = false;
		/// <summary>
		/// Runs once; later calls return at once.
		/// </summary>
		protected void Dispose(bool disposing) {
			if (disposed) return;
			sessionname = null;
			username = null;
			environmentname = null;
			languagecode = null;
			languagedescription = null;
			dateformat = null;
			timeformat = null;
			decimalseparator = null;
			thousandseparator = null;
			currencysymbol = null;
			dateseparator = null;
			timeseparator = null;
			userid = null;
			usercode = null;
			syvateclanguagecode = null;
			locksession = null;
			disposed = true;
		}
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}
		#endregion
		~jsonUserinfo() {
			// Finalizer calls Dispose(false)
			Dispose(false);
		}

	}
}
