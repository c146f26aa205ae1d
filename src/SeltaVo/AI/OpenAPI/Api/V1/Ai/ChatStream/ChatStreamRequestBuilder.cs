using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatStream
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v1\ai\chat-stream
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class ChatStreamRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Instantiates a new <see cref="SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatStream.ChatStreamRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ChatStreamRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/chat-stream", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatStream.ChatStreamRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ChatStreamRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/chat-stream", rawUrl)
        {
        }
        /// <summary>
        /// Process an AI chat request.
        /// </summary>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        /// <returns>A <see cref="global::System.IO.Stream"/></returns>
        /// <exception cref="global::Microsoft.Kiota.Abstractions.ApiException">When receiving a failed response</exception>
        public async Task<Stream?> PostAsync(MobileChatRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            // Checked before the request is built, so a null body never opens a stream.
            _ = body ?? throw new ArgumentNullException(nameof(body));
            RequestInformation requestInfo = ToPostRequestInformation(body, requestConfiguration);
            // A 422 reply is parsed as IrregularFinishErrorResponse even though success returns a
            // raw stream, which is why Accept also lists application/json.
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>>
            {
                { "422", global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse.CreateFromDiscriminatorValue },
            };
            // The raw response stream is returned unparsed; the caller reads the event stream and
            // owns disposing it.
            return await RequestAdapter.SendPrimitiveAsync<Stream>(requestInfo, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Process an AI chat request.
        /// </summary>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <returns>A <see cref="RequestInformation"/></returns>
        public RequestInformation ToPostRequestInformation(MobileChatRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default)
        {
            _ = body ?? throw new ArgumentNullException(nameof(body));
            RequestInformation requestInfo = new RequestInformation(Method.POST, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            // Both event-stream and JSON are accepted, so the server can stream a reply or answer
            // with a JSON error on the same call.
            requestInfo.Headers.TryAdd("Accept", "text/event-stream, application/json");
            // The request body is the same MobileChatRequest as the non-streaming endpoint; only
            // the reply format differs.
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            return requestInfo;
        }
        /// <returns>A <see cref="ChatStreamRequestBuilder"/></returns>
        public ChatStreamRequestBuilder WithUrl(string rawUrl)
        {
            // Sends to rawUrl as given; path parameters from this builder are not carried over.
            return new SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatStream.ChatStreamRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// Process an AI chat request.
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        #pragma warning disable CS1591
        internal class ChatStreamRequestBuilderPostRequestConfiguration : RequestConfiguration<DefaultQueryParameters>
        #pragma warning restore CS1591
        {
        }
    }
}
