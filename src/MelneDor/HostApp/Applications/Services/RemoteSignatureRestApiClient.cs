/*
 * Calls the remote signature REST endpoints. Each public method logs the call and hands
 * RetryRequestAsync a version (v3) and a lambda that sends one HTTP request on the HttpClient it
 * is given. The method then logs the typed response's Status, or "FAILURE" when the response is
 * null, and returns the response. Any exception is logged and turned into a null return, so
 * callers get null both for a failed call and for a thrown error. The synchronous and the async
 * signature-request posts share postSignatureRequest. It always sends a multipart body with a JSON
 * part and an image part, and generates a placeholder image when no usable file path is given. All
 * request paths are relative, so the HttpClient supplied by the base class must carry the base
 * address.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using MelneDor.Common;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using MelneDor.Common.Parameters;

namespace MelneDor.HostApp.Applications.Services
{
    /// <summary>
    /// Implements <see cref="IRemoteSignatureService"/> to provide remote signature functionality using REST API calls.
    /// </summary>
    public class RemoteSignatureRestApiClient : BaseRestApiClient, IRemoteSignatureService
    {
        /// <summary>
        /// Default Remote Signature Service Constructor.
        /// </summary>
        public RemoteSignatureRestApiClient(SessionContextProvider sessionContextProvider,
            ILogWrapper logWrapper,
            HttpMessageHandler httpMessageHandler,
            IFeatureFlags featureFlags)
            : base(sessionContextProvider, logWrapper, httpMessageHandler, featureFlags)
        {
        }

        /// <inheritdoc />
        public async Task<RemoteSignaturePostResponse> RequestSignature(string jsonPayload, string imgPath)
        {
            try
            {
                _logWrapper.Info("RemoteSignatureRestApiClient 'RequestSignature' is called");
                // The lambda returns a raw HttpResponseMessage, so RetryRequestAsync is the step
                // that turns it into a RemoteSignaturePostResponse.
                var response = await RetryRequestAsync<RemoteSignaturePostResponse>(RestApiVersion.v3,
                    (httpClient) => postSignatureRequest(jsonPayload, imgPath, "hcp-proxy/signature-requests", httpClient));
                // A null response is not treated as an error here; it logs as "result: FAILURE"
                // and is still returned as null.
                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(RequestSignature)}' result: {response?.Status ?? "FAILURE"}");
                return response;
            }
            catch (Exception e)
            {
                // Every exception, including one from building the multipart body, ends here and
                // becomes a null result rather than propagating.
                _logWrapper.Error(e);
                return null;
            }
        }

        /// <inheritdoc />
        public async Task<UpdateSignatureRequest> UpdateSignatureRequest(string id, string status)
        {
            try
            {
                _logWrapper.Info("RemoteSignatureRestApiClient 'UpdateSignatureRequest' is called");
                // The JSON body is assembled by concatenation, so a status of "Completed" becomes
                // {"status" : "Completed"}.
                var content = new StringContent("{\"status\" : \"" + status + "\"}", Encoding.UTF8, "application/json");
                // The id is appended to the async-signature path, so an id "abc" sends a PUT to
                // hcp-proxy/engage-message/async-signature-requests/abc.
                var response = await RetryRequestAsync<UpdateSignatureRequest>(RestApiVersion.v3,
                    async (httpClient) => await httpClient.PutAsync($"hcp-proxy/engage-message/async-signature-requests/" + id, content));
                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(UpdateSignatureRequest)}' result: {response?.Status ?? "FAILURE"}");

                return response;
            }
            catch (Exception e)
            {
                _logWrapper.Error(e);
                return null;
            }
        }

        /// <inheritdoc />
        public async Task<AsyncSignaturePostResponse> RequestAsyncSignature(string jsonPayload, string imgPath)
        {
            try
            {
                _logWrapper.Info("RemoteSignatureRestApiClient 'RequestAsyncSignature' is called");
                // Uses the same multipart helper as RequestSignature but targets the
                // async-signature endpoint and deserializes into AsyncSignaturePostResponse.
                var response = await RetryRequestAsync<AsyncSignaturePostResponse>(RestApiVersion.v3,
                    (httpClient) => postSignatureRequest(jsonPayload, imgPath, "hcp-proxy/engage-message/async-signature-requests", httpClient));
                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(RequestAsyncSignature)}' result: {response?.Status ?? "FAILURE"}");
                return response;
            }
            catch (Exception e)
            {
                _logWrapper.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Builds and sends a multipart/form-data POST with a "signatureRequest" JSON part and a
        /// "file" part whose filename is "banner". It returns the raw response for
        /// RetryRequestAsync to interpret.
        /// </summary>
        private async Task<HttpResponseMessage> postSignatureRequest(string jsonPayload, string imgPath, string requestUri, HttpClient httpClient)
        {
            // A null or empty path, or a path to a file that does not exist, takes the placeholder
            // branch, so the file part is sent in every case.
            if (string.IsNullOrEmpty(imgPath) || !File.Exists(imgPath))
            {
                // The placeholder is a 1x1 ARGB bitmap that is painted white and then encoded as
                // PNG into memory.
                var img = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
                using (var graphics = Graphics.FromImage(img))
                using (var ms = new MemoryStream())
                {
                    var multiPartContent = new MultipartFormDataContent();
                    var brushColor = new Rectangle(0, 0, 1, 1);
                    graphics.FillRectangle(Brushes.White, brushColor);
                    img.Save(ms, ImageFormat.Png);
                    // Save leaves the stream positioned at its end; without rewinding,
                    // StreamContent would read nothing and send an empty file part.
                    ms.Seek(0, SeekOrigin.Begin);
                    multiPartContent.Add(new StringContent(jsonPayload, Encoding.UTF8, "application/json"), "signatureRequest");
                    var fileContent = new StreamContent(ms);
                    // Both branches give the file part the same content type and disposition, so
                    // the server sees identical part headers for a real image and for the
                    // placeholder.
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("multipart/form-data");
                    fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    { 
                        FileName = "banner",
                        Name = "file"
                    };
                    multiPartContent.Add(fileContent, "file");
                    // Awaiting inside the using blocks keeps the graphics object and the memory
                    // stream alive until the body has been sent; returning the task without
                    // awaiting would dispose the stream first.
                    return await httpClient.PostAsync(requestUri, multiPartContent);
                }
            }
            else
            {
                // FileMode.Open throws if the file disappears between the Exists check and this
                // line; the exception leaves this method.
                using (FileStream fs = new FileStream(imgPath, FileMode.Open))
                {
                    var multiPartContent = new MultipartFormDataContent();
                    multiPartContent.Add(new StringContent(jsonPayload, Encoding.UTF8, "application/json"), "signatureRequest");
                    StreamContent fileContent = new StreamContent(fs);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("multipart/form-data");
                    fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        FileName = "banner",
                        Name = "file"
                    };
                    multiPartContent.Add(fileContent, "file");
                    // As in the placeholder branch, the await keeps the file stream open until
                    // PostAsync has read it.
                    return await httpClient.PostAsync(requestUri, multiPartContent);
                }
            }
        }

        /// <inheritdoc />
        public async Task<CreateAsyncSignatureRequestChannelResponse> CreateAsyncSignatureRequestChannel(string jsonPayload)
        {
            try
            {
                _logWrapper.Info("RemoteSignatureRestApiClient 'CreateAsyncSignatureRequestChannel' is called");
                var response = await RetryRequestAsync<CreateAsyncSignatureRequestChannelResponse>(RestApiVersion.v3,
                    async (httpClient) =>
                    {
                        // The content is created inside the lambda, so each invocation of the
                        // lambda gets a fresh StringContent.
                        StringContent content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                        return await httpClient.PostAsync($"hcp-proxy/channels", content);
                    });
                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(CreateAsyncSignatureRequestChannel)}' result: {response?.Status ?? "FAILURE"}");
                return response;
            }
            catch (Exception e)
            {
                _logWrapper.Error(e);
                return null;
            }
        }

        /// <inheritdoc />
        public async Task<CheckAsyncChannelStatusResponse> CheckAsyncChannelStatus(string channelId)
        {
            try
            {
                _logWrapper.Info("RemoteSignatureRestApiClient 'CheckAsyncChannelStatus' is called");
                // The channel id is concatenated onto hcp-proxy/channels/ with no check, so a null
                // id requests the collection path itself.
                var response = await RetryRequestAsync<CheckAsyncChannelStatusResponse>(RestApiVersion.v3,
                    async (httpClient) => await httpClient.GetAsync($"hcp-proxy/channels/" + channelId));
                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(CheckAsyncChannelStatus)}' result: {response?.Status ?? "FAILURE"}");

                return response;
            }
            catch (Exception e)
            {
                _logWrapper.Error(e);
                return null;
            }
        }

        /// <inheritdoc />
        public async Task<RemoteSignatureCaptureResponse> CheckForAsyncSignatureCapture(string signId)
        {
            // A null or empty signId returns null before anything is logged or sent.
            if (string.IsNullOrEmpty(signId))
                return null;
            try
            {
                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(CheckForAsyncSignatureCapture)}' is called for signId: {signId}");

                var response = await RetryRequestAsync<RemoteSignatureCaptureResponse>(RestApiVersion.v3,
                    async (httpClient) => await httpClient.GetAsync($"hcp-proxy/engage-message/async-signature-requests/{signId}"));

                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(CheckForAsyncSignatureCapture)}' result: {response?.Status ?? "FAILURE"}");

                return response;
            }
            catch (Exception e)
            {
                _logWrapper.Error(e);
                return null;
            }
        }

        /// <inheritdoc />
        public async Task<RemoteSignatureCaptureResponse> CheckForSignatureCapture(string signId)
        {
            try
            {
                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(CheckForSignatureCapture)}' is called for signId: {signId}");

                // Unlike CheckForAsyncSignatureCapture, this method logs the call first and only
                // then rejects an empty signId.
                if (string.IsNullOrEmpty(signId))
                    return null;

                var response = await RetryRequestAsync<RemoteSignatureCaptureResponse>(RestApiVersion.v3,
                    async (httpClient) => await httpClient.GetAsync($"hcp-proxy/signatures/{signId}"));

                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(CheckForSignatureCapture)}' result: {response?.Status ?? "FAILURE"}");

                return response;
            }
            catch (Exception e)
            {
                _logWrapper.Error(e);
                return null;
            }
        }

        /// <inheritdoc />
        public async Task<RemoteSignatureCancelResponse> CancelSignatureCapture(string signId)
        {
            try
            {
                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(CancelSignatureCapture)}' is called for signId: {signId}");

                if (string.IsNullOrEmpty(signId))
                    return null;

                // Cancelling is a DELETE on the signature-requests path, the same resource family
                // that RequestSignature posts to.
                var response = await RetryRequestAsync<RemoteSignatureCancelResponse>(RestApiVersion.v3,
                    async (httpClient) => await httpClient.DeleteAsync($"hcp-proxy/signature-requests/{signId}"));

                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(CancelSignatureCapture)}' result: {response?.Status ?? "FAILURE"}");

                return response;
            }
            catch (Exception e)
            {
                _logWrapper.Error(e);
                return null;
            }
        }

        /// <inheritdoc />
        public async Task<RemoteSignatureAttendeesResponse> GetRemoteSignatureAttendees(string tortenexRemoteMeetingId)
        {
            try
            {
                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(GetRemoteSignatureAttendees)}' is called for meeting id: {tortenexRemoteMeetingId}");

                // The meeting id is interpolated unchecked; a null id becomes an empty segment,
                // giving hcp-proxy/attendees/.
                var response = await RetryRequestAsync<RemoteSignatureAttendeesResponse>(RestApiVersion.v3,
                    async (httpClient) => await httpClient.GetAsync($"hcp-proxy/attendees/{tortenexRemoteMeetingId}"));

                _logWrapper.Info($"{nameof(RemoteSignatureRestApiClient)} '{nameof(GetRemoteSignatureAttendees)}' result: {response?.Status ?? "FAILURE"}");

                return response;
            }
            catch (Exception e)
            {
                _logWrapper.Error(e);
                return null;
            }
        }
    }
}
