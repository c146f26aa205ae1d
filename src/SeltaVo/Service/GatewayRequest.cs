/*
 * Base class for gateway requests. Subclasses give the relative path and may override the HTTP
 * method (GET by default), the timeout (30 seconds by default) and the body. The body is
 * serialized to JSON without null properties, and a null body means no content is sent.
 */
using System.Net.Http;
using Newtonsoft.Json;

namespace SeltaVo.Service;

public abstract class GatewayRequest
{
    private static readonly JsonSerializerSettings _serializerSettings = new()
    {
        NullValueHandling = NullValueHandling.Ignore
    };

    public abstract string RelativePath { get; }
    public virtual HttpMethod Method => HttpMethod.Get;
    public virtual TimeSpan Timeout => TimeSpan.FromSeconds(30);

    /// <summary>
    /// The relative path is appended under the fixed gateway prefix, so RelativePath should not
    /// begin with a slash.
    /// </summary>
    public string BuildUrl(string baseApiAddress)
        => $"{baseApiAddress}/api/v1/gateway-webapi/vaultcrm/{RelativePath}";

    protected virtual object? Body => null;

    public string? SerializedBody => Body != null
        ? JsonConvert.SerializeObject(Body, _serializerSettings)
        : null;
}
