/*
 * Wraps one-shot HTTP calls against a fixed base address. Each call builds a fresh client that
 * accepts JSON and times out after 20 seconds, and lets the caller's delegate send the request. It
 * then throws on a non-success status and disposes the client and the response. The generic form
 * also reads the body, returning text when string is requested and otherwise deserializing JSON.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using SeltaVo.Model;
using System.Net.Http.Headers;
using SeltaVo.Service;

namespace SeltaVo.Utils
{
    public class VHttpClient
    {
		public VHttpClient(string baseAddress)
        {
            _baseAddress = baseAddress;
        }

		public async Task InvokeOnHttpClient(Func<HttpClient, Task<HttpResponseMessage>> func)
        {
			using (HttpClientWithProxyCredentials httpClient = CreateHttpClient())
			using (var response = await func.Invoke(httpClient))
			{
				response.EnsureSuccessStatusCode();
			}
		}

		public async Task<T> InvokeOnHttpClient<T>(Func<HttpClient, Task<HttpResponseMessage>> func)
        {
			using (HttpClientWithProxyCredentials httpClient = CreateHttpClient())
			using (var response = await func.Invoke(httpClient))
			{
				response.EnsureSuccessStatusCode();

                // A string result skips JSON parsing, so a plain-text body comes back unchanged.
                if ( typeof( T ) == typeof( string ) )
                {
                    return (T)Convert.ChangeType(response.Content.ReadAsStringAsync().Result, typeof(T));
                }
                else
                {
					var s = await response.Content.ReadAsStringAsync();
					return JsonConvert.DeserializeObject<T>(s);
				}
			}
        }


		private HttpClientWithProxyCredentials CreateHttpClient()
		{
			HttpClientWithProxyCredentials httpClient = new HttpClientWithProxyCredentials
			{
				BaseAddress = new Uri(_baseAddress)
			};
			httpClient.DefaultRequestHeaders.Accept.Clear();
			httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			httpClient.Timeout = RequestTimout;
			return httpClient;
		}

		private static readonly TimeSpan RequestTimout = TimeSpan.FromSeconds(20);
        private readonly string _baseAddress;
    }
}
