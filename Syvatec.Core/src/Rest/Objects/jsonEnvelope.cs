using Newtonsoft.Json;
using System;

namespace Syvatec.Core.Rest.Objects
{
    /// <summary>
    /// Outer message with the session and user details, plus the request, response and status
    /// parts.
    /// </summary>
    [JsonObject("envelope")]
    public class jsonEnvelope
    {
        #region Local Variables
        bool disposed;
        #endregion

        public string protocol { get; set; }

        /// <summary>
        /// Current SessionId
        /// </summary>
        public string sessionId { get; set; }
        /// <summary>
        /// Name of the session
        /// </summary>
        public string sessionName { get; set; }
        /// <summary>
        /// Name of the environment (e.g. ADMIN)
        /// </summary>
        public string environment { get; set; }
        /// <summary>
        /// IP address and port of client
        /// </summary>
        public string sourceIp { get; set; }
        /// <summary>
        /// Name of user
        /// </summary>
        public string user { get; set; }
        /// <summary>
        /// Attributes (e.g. USE_IMAGE=XJ<XJ/>FORCE_REFRESCH=XJ<XJ/>IMAGE=XJ<
        /// </summary>
        public string sourceAttributes { get; set; }

        /// <summary>
        /// Any of these three may be missing from the JSON and stay null. Dispose uses ?. for that
        /// reason.
        /// </summary>
        public jsonRequest request { get; set; }
        public jsonResponse response { get; set; }
        public jsonStatus status { get; set; }

        #region DisposeClass

        /// <summary>
        /// The child parts are disposed only on an explicit Dispose. The finalizer path just drops
        /// the references.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    request?.Dispose();
                    response?.Dispose();
                    status?.Dispose();
                }
                protocol = null;
                sessionId = null;
                sessionName = null;
                environment = null;
                sourceIp = null;
                user = null;
                sourceAttributes = null;
                request = null;
                response = null;
                status = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonEnvelope()
        {
            Dispose(false);
        }
        #endregion
    }

    /// <summary>
    /// Newtonsoft reads an ISO 8601 string ending in "Z" into requestDateTime. Under the default
    /// handling, its Kind is Utc.
    /// </summary>
    [JsonObject("request")]
    public class jsonRequest
    {
        #region Local Variables
        bool disposed;
        #endregion

        /// <summary>
        /// Bespoke ID of the json Message
        /// </summary>
        public Int32 requestId { get; set; }
        /// <summary>
        /// Datetime in the GMT DELPHITO8601 format 2014-01-16T15:27:18Z
        /// </summary>
        public DateTime requestDateTime { get; set; }
        /// <summary>
        /// Command name of the DELPHI Transaction (e.g. DCSET, SAVE )
        /// </summary>
        public string command { get; set; }
        /// <summary>
        /// The Class to which the command will be applied
        /// </summary>
        public string dataModel { get; set; }

        #region DisposeClass

        /// <summary>
        /// requestId and requestDateTime are value types and keep their values after dispose.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                command = null;
                dataModel = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonRequest()
        {
            Dispose(false);
        }
        #endregion
    }

    /// <summary>
    /// responseId and responseDateTime are value types. Only dataModel is cleared on dispose.
    /// </summary>
    [JsonObject("response")]
    public class jsonResponse
    {
        #region Local Variables
        bool disposed;
        #endregion

        /// <summary>
        /// Bespoke ID of the json Message
        /// </summary>
        public Int32 responseId { get; set; }
        /// <summary>
        /// Datetime in the GMT DELPHITO8601 format 2014-01-16T15:27:18Z
        /// </summary>
        public DateTime responseDateTime { get; set; }
        /// <summary>
        /// The Class to which the command will be applied
        /// </summary>
        public string dataModel { get; set; }
        #region DisposeClass

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                dataModel = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonResponse()
        {
            Dispose(false);
        }
        #endregion
    }

    /// <summary>
    /// statusCode is held as a string, so four-digit codes such as "0000" keep their leading zeros
    /// as sent.
    /// </summary>
    [JsonObject("status")]
    public class jsonStatus
    {
        #region Local Variables
        bool disposed;
        #endregion

        /// <summary>
        /// 0000 - OK
        /// 0001 - KO
        /// 0002 - Timeout
        /// 0003 - Error
        /// </summary>
        public string statusCode { get; set; }
        /// <summary>
        /// Text that goes with statusCode. It is cleared on dispose, while elapsedTime keeps its
        /// value.
        /// </summary>
        public string statusDescription { get; set; }
        /// <summary>
        /// Milliseconds
        /// </summary>
        public Int32 elapsedTime { get; set; }

        #region DisposeClass

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                statusCode = null;
                statusDescription = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonStatus()
        {
            Dispose(false);
        }
        #endregion
    }
}
