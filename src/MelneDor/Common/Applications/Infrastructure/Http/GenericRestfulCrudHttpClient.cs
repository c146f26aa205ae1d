/*
 * Typed JSON client for one REST resource. Each method sends one request to the address suffix
 * under a fixed base address, plus an identifier where one is given. It throws on a non-success
 * status and otherwise reads the body as T or a sequence of T. One HttpClient is created in the
 * constructor with a JSON Accept header and a 30-second timeout. Every call reuses it until
 * Dispose releases it.
 */
namespace MelneDor.Common.Applications.Infrastructure.Http
{
	using System;
	using System.Collections.Generic;
	using System.Net.Http;
	using System.Net.Http.Formatting;
	using System.Threading.Tasks;
	using SeltaVo.Service;

	public class GenericRestfulCrudHttpClient<T, TResourceIdentifier> : IDisposable
		where T : class
	{
		private readonly string jsonMediaType = "application/json";
		private bool disposed;
		protected readonly string serviceBaseAddress;
		private readonly string _addressSuffix;

		public GenericRestfulCrudHttpClient(string serviceBaseAddress, string addressSuffix)
			: this(serviceBaseAddress, addressSuffix, null)
		{
		}

		public GenericRestfulCrudHttpClient(string serviceBaseAddress, string addressSuffix, HttpMessageHandler httpMessageHandler)
		{
			this._addressSuffix = addressSuffix;
			// With no handler a HttpClientWithProxyCredentials is created; a supplied handler is
			// wrapped in a plain HttpClient instead.
			this.Client = httpMessageHandler != null ? new HttpClient(httpMessageHandler) : new HttpClientWithProxyCredentials();
			// A relative or malformed base address makes new Uri throw, so construction fails at
			// once.
			this.Client.BaseAddress = new Uri(serviceBaseAddress);
			this.Client.DefaultRequestHeaders.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse(this.jsonMediaType));
			this.Client.Timeout = TimeSpan.FromSeconds(30);
		}

		protected HttpClient Client { get; private set; }

		public async Task<IEnumerable<T>> GetManyAsync()
		{
			var response = await this.Client.GetAsync(this._addressSuffix).ConfigureAwait(false);

			// Throws HttpRequestException for any non-2xx status, before the body is read.
			response.EnsureSuccessStatusCode();

			return await response.Content.ReadAsAsync<IEnumerable<T>>().ConfigureAwait(false);
		}

		public async Task<T> GetAsync(TResourceIdentifier identifier)
		{
			// Suffix and identifier are joined with no separator: suffix "items/" with id 5 gives
			// "items/5", but "items" gives "items5".
			var response = await this.Client.GetAsync(this._addressSuffix + identifier).ConfigureAwait(false);

			response.EnsureSuccessStatusCode();

			return await response.Content.ReadAsAsync<T>().ConfigureAwait(false);
		}

		public async Task<T> GetAsync(TResourceIdentifier identifier, string queryString)
		{
			// Unlike the other overload this inserts a slash, and queryString is appended as is,
			// so a non-empty value needs its own leading "?".
			var response = await this.Client.GetAsync(
					$"{this._addressSuffix}/{identifier}{queryString}")
				.ConfigureAwait(false);

			response.EnsureSuccessStatusCode();

			return await response.Content.ReadAsAsync<T>().ConfigureAwait(false);
		}

		// POST with no additional uri elements
		public async Task<T> PostAsync(T model)
		{
			// The model is serialized as JSON, and the body of the reply is read back as T.
			var response = await this.Client.PostAsJsonAsync(this._addressSuffix, model)
				.ConfigureAwait(false);

			response.EnsureSuccessStatusCode();

			return await response.Content.ReadAsAsync<T>().ConfigureAwait(false);
		}

		public async Task<T> PutAsync(TResourceIdentifier identifier, T model)
		{
			var response = await this.Client.PutAsJsonAsync(this._addressSuffix + identifier, model).ConfigureAwait(false);

			response.EnsureSuccessStatusCode();

			return await response.Content.ReadAsAsync<T>().ConfigureAwait(false);
		}

		public async Task DeleteAsync(TResourceIdentifier identifier)
		{
			// No body is read; only the status is checked.
			var response = await this.Client.DeleteAsync(this._addressSuffix + identifier).ConfigureAwait(false);

			response.EnsureSuccessStatusCode();
		}

		// IDisposable implementation
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		// IDisposable implementation
		private void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls harmless, and Client is set to null first, so
			// a request made after disposal finds no client.
			if (this.disposed == false && disposing)
			{
				if (this.Client != null)
				{
					var client = this.Client;
					this.Client = null;
					client.Dispose();
				}

				this.disposed = true;
			}
		}
	}
}
