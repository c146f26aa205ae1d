using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatHistory.Item
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v1\ai\chat-history\{conversation_id}
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class WithConversation_ItemRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Instantiates a new <see cref="SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatHistory.Item.WithConversation_ItemRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public WithConversation_ItemRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/chat-history/{conversation_id}", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatHistory.Item.WithConversation_ItemRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public WithConversation_ItemRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/chat-history/{conversation_id}", rawUrl)
        {
        }
        /// <summary>
        /// Delete the message history of a conversation.
        /// </summary>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        /// <returns>A <see cref="global::System.IO.Stream"/></returns>
        /// <exception cref="global::Microsoft.Kiota.Abstractions.ApiException">When receiving a failed response</exception>
        public async Task<Stream?> DeleteAsync(Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            // No body is sent; the conversation to delete comes only from the conversation_id path
            // parameter.
            RequestInformation requestInfo = ToDeleteRequestInformation(requestConfiguration);
            // As with the chat calls, only 422 is mapped to IrregularFinishErrorResponse; other
            // failures raise ApiException.
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>>
            {
                { "422", global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse.CreateFromDiscriminatorValue },
            };
            // The reply is returned as a raw stream and is not parsed; the caller must dispose it,
            // and it may be null for an empty reply.
            return await RequestAdapter.SendPrimitiveAsync<Stream>(requestInfo, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Delete the message history of a conversation.
        /// </summary>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <returns>A <see cref="RequestInformation"/></returns>
        public RequestInformation ToDeleteRequestInformation(Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default)
        {
            // The URL template needs conversation_id in PathParameters; building through the
            // history indexer supplies it.
            RequestInformation requestInfo = new RequestInformation(Method.DELETE, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            // Accept is only a default; a header set by requestConfiguration above is kept because
            // TryAdd does not replace it.
            requestInfo.Headers.TryAdd("Accept", "application/json");
            return requestInfo;
        }
        /// <returns>A <see cref="WithConversation_ItemRequestBuilder"/></returns>
        public WithConversation_ItemRequestBuilder WithUrl(string rawUrl)
        {
            // The new builder uses rawUrl as is, so the conversation id must already be in that
            // URL.
            return new SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatHistory.Item.WithConversation_ItemRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// Delete the message history of a conversation.
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        #pragma warning disable CS1591
        internal class WithConversation_ItemRequestBuilderDeleteRequestConfiguration : RequestConfiguration<DefaultQueryParameters>
        #pragma warning restore CS1591
        {
        }
    }
}
