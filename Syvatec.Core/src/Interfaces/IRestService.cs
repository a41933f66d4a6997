/*
 * Declares a REST client with a connection set through Init and a generic request call that
 * reports through success and error callbacks.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using Syvatec.Core.Services.DataStore;


namespace Syvatec.Core.Interfaces
{
    public interface IRestService
    {
        ConnectionItem Connection { get; }
        void Init(ConnectionItem connection);
        /// <summary>
        /// T is constrained to a class and is the type handed to successAction. U is a second type
        /// argument. The stream is optional and defaults to null.
        /// </summary>
        Task MakeRequest<T,U> (string command, Dictionary<string, string> pairs, Action<T> successAction, Action<Exception> errorAction, Stream stream = null)where T:class;
    }
}
