/*
 * Turns a request description coming from page script into an HTTP call and reports the result
 * back to the page through a named JavaScript callback. RunRequestExternalService first runs
 * ValidateRunRequestExternalService, which reads url, method, timeout, expect, headers and body
 * from the payload dictionary into instance fields. RunExternalServiceRequest then builds and
 * sends the request from those fields, so validation must come first. A reply is packed as JSON by
 * BuildReponseForRequest and passed to runCallBack. Failures go through setError, which stores
 * _errorMsg and _errorCode for runErrorCallBack to hand to _browserUtils.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ClmPlayer.ViewModel;
using CommonServiceLocator;
using Newtonsoft.Json;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;
using Newtonsoft.Json.Linq;

namespace ClmPlayer.Utils
{
	/// <summary>
	/// Each instance carries one request: validation fills the fields, and sending reads them,
	/// along with the last error set by setError.
	/// </summary>
	public class ExternalServiceJavaScriptHelper : VMTortenexApi
	{
		private string _url = null;
		private HttpMethod _method = null;
		/// <summary>
		/// Request timeout in seconds, fed to HttpClient.Timeout; it goes back to 30 when the
		/// payload has no "timeout".
		/// </summary>
		private double _timeout = 30d;
		/// <summary>
		/// Holds "TEXT" or "BLOB" after validation; "BLOB" makes the reply body Base64 of the raw
		/// bytes, "TEXT" reads it as UTF-8.
		/// </summary>
		private string _expect = string.Empty;
		private Dictionary<string, string> _headers = null;
		/// <summary>
		/// Built during validation and attached to the request only for methods other than GET,
		/// HEAD and CONNECT.
		/// </summary>
		private StringContent _content = null;
		private Dictionary<string, object> _requestPayload;
		private string _callBack = string.Empty;
		private string _errorMsg = null;
		private int _errorCode;
		/// <summary>
		/// The method name is upper-cased and trimmed before it is checked here; a name not in the
		/// list fails with error code 5.
		/// </summary>
		private readonly List<string> SUPPORTED_HTTP_METHODS = new List<string>
		{ "GET", "HEAD", "POST", "PUT", "DELETE", "OPTIONS", "TRACE", "CONNECT", "PATCH"};
		/// <summary>
		/// The callback receives {"success": bool, "data": {"protocol", "statusCode", "headers",
		/// "body"}}; the "headers" and "body" names are also used as keys of the incoming payload.
		/// </summary>
		private const string RESPONSE_DATA_PROTOCOL = "protocol";
		private const string RESPONSE_DATA_STATUSCODE = "statusCode";
		private const string RESPONSE_DATA_HEADERS = "headers";
		private const string RESPONSE_DATA_BODY = "body";
		private const string RESPONSE_DATA_HEADER_ARG_NAME = "data";
		private const string SUCCESS_FIELDNAME = "success";

		public ExternalServiceJavaScriptHelper(Dictionary<string, object> requestPayload, IBrowserUtils browserUtils) : base(null, ServiceLocator.Current.GetInstance<ICcmTranslator>())
		{
			_requestPayload = requestPayload;
			_browserUtils = browserUtils;
		}

		/// <summary>
		/// On a validation failure the error callback runs only if an error message was recorded,
		/// and nothing is sent.
		/// </summary>
		public async Task RunRequestExternalService()
		{
			if (!ValidateRunRequestExternalService())
			{
				if (isError())
				{
					runErrorCallBack();
				}
				return;
			}

			await RunExternalServiceRequest();
		}

		private void runErrorCallBack()
		{
			_browserUtils.RunErrorCallBack(_callBack, _errorMsg, _errorCode);
		}

		/// <summary>
		/// Used only to put the whole payload into the error arguments; a null payload gives an
		/// empty string.
		/// </summary>
		private string getRequestPayloadString()
		{
			if (_requestPayload == null)
			{
				return string.Empty;

			}

			return JsonConvert.SerializeObject(_requestPayload);
		}

		/// <summary>
		/// Every false return here follows a setError call. The callback name is read before the
		/// url, so later validation errors can reach it, while a null or empty payload fails first
		/// and leaves _callBack empty.
		/// </summary>
		private bool ValidateRunRequestExternalService()
		{
			if (_requestPayload == null || _requestPayload.Keys.Count == 0)
			{
				setError(5, new string[] { _requestFunctionName, "config", getRequestPayloadString() });
				return false;
			}

			if (_requestPayload.Keys.Contains(QR_CALLBACK))
			{
				_callBack = Convert.ToString(_requestPayload[QR_CALLBACK]);
			}

			if (_requestPayload.Keys.Contains("url"))
			{
				// The url is trimmed, so a value made only of spaces fails like a missing one.
				_url = Convert.ToString(_requestPayload["url"]).Trim();
				if (string.IsNullOrEmpty(_url))
				{
					setError(5, new string[] { _requestFunctionName, "url", Convert.ToString(_requestPayload["url"]) });
					return false;
				}
			}
			else
			{
				setError(5, new string[] { _requestFunctionName, "url", string.Empty });
				return false;
			}

			//validate method
			if (_requestPayload.Keys.Contains("method"))
			{
				// Example: " post " becomes "POST" and maps to HttpMethod.Post; a missing "method"
				// key gives GET.
				string method = Convert.ToString(_requestPayload["method"]).ToUpper().Trim();
				if (string.IsNullOrEmpty(method) || !SUPPORTED_HTTP_METHODS.Contains(method))
				{
					setError(5, new string[] { _requestFunctionName, "method", method });
					return false;
				}
				// CONNECT and PATCH are built from the validated name instead of a static
				// HttpMethod property.
				switch (method)
				{
					case "GET":
						_method = HttpMethod.Get;
						break;
					case "DELETE":
						_method = HttpMethod.Delete;
						break;
					case "HEAD":
						_method = HttpMethod.Head;
						break;
					case "POST":
						_method = HttpMethod.Post;
						break;
					case "PUT":
						_method = HttpMethod.Put;
						break;
					case "OPTIONS":
						_method = HttpMethod.Options;
						break;
					case "TRACE":
						_method = HttpMethod.Trace;
						break;
					case "CONNECT":
					case "PATCH":
						_method = new HttpMethod(method);
						break;
					default:
						_method = HttpMethod.Get;
						break;
				}
			}
			else
			{
				_method = HttpMethod.Get;
			}

			if (_requestPayload.Keys.Contains("timeout"))
			{
				// Example: "timeout": 5 gives a five-second limit on the whole send; 0 or a
				// negative value fails with code 5.
				_timeout = Convert.ToDouble(_requestPayload["timeout"]);
				if (_timeout <= 0.0)
				{
					setError(5, new string[] { _requestFunctionName, "timeout", Convert.ToString(_timeout) });
					return false;
				}
			}
			else 
			{
				_timeout = 30d;
			}

			//validate expect
			if (_requestPayload.Keys.Contains("expect"))
			{
				// Matching ignores case, so "blob" counts as BLOB; any other value falls back to
				// TEXT instead of failing.
				_expect = Convert.ToString(_requestPayload["expect"]).ToUpper();
				if ("TEXT" != _expect && "BLOB" != _expect)
				{
					_expect = "TEXT";
				}
			} 
			else 
			{
				_expect = "TEXT";
			}


			//validate headers
			if (_requestPayload.Keys.Contains(RESPONSE_DATA_HEADERS))
			{
				try
				{
					// The value is turned into a string and parsed as a JSON object of string
					// values, e.g. {"Accept":"text/plain"}; without the key, _headers stays null
					// and no extra headers are added.
					_headers = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(_requestPayload[RESPONSE_DATA_HEADERS]));
				}
				catch
				{
					setError(5, new string[] { _requestFunctionName, RESPONSE_DATA_HEADERS, Convert.ToString(_requestPayload[RESPONSE_DATA_HEADERS]) });
					return false;
				}
			}


			//validate body
			try
			{
				// A JObject body is sent as JSON with application/json; any other value is sent as
				// its string form in UTF-8, and a missing body gives empty content.
				if (_requestPayload.Keys.Contains(RESPONSE_DATA_BODY))
				{
					object body = _requestPayload[RESPONSE_DATA_BODY];
					if (body is JObject)
					{
						_content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
					}
					else
					{
						_content = new StringContent(Convert.ToString(_requestPayload[RESPONSE_DATA_BODY]), Encoding.UTF8);
					}
				}
				else
				{
					_content = new StringContent("", Encoding.UTF8);
				}
			}
			catch (Exception ex)
			{
				setError(1703, new string[] { ex.Message });
				return false;
			}

			return true;
		}


		/// <summary>
		/// Reads only the fields set by validation, and reports every failure through
		/// runErrorCallBack after setError.
		/// </summary>
		private async Task RunExternalServiceRequest()
		{
			INetworkWrapper networkWrapper = ServiceLocator.Current.GetInstance<INetworkWrapper>();
			if (!networkWrapper.IsNetworkAvailable())
			{
				setError(1703, new string[] { "No Internet connection." });
				runErrorCallBack();
				return;
			}

			// Each successful validation path sets _method, so this stops only when validation did
			// not run.
			if (_method == null) return;

			HttpRequestMessage request = null;
			try
			{
				// A malformed url throws here; it is reported with code 1703 instead of escaping
				// the task.
				request = new HttpRequestMessage(_method, _url);
			}
			catch (Exception ex)
			{
				setError(1703, new string[] { ex.Message });
				runErrorCallBack();
				return;
			}

			//build body
			if (null != _content && _method != HttpMethod.Get && _method != HttpMethod.Head && _method.Method != "CONNECT") request.Content = _content;

			//add request header
			if (null != _headers)
			{
				foreach (KeyValuePair<string, string> header in _headers)
				{
					// The first header that throws stops the request, and the error it recorded is
					// reported.
					if (!AddRequestHeader(request, header))
					{
						runErrorCallBack();
						return;
					}
				}
			}

			//send the request
			try
			{
				// A new client per request takes this request's timeout; a timeout shows up as
				// TaskCanceledException below.
				HttpClient httpClient = new HttpClientWithProxyCredentials();
				httpClient.Timeout = TimeSpan.FromSeconds(_timeout);

				using (var response = await httpClient.SendAsync(request))
				{
					if (null != response)
					{
						string body = string.Empty;
						int statusCode = (int)response.StatusCode;
						Dictionary<string, string> headers = new Dictionary<string, string>();
						if (null != response.Headers)
						{
							foreach (var headerPair in response.Headers)
							{
								// Values of one header are joined with ", ", e.g. no-cache and
								// no-store become "no-cache, no-store". Only response.Headers is
								// read, so headers held on response.Content are not copied.
								headers.Add(headerPair.Key, string.Join(", ", headerPair.Value));
							}
						}
						// Example: an https request answered over HTTP 1.1 gives "HTTPS / 1.1";
						// without a request URI the prefix is empty.
						string protocol = response.RequestMessage?.RequestUri?.Scheme.ToUpper() + " / " + response.Version.ToString();
						
						if ("BLOB" == _expect)
						{
							body = Convert.ToBase64String(await response.Content.ReadAsByteArrayAsync());
						}
						else
						{
							using (var dataStream = await response.Content.ReadAsStreamAsync())
							{
								using (var dataReader = new System.IO.StreamReader(dataStream, Encoding.UTF8))
								{
									body = await dataReader.ReadToEndAsync();
								}
							}
						}

						// Both branches build the same JSON and differ only in the success flag,
						// so non-2xx replies still reach the callback with their status and body.
						if (response.IsSuccessStatusCode)
						{
							if (!string.IsNullOrEmpty(_callBack))
							{
								string responseData = BuildReponseForRequest(true, protocol, statusCode, headers, ref body);
								// Drops this method's reference to the possibly large body before
								// the script runs.
								body = null;
								runCallBack(_callBack, ref responseData);
							} 
							else
							{
								runErrorCallBack();
							}
						} 
						else 
						{
							if (!string.IsNullOrEmpty(_callBack))
							{
								string responseData = BuildReponseForRequest(false, protocol, statusCode, headers, ref body);
								body = null;
								runCallBack(_callBack, ref responseData);
							}
							else
							{
								runErrorCallBack();
							}
						}
					} 
				}
			}
			catch (TaskCanceledException)
			{
				// Error code 4 with no arguments; setError then builds the message from a single
				// empty argument.
				setError(4);
				runErrorCallBack();
			}
			catch (HttpRequestException ex)
			{
				// The inner exception's message is appended because it often holds the
				// network-level cause.
				setError(1703, new string[] { ex.Message + " " + ex.InnerException?.Message });
				runErrorCallBack();
			}
			catch (Exception ex)
			{
				setError(1703, new string[] { ex.Message });
				runErrorCallBack();
			}
		}

		/// <summary>
		/// Returns false only when an exception is thrown; a null value, or an unparsable
		/// content-length, content-location, expires or last-modified, is skipped and still returns
		/// true. Header names are matched case-insensitively, and content headers go to
		/// request.Content.Headers because request.Headers.Add throws for them.
		/// </summary>
		private bool AddRequestHeader(HttpRequestMessage request, KeyValuePair<string, string> header)
		{
			bool result = true;
			if (null != header.Value)
			{
				try
				{

					switch(header.Key.ToLowerInvariant())
					{
						case "content-type":
							// Parse throws on a malformed media type, which makes this header fail
							// the request.
							request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value.ToString());
							break;
						case "content-length":
							long contentLength;
							if (!long.TryParse(header.Value.ToString(), out contentLength))
							{
								// fail to parse. Don't add the header entirely
								break;
							}
							request.Content.Headers.ContentLength = contentLength;
							break;
						case "content-disposition":
							// The whole value is taken as the disposition type, e.g. "attachment".
							request.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue(header.Value.ToString());
							break;
						case "content-encoding":
						case "content-language":
						case "content-range":
							request.Content.Headers.Add(header.Key, header.Value.ToString());
							break;
						case "content-location":
							Uri uri;
							// Only absolute URIs are kept; a relative location is left out.
							if (!Uri.TryCreate(header.Value.ToString(), UriKind.Absolute, out uri))
							{
								// fail to parse. Don't add the header entirely
								break;
							}
							request.Content.Headers.ContentLocation = uri;
							break;
						case "content-md5":
							// Stores the UTF-8 bytes of the header text as given; the value is not
							// decoded.
							request.Content.Headers.ContentMD5 = UTF8Encoding.UTF8.GetBytes(header.Value);
							break;
						case "expires":
							DateTimeOffset dtOffset;
							if (!DateTimeOffset.TryParse(header.Value.ToString(), out dtOffset))
							{
								// fail to parse. Don't add the header entirely
								break;
							}
							request.Content.Headers.Expires = dtOffset;
							break;
						case "last-modified":
							DateTimeOffset dtOffset1;
							if (!DateTimeOffset.TryParse(header.Value.ToString(), out dtOffset1))
							{
								// fail to parse. Don't add the header entirely
								break;
							}
							request.Content.Headers.LastModified = dtOffset1;
							break;
						default:
							// Any other name goes on the request headers, where Add validates the
							// name and value and throws on invalid ones.
							request.Headers.Add(header.Key, header.Value.ToString());
							break;
					}
				}
				catch (Exception ex)
                {
					result = false;
					setError(1703, new string[] { ex.Message });
				}
			}

			return result;
		}

		/// <summary>
		/// Example: success true, "HTTPS / 1.1", 200, no headers and body "ok" give
		/// {"success":true,"data":{"protocol":"HTTPS /
		/// 1.1","statusCode":200,"headers":{},"body":"ok"}}. The body parameter is passed by ref
		/// and cleared, so the caller's variable no longer holds it.
		/// </summary>
		private string BuildReponseForRequest(bool success, string protocol, int statusCode, Dictionary<string, string> headers, ref string body)
		{
			Dictionary<string, object> responseData = new Dictionary<string, object>()
			{
				{ SUCCESS_FIELDNAME, success}
			};

			Dictionary<string, object> dataNested = new Dictionary<string, object>();
			dataNested.Add(RESPONSE_DATA_PROTOCOL, protocol);
			dataNested.Add(RESPONSE_DATA_STATUSCODE, statusCode);
			dataNested.Add(RESPONSE_DATA_HEADERS, headers);
			dataNested.Add(RESPONSE_DATA_BODY, body);

			responseData.Add(RESPONSE_DATA_HEADER_ARG_NAME, dataNested);

			body = null;
			return JsonConvert.SerializeObject(responseData);
		}

		/// <summary>
		/// An explicit errorMsg is stored as given; otherwise the message is built from the code
		/// and arguments, and null arguments become a single empty string.
		/// </summary>
		private void setError(int errorCode, string[] errorArgs = null, string errorMsg = null, Dictionary<string, object> additionalValues = null)
		{
			if (!string.IsNullOrEmpty(errorMsg))
			{
				_errorMsg = errorMsg;
			}
			else
			{
				if (null == errorArgs)
				{
					errorArgs = new string[] { string.Empty };
				}
				_errorMsg = buildFailResponse(errorCode, errorArgs);
			}

			_errorCode = errorCode;
		}

		private bool isError()
		{
			return !string.IsNullOrEmpty(_errorMsg);
		}

		/// <summary>
		/// Builds a call such as onResult({"success":true,...}); the JSON object is valid as a
		/// script argument. Nothing runs without a name or an argument, and the caller's argument
		/// variable is cleared.
		/// </summary>
		private void runCallBack(string callBackFunctionName, ref string callBackArg)
		{
			if (string.IsNullOrEmpty(callBackFunctionName) || null == callBackArg)
			{
				return;
			}

			string code2Execute = callBackFunctionName + "(" + callBackArg + ")";
			callBackArg = null;
			_browserUtils.ExecuteScriptAsync(ref code2Execute, callBackFunctionName);
		}
	}
}
