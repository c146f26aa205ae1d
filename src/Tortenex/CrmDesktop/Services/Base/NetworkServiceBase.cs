using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Constants;

namespace Tortenex.CrmDesktop.Services.Base;

/// <summary>
/// Base for services that turn HTTP responses into objects.
/// </summary>
public abstract class NetworkServiceBase : ServiceBase
{
    // The headers of the network account calls.
    protected const string AUTHORIZATION_HEADER = HttpConstants.Authorization;
    protected const string NETWORK_SESSION_HEADER = HttpConstants.X_Network_Session_Id;
    protected const string ACCEPT_HEADER = HttpConstants.Accept;
    protected const string CONTENT_TYPE_HEADER = HttpConstants.Content_Type;
    protected const string NETWORK_SERVICE_HEADER_DEFAULT = HttpConstants.application_json;

    /// <summary>
    /// Returns the deserialized object of the generic type passed in returns null if <paramref name="httpResponseMessage"/> does not have a success status code and mustBe200Range is true.
    /// </summary>
    /// <typeparam name="T">Generic Type to be deserialized.</typeparam>
    /// <param name="mustBe200Range">Response code must be between 200-299 to have success status code.</param>
    /// <param name="isDebugMode">Also writes the status code and body to the debug output.</param>
    protected async Task<T> Deserialize<T>(HttpResponseMessage httpResponseMessage, bool mustBe200Range = true, bool isDebugMode = false)
        where T : class
    {
        T retVal = null;
        var statusCode = 0;
        // The body is read before the status check, and both streams are disposed before
        // returning.
        using (Stream dataStream = await httpResponseMessage.Content.ReadAsStreamAsync())
        using (var dataReader = new StreamReader(dataStream, Encoding.UTF8))
        {
            statusCode = (int)httpResponseMessage.StatusCode;
            string body = null;
            if (isDebugMode)
            {
                body = await dataReader.ReadToEndAsync();
                System.Diagnostics.Debug.WriteLine($"{typeof(T).Name} ({statusCode}): {body}");
            }
            // With mustBe200Range false, error bodies are deserialized too, e.g. a 404 payload.
            if (!mustBe200Range || (statusCode is >= 200 and <= 299))
            {
                // Null is also returned for a JSON "null" body; malformed JSON throws to the
                // caller.
                retVal = JsonConvert.DeserializeObject<T>(body ?? await dataReader.ReadToEndAsync());
            }
        }

        return retVal;
    }
}
