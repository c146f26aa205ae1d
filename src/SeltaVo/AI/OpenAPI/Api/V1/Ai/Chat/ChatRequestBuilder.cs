using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V1.Ai.Chat
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v1\ai\chat
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class ChatRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Instantiates a new <see cref="SeltaVo.AI.OpenAPI.Api.V1.Ai.Chat.ChatRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ChatRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/chat", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="SeltaVo.AI.OpenAPI.Api.V1.Ai.Chat.ChatRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ChatRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/chat", rawUrl)
        {
        }
        /// <summary>
        /// Process an AI chat request.
        /// </summary>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        /// <returns>A <see cref="MobileChatResponse"/></returns>
        /// <exception cref="global::Microsoft.Kiota.Abstractions.ApiException">When receiving a failed response</exception>
        public async Task<MobileChatResponse?> PostAsync(MobileChatRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            // A null body fails here, before any request is built or sent, so no half-formed call
            // reaches the server.
            _ = body ?? throw new ArgumentNullException(nameof(body));
#pragma warning disable CS0618
            RequestInformation requestInfo = ToPostRequestInformation(body, requestConfiguration);
            // Only a 422 reply is parsed into IrregularFinishErrorResponse and thrown as that
            // type; other failure codes are raised as the adapter's general ApiException.
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>>
            {
                { "422", global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse.CreateFromDiscriminatorValue },
            };
            // The JSON body is parsed into MobileChatResponse; the result may be null when the
            // reply has no content.
            return await RequestAdapter.SendAsync(requestInfo, MobileChatResponse.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
#pragma warning restore CS0618
        }
        /// <summary>
        /// Process an AI chat request.
        /// </summary>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <returns>A <see cref="RequestInformation"/></returns>
        public RequestInformation ToPostRequestInformation(MobileChatRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default)
        {
            // This builder checks the body on its own as well, because callers may use it directly
            // without going through PostAsync.
            _ = body ?? throw new ArgumentNullException(nameof(body));
            RequestInformation requestInfo = new RequestInformation(Method.POST, UrlTemplate, PathParameters);
            // Caller configuration is applied first, so a caller's own Accept header wins over the
            // default added next, since TryAdd does not overwrite.
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            // The body is serialized as JSON by the adapter's serializer for that content type.
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            return requestInfo;
        }
        /// <returns>A <see cref="ChatRequestBuilder"/></returns>
        public ChatRequestBuilder WithUrl(string rawUrl)
        {
            // The new builder ignores the template and path parameters and sends to rawUrl as
            // given, keeping only the adapter.
            return new SeltaVo.AI.OpenAPI.Api.V1.Ai.Chat.ChatRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// Process an AI chat request.
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        #pragma warning disable CS1591
        internal class ChatRequestBuilderPostRequestConfiguration : RequestConfiguration<DefaultQueryParameters>
        #pragma warning restore CS1591
        {
        }
    }
}
