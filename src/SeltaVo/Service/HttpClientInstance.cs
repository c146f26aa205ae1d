/*
 * Provides four process-wide HttpClient instances that differ only in their timeout. Each is built
 * on a handler that sends the current user's default network credentials to the proxy. Each sealed
 * type creates its single instance in a static field and exposes it through Instance. The auth
 * client also turns off the Expect: 100-continue header on every access.
 */
using System;
using System.Net;
using System.Net.Http;
using Tortenex.CrmDesktop.Common.Constants;

namespace SeltaVo.Service
{
  public sealed class HttpClientInstanceAuto : HttpClientWithProxyCredentials
  {
    private static readonly HttpClientInstanceAuto instance = new HttpClientInstanceAuto();

    /// <summary>
    /// An empty static constructor keeps the type from being marked beforefieldinit, so the
    /// instance is created when the class is first used.
    /// </summary>
    static HttpClientInstanceAuto()
    {
    }

    HttpClientInstanceAuto()
    {
      Timeout = TimeSpan.FromMilliseconds(HttpConstants.COMM_TIMEOUT_AUTO);
    }

    public static HttpClientWithProxyCredentials Instance => instance;
  }

  // A publicly accessible singleton.
  public sealed class HttpClientInstance : HttpClientWithProxyCredentials
  {
    private static readonly HttpClientInstance instance = new HttpClientInstance();

    static HttpClientInstance()
    {
    }

    HttpClientInstance()
    {
      Timeout = TimeSpan.FromMilliseconds(HttpConstants.COMM_TIMEOUT);
    }

    public static HttpClientWithProxyCredentials Instance => instance;
  }

  // Publicly accessible singleton.
  public sealed class HttpClientInstanceAuth : HttpClientWithProxyCredentials
  {
    private static readonly HttpClientInstanceAuth instance = new HttpClientInstanceAuth();

    static HttpClientInstanceAuth()
    {
    }

    HttpClientInstanceAuth()
    {
      Timeout = TimeSpan.FromMilliseconds(HttpConstants.COMM_TIMEOUT_AUTH);
    }

    public static HttpClientWithProxyCredentials Instance
    {
      get
      {
        // Set on each read of Instance so the header stays off even if other code changes it on
        // the shared client.
        instance.DefaultRequestHeaders.ExpectContinue = false;
        return instance;
      }
    }
  }

  // A publically accessible singleton.
  public sealed class HttpClientInstanceContent : HttpClientWithProxyCredentials
  {
    private static readonly HttpClientInstanceContent instance = new HttpClientInstanceContent();

    static HttpClientInstanceContent()
    {
    }

    HttpClientInstanceContent()
    {
      Timeout = TimeSpan.FromMilliseconds(HttpConstants.COMM_TIMEOUT_CONTENT);
    }

    public static HttpClientWithProxyCredentials Instance => instance;

  }

  public class HttpClientWithProxyCredentials : HttpClient
  {
    public HttpClientWithProxyCredentials() : base(new HttpClientHandler() { DefaultProxyCredentials = CredentialCache.DefaultNetworkCredentials })
    {
    }
  }
}
