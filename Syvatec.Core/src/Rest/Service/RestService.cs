/*
 * Sends form or stream POST requests to a Syvatec host through one shared HttpClient and hands
 * each reply to caller callbacks. Init must run first: it stores the connection, builds the base
 * address and sets the Authorization header. MakeRequest appends a command to that address and
 * refreshes the token from any Authorization header in a successful reply. It then either shows a
 * returned PDF or deserializes the body into T for successAction, and failures go to errorAction.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;
using System.IO;
using MvvmCross;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Service
{
    internal class RestService : IRestService
    {
		readonly ISettingService _settingService;
        ISyvatecService _syvatecService;

        string _url;
        string _token;

        /// <summary>
        /// Static, so all instances share one client; each constructor replaces it, and Init then
        /// sets its default headers.
        /// </summary>
        static HttpClient _client { get; set; }

		public ConnectionItem Connection { get; private set; }

        ISyvatecService SyvatecService
        {
            // Resolved from the MvvmCross container on first use, then cached.
            get { return _syvatecService ?? (_syvatecService = Mvx.Resolve<ISyvatecService>()); }
        }

		public RestService(ISettingService settingService)
        {
            _settingService = settingService;
            _client = new HttpClient(new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });
			_client.Timeout = TimeSpan.FromMinutes(5);
        }

        public void Init(ConnectionItem connection)
        {
			Connection = connection;

            if (_settingService.GetValue<bool>("DebugMode"))
            {
                if (Connection.IsSecure)
                    _url = $"https://{Connection.SyvatecHost}/debug/v2.0";
                else
                    _url = $"http://{Connection.SyvatecHost}/debug/v2.0";

            }
            else
            {
                if (Connection.IsSecure)
                    _url = $"https://{Connection.SyvatecHost}/api/v2.0";
                else
                    _url = $"http://{Connection.SyvatecHost}/api/v2.0";
            }
            if (!String.IsNullOrEmpty(Connection.AuthToken))
            {
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Syvatec", Connection.AuthToken);
            }
            else
            {
				// Cleared so that a token from an earlier connection is not sent.
				_client.DefaultRequestHeaders.Authorization = null;
            }
        }

        string Url
        {
            get { return _url; }
        }

        void UpdateToken(string token)
        {
            // _token keeps the raw header value only to detect changes; the connection and header
            // are updated only for a new, non-null value.
            if (token != null && _token != token)
            {
                _token = token;
                // The stored token is the header value after its first nine characters; a shorter
                // value throws here.
                Connection.AuthToken = token.Substring(9);
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Syvatec", Connection.AuthToken);
                if (Connection.RememberPassword)
                {
                    // Not awaited, so handling the reply does not wait for the connection to be
                    // saved.
                    Task.Run(() =>
                    {
						Mvx.Resolve<Core.Interfaces.IConnectionService>().Update(Connection);
					});
                }
            }
        }

		public async Task MakeRequest<T, U>(string command, Dictionary<string, string> pairs, Action<T> successAction, Action<Exception> errorAction, Stream stream = null) where T : class
        {

            JsonSerializer _serializer = new JsonSerializer();
            // The converter receives U's type name; U is used for nothing else.
            _serializer.Converters.Add(new Converters.JsonInterfaceConverter<IRestInterface>(typeof(U).Name));

			using (var request = new HttpRequestMessage(HttpMethod.Post, Url + command))
			{

				if (pairs != null)
				{
					request.Content = new StringContent(
						await new FormUrlEncodedContent(pairs).ReadAsStringAsync(),
						System.Text.Encoding.UTF8, 
						"application/x-www-form-urlencoded");
				}
                // When both pairs and stream are given, the stream replaces the form body.
                if (stream != null)
                {
                    request.Content = new StreamContent(stream);
                }

				// Headers-only completion lets large PDF or JSON bodies be read as a stream
				// instead of buffered first.
				// An unreachable server is reported through errorAction like any other failure.
				HttpResponseMessage sent;
				// Other exceptions, such as the cancellation raised when the five-minute timeout
				// elapses, are not caught here and fault the returned task.
				try { sent = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead); }
				catch (HttpRequestException e) { errorAction?.Invoke(e); return; }
				using (var response = sent)
				{
					if (response.IsSuccessStatusCode)
					{
						if (response.Headers.TryGetValues("Authorization", out var vals))
							UpdateToken(vals.FirstOrDefault());

						T result = null;

						// Any media type other than PDF is read as JSON.
						switch (response.Content.Headers.ContentType.MediaType)
						{
							case "application/pdf":
								var fileName = response.Content.Headers.ContentDisposition.FileName.Trim(new char[] { '"' });
								// For a PDF, result stays null and successAction is not called.
								if (!String.IsNullOrEmpty(fileName))
								{
									try
									{
										var displayService = Mvx.Resolve<IDisplayFile>();
										await displayService.ShowAsync(fileName, "pdf", await response.Content.ReadAsStreamAsync());
									}
									catch (Exception e)
									{
										errorAction?.Invoke(e);
									}
								}
								break;
							case "application/json":
							default:

                                // Held true through deserialization and successAction, and reset
                                // in finally even when they fail.
                                DynamicController.DisableEvent = true;

								try
								{
									using (var s = await response.Content.ReadAsStreamAsync())
									{
										using (var textReader = new StreamReader(s))
										{
											using (var reader = new JsonTextReader(textReader))
											{
                                                App.DebugOutput?.SplitRoutine();
                                                result = _serializer.Deserialize<T>(reader);
											}

										}
									}
									// An exception from successAction also goes to errorAction.
									// After the switch, result is disposed if it implements
									// IDisposable, so successAction must not keep it.
									successAction(result);

									if (result is Objects.jsonRootobject ro && !String.IsNullOrEmpty(ro.message))
									{
										Mvx.Resolve<IDisplayDialog>().DisplayAlert(
											String.Empty,
											ro.message,
											SyvatecService.Translations["Done"] as string);
									}


								}
								catch (Exception e)
								{
									errorAction?.Invoke(e);
								}
                                finally
                                {
                                    DynamicController.DisableEvent = false;
                                }
								break;
						}
                        (result as IDisposable)?.Dispose();
					}
					else
					{
                        // The exception message is the status code name, e.g. NotFound for a 404.
                        errorAction?.Invoke(new Exception(response.StatusCode.ToString()));
					}
				}
			}
		}
    }
}
