using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using SeltaVo.Auth;
using SeltaVo.Service;

namespace SeltaVo.Utils.JavaScriptHandler
{
    /// <summary>
    /// Supports a new command 'httpRequest'.
    /// The goal of this command is to provide in our JavaScrip Layer the capability to make any http request in a safe way.
    /// 
    /// the call must be made with an object containing the folllowing data:
    /// - callBack (optional) - the callback function to be invoked when the response is ready
    /// - url (mandatory) - the url to be invoked - it could be any protocol
    /// - method (optional) the request method - the supported values are GET, HEAD, POST, PUT, DELETE, OPTIONS, TRACE, CONNECT and PATCH - if no value is supplied then GET will be used
    /// - headers (optional) a JSON object with the headers to be added to the request
    /// - body (optional) the request's body
    /// - timeout (optional) default 30 seconds
    /// - expect (optional) options for response's body (default is 'text') - the supported values are BLOB and TEXT
    /// 
    /// the callback function that will be called with the following payload
    /// {
    ///    success: (true or false) , //describing if the call was succesfull - in case that the response has been returned - which means success in general could be false but the http call made by the method is being completed
    ///    response: {  (this object will be added only if the response has reached the client - in success or failure) 
    ///                 protocol - returns the scheme and the http version of the response
    ///                 statusCode - returns the http status of the response 
    ///                 headers - returns the headers of the response as JSON object
    ///                 body -  returns the response's body - for BLOB it returns base64 encoded string otherwise text
    ///                }
    /// }
    /// </summary>
    public class ExternalServiceJavaScriptHelper : MyInsightsJavaScriptHelpers2
    {
        public const string REQUEST = "request";

        private const string RESPONSE_DATA_PROTOCOL = "protocol";
        private const string RESPONSE_DATA_STATUSCODE = "statusCode";
        private const string RESPONSE_DATA_HEADERS = "headers";
        private const string RESPONSE_DATA_BODY = "body";

        //parsed from JS's request
        private readonly List<string> SUPPORTED_HTTP_METHODS = new List<string>()
                                                                                                                        {
                                                                                                                            "GET",
                                                                                                                            "HEAD",
                                                                                                                            "POST",
                                                                                                                            "PUT",
                                                                                                                            "DELETE",
                                                                                                                            "OPTIONS",
                                                                                                                            "TRACE",
                                                                                                                            "CONNECT",
                                                                                                                            "PATCH"
                                                                                                                        };
        private double _timeout = 30;
        private String _expect = String.Empty;
        private String _url;
        private HttpMethod _method;
        private Dictionary<string, string> _headers;
        private StringContent _content;

        private String _callBack = String.Empty;

        public ExternalServiceJavaScriptHelper(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager javaScriptHelpersManager) : base()
        {
            _requestPayload = requestPayload;
            _javaScriptHelpersManager = javaScriptHelpersManager;
        }

        public override Task RunRequest()
        {
            if (this.Command == ExternalServiceJavaScriptHelper.REQUEST)
            {
                return this.RunRequestExternalService();
            }
            return null;
        }

        protected override void runErrorCallBack(IJavaScriptHelpersManager javaScriptHelpersManager)
        {
            if (isError())
            {
                if (string.IsNullOrEmpty(this._callBack))
                {
                    base.runErrorCallBack(javaScriptHelpersManager);
                }
                else
                {
                    javaScriptHelpersManager.RunCallBack(_callBack, this._errorMsg);
                }
            }
        }

        /// <summary>
        /// Method to validate the data received in the request and make the external http service request
        /// </summary>
        /// <returns></returns>
        private async Task RunRequestExternalService()
        {
            //validate request args and set callBack
            if (!ValidateRunRequestExternalService())
            {
                if (isError())
                {
                    runErrorCallBack(_javaScriptHelpersManager);
                }
                return;
            }

            await RunExternalServiceRequest();
        }

        private bool ValidateRunRequestExternalService()
        {
            //General validation
            if ((_requestPayload == null) || (_requestPayload.Keys.Count == 0))
            {
                setError(JSHelperError.BigFragments.BAD_CONFIG_PAYLOAD,
                            new[] { REQUEST, "config", getRequestPayloadString() });
                return false;
            }

            //if there is a 'callBack' key in the payload we:
            //a.use this callback for our response (instead of the messages callback we received as an arg)
            //b. we don't expect a promise result
            if (_requestPayload.Keys.Contains("callBack"))
            {
                _callBack = Convert.ToString(_requestPayload["callBack"]);
            }

            //Key 'url' - mandatory
            if (_requestPayload.Keys.Contains("url"))
            {
                _url = Convert.ToString(_requestPayload["url"]).Trim();
                if (String.IsNullOrEmpty(_url))
                {
                    setError(JSHelperError.BigFragments.BAD_CONFIG_PAYLOAD, new[] { REQUEST, "url", Convert.ToString(_requestPayload["url"]) });
                    return false;
                }
            }
            else
            {
                setError(JSHelperError.BigFragments.BAD_CONFIG_PAYLOAD, new[] { REQUEST, "url", String.Empty });
                return false;
            }

            //Key 'method'
            if (_requestPayload.Keys.Contains("method"))
            {
                String method = Convert.ToString(_requestPayload["method"]).ToUpper().Trim();
                if (String.IsNullOrEmpty(method) || !SUPPORTED_HTTP_METHODS.Contains(method))
                {
                    setError(JSHelperError.BigFragments.BAD_CONFIG_PAYLOAD, new[] { REQUEST, "method", method });
                    return false;
                }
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
                        _method = new HttpMethod(method); //http verbs are perserved for internal use and has no instance attached to the HttpMethod class so we have to instaniate it here
                        break;
                    case "PATCH":
					    _method = new HttpMethod(method); //http verbs are perserved for internal use and has no instance attached to the HttpMethod class so we have to instaniate it here
                        break;
                    default: //GET
                        _method = HttpMethod.Get;
                        break;
                }
            }
            else
            {
                _method = HttpMethod.Get; //default
            }

            //Key 'timeout'
            if (_requestPayload.Keys.Contains("timeout"))
            {
                _timeout = Convert.ToDouble(_requestPayload["timeout"]);
                if (_timeout <= 0)
                {
                    setError(JSHelperError.BigFragments.BAD_CONFIG_PAYLOAD, new[] { REQUEST, "timeout", Convert.ToString(_timeout) });
                    return false;
                }
            }
            else
            {
                _timeout = 30; //default
            }

            //Key 'expect'
            if (_requestPayload.Keys.Contains("expect"))
            {
                _expect = Convert.ToString(_requestPayload["expect"]).ToUpper();
                if (("TEXT" != _expect) && ("BLOB" != _expect))
                {
                    _expect = "TEXT"; //default
                }
            }
            else
            {
                _expect = "TEXT"; //default
            }

            //Key 'headers'
            if (_requestPayload.Keys.Contains("headers"))
            {
                try
                {
                    _headers = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(_requestPayload["headers"]));
                }
                catch (Exception e)
                {
                    setError(JSHelperError.BigFragments.BAD_CONFIG_PAYLOAD, new[] { REQUEST, "headers", Convert.ToString(_requestPayload["headers"]) });
                    return false;
                }
            }

            //Key 'body'
            try
            {
                if (_requestPayload.Keys.Contains("body"))
                {
                    object objBody = _requestPayload["body"];
                    if (objBody is Newtonsoft.Json.Linq.JObject)
                    {
                        _content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(objBody), Encoding.UTF8, "application/json");
                    }
                    else
                    {
                        _content = new StringContent(Convert.ToString(_requestPayload["body"]), Encoding.UTF8);
                    }
                }
                else
                {
                    _content = new StringContent("", Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                setError(JSHelperError.BigFragments.CLIENT_EXCEPTION, new[] { e.Message });
                return false;
            }

            return true;
        }

        private async Task RunExternalServiceRequest()
        {
            //1. check internet
            if (!ServiceLocator.Current.GetInstance<ICommFuncCallerEx>().IsInternet())
            {
                setError(JSHelperError.BigFragments.CLIENT_EXCEPTION, new[] { "No Internet connection." });
                runErrorCallBack(_javaScriptHelpersManager);
                return;
            }

            if (_method == null)
            {
                //already validated in 'ValidateRunRequestExternalService'
                return;
            }

            //2. generate request
            HttpRequestMessage request = null;
            try
            {
                request = new HttpRequestMessage(_method, _url);
            }
            catch (Exception e)
            {
                setError(JSHelperError.BigFragments.CLIENT_EXCEPTION, new[] { e.Message });
                runErrorCallBack(_javaScriptHelpersManager);
                return;
            }
            if ((_content != null) && !IsExcludingBody(_method))
            {
                //exclude sending body for GET, HEAD and CONNECT
                request.Content = _content;
            }
            if (_headers != null)
            {
                foreach (var header in _headers)
                {
                    if (!AddRequestHeader(request, header))
                    {
                        //end with error
                        return;
                    }
                }
            }

            try
            {
                //3. invoke service
                var client = new HttpClientWithProxyCredentials();
                client.Timeout = TimeSpan.FromSeconds(_timeout);
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    if (response != null)
                    {
                        //4. handle response
                        string body = String.Empty;
                        int statusCode = (int)response.StatusCode;
                        Dictionary<string, string> headers = new Dictionary<string, string>();
                        if (response.Headers != null)
                        {
                            foreach (var header in response.Headers)
                            {
                                headers.Add(header.Key, String.Join(", ", header.Value));
                            }
                        }
                        if (response.Content?.Headers != null)
                        {
                            foreach (var header in response.Content.Headers)
                            {
                                headers[header.Key] = String.Join(", ", header.Value);
                            }
                        }
                        string protocol = response.RequestMessage?.RequestUri?.Scheme.ToUpper() + " / " + response.Version.ToString();

                        if ("BLOB" == _expect)
                        {
                            body = Convert.ToBase64String(await response.Content.ReadAsByteArrayAsync());
                        }
                        else
                        {
                            using (Stream dataStream = await response.Content.ReadAsStreamAsync())
                            {
                                using (StreamReader dataReader = new StreamReader(dataStream, Encoding.UTF8))
                                {
                                    body = await dataReader.ReadToEndAsync();
                                }
                            }
                        }
                        if (response.IsSuccessStatusCode)
                        {
                            if (!String.IsNullOrEmpty(_callBack))
                            {
                                StringBuilder sb = new StringBuilder(BuildReponseForRequest(true, protocol, statusCode, headers, ref body));
                                RunCallBack(_callBack, sb, _javaScriptHelpersManager);
                                sb = null;
                            }
                            else
                            {
                                RunCallBack(BuildReponseForRequest(true, protocol, statusCode, headers, ref body), _javaScriptHelpersManager);
                            }
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(_callBack))
                            {
                                RunCallBack(_callBack, BuildReponseForRequest(false, protocol, statusCode, headers, ref body), _javaScriptHelpersManager);
                            }
                            else
                            {
                                RunCallBack(BuildReponseForRequest(false, protocol, statusCode, headers, ref body), _javaScriptHelpersManager);
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException tce)
            {
                setError(JSHelperError.BigFragments.TIMEOUT, null);
                runErrorCallBack(_javaScriptHelpersManager);
            }
            catch (HttpRequestException hre)
            {
                setError(JSHelperError.BigFragments.CLIENT_EXCEPTION, new[] { hre.Message + " " + hre.InnerException?.Message });
                runErrorCallBack(_javaScriptHelpersManager);
            }
            catch (Exception e)
            {
                setError(JSHelperError.BigFragments.CLIENT_EXCEPTION, new[] { e.Message });
                runErrorCallBack(_javaScriptHelpersManager);
            }
        }

        /// <summary>
        /// add a given header to the request, depends on it's value, as some headers belongs to the body and not the headers
        /// </summary>
        /// <param name="request"></param>
        /// <param name="header"></param>
        /// <returns></returns>
        private bool AddRequestHeader(HttpRequestMessage request, KeyValuePair<string, string> header)
        {
            bool result = true;
            if (header.Value != null)
            {
                if ((request.Content == null) && header.Key.ToLowerInvariant() is "content-type" or "content-length" or "content-disposition" or "content-encoding"
                    or "content-language" or "content-range" or "content-location" or "content-md5" or "expires" or "last-modified")
                {
                    //no body is sent, so body headers are not added
                    return result;
                }
                try
                {
                    DateTimeOffset dtoTemp;
                    switch (header.Key.ToLowerInvariant())
                    {
                        case "content-type":
                            request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(header.Value.ToString());
                            break;
                        case "content-length":
                            long length;
                            if (Int64.TryParse(header.Value.ToString(), out length))
                            {
                                request.Content.Headers.ContentLength = length;
                            }
                            break;
                        case "content-disposition":
                            request.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue(header.Value.ToString());
                            break;
                        case "content-encoding": //could have multiple encodings
                        case "content-language": //could have multiple languages
                        case "content-range":
                            //support multi values containing deleimiter such as ','
                            request.Content.Headers.Add(header.Key, header.Value.ToString());
                            break;
                        case "content-location":
                            Uri uri;
                            if (Uri.TryCreate(header.Value.ToString(), UriKind.Absolute, out uri))
                            {
                                request.Content.Headers.ContentLocation = uri;
                            }
                            break;
                        case "content-md5":
                            request.Content.Headers.ContentMD5 = Encoding.UTF8.GetBytes(header.Value);
                            break;
                        case "expires":
                            if (DateTimeOffset.TryParse(header.Value.ToString(), out dtoTemp))
                            {
                                request.Content.Headers.Expires = dtoTemp;
                            }
                            break;
                        case "last-modified":
                            if (DateTimeOffset.TryParse(header.Value.ToString(), out dtoTemp))
                            {
                                request.Content.Headers.LastModified = dtoTemp;
                            }
                            break;
                        default:
                            request.Headers.Add(header.Key, header.Value.ToString());
                            break;
                    }
                }
                catch (Exception e)
                {
                    result = false;
                    setError(JSHelperError.BigFragments.CLIENT_EXCEPTION, new[] { e.Message });
                    runErrorCallBack(_javaScriptHelpersManager);
                }
            }
            return result;
        }

        /// <summary>
        /// Method for constructing the message to sent to by the callBack/promise
        /// </summary>
        /// <param name="success"></param>
        /// <param name="protocol"></param>
        /// <param name="statusCode"></param>
        /// <param name="headers"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        private string BuildReponseForRequest(bool success, String protocol, int statusCode, Dictionary<string, string> headers, ref string body)
        {
            Dictionary<string, object> dictResponse = new Dictionary<string, object> { { "success", success } };
            if (this.MessageId != null)
            {
                dictResponse.Add("messageId", this.MessageId.Value);
            }

            Dictionary<string, object> dictResponseData = new Dictionary<string, object>();
            dictResponseData.Add(ExternalServiceJavaScriptHelper.RESPONSE_DATA_PROTOCOL, protocol);
            dictResponseData.Add(ExternalServiceJavaScriptHelper.RESPONSE_DATA_STATUSCODE, statusCode);
            dictResponseData.Add(ExternalServiceJavaScriptHelper.RESPONSE_DATA_HEADERS, headers);
            dictResponseData.Add(ExternalServiceJavaScriptHelper.RESPONSE_DATA_BODY, body);

            dictResponse.Add(ExternalServiceJavaScriptHelper.RESPONSE_DATA_HEADER_ARG_NAME, dictResponseData);

            //optimise memory calls
            body = null;

            return Newtonsoft.Json.JsonConvert.SerializeObject(dictResponse);
        }

        /// <summary>
        /// certain method types do not include a body when they are being sent, if inlcuded they will return an exception
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        private bool IsExcludingBody(HttpMethod method)
        {
            if (method != null)
            {
                if ((HttpMethod.Get == method) || (HttpMethod.Head == method) || ("CONNECT" == method.Method))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
