using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Threading;
using System.Threading.Tasks;
using global::SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v1\ai\{doc_type}\chat-history
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
#pragma warning disable CS1591
    internal class ChatHistoryRequestBuilder : BaseRequestBuilder
    {
        /// <summary>The messages property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Messages.MessagesRequestBuilder Messages
        {
            // A new child builder is created on each access; it inherits both doc_type and the
            // adapter.
            get => new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Messages.MessagesRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>Gets an item from the SeltaVo.AI.OpenAPI.api.v1.ai.item.chatHistory.item collection</summary>
        /// <param name="position">会话 ID（conversationId）。</param>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.WithConversation_ItemRequestBuilder"/></returns>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.WithConversation_ItemRequestBuilder this[string position]
        {
            get
            {
                // The parameters are copied so that conversation_id is added only for this child
                // and the chat-history builder stays reusable for other conversations.
                var urlTplParams = new Dictionary<string, object>(PathParameters);
                // The key must be conversation_id to match the child's URL template; Add throws if
                // a conversation_id is already present.
                urlTplParams.Add("conversation_id", position);
                return new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.WithConversation_ItemRequestBuilder(urlTplParams, RequestAdapter);
            }
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.ChatHistoryRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ChatHistoryRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/{doc_type}/chat-history", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.ChatHistoryRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ChatHistoryRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/{doc_type}/chat-history", rawUrl)
        {
        }
        /// <summary>
        /// 返回当前 docType 下的会话列表。
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.ConversationListResponse"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        /// <exception cref="global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse">When receiving a 422 status code</exception>
        public async Task<global::SeltaVo.AI.OpenAPI.Models.ConversationListResponse?> GetAsync(Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            // There is no body, so there is no null check. If this builder lacks doc_type (e.g. it
            // was built from parameters without it), the {doc_type} segment cannot be filled from
            // real data.
            var requestInfo = ToGetRequestInformation(requestConfiguration);
            // A 422 here is also parsed into IrregularFinishErrorResponse and thrown, even though
            // this is only a list read.
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>>
            {
                { "422", global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse.CreateFromDiscriminatorValue },
            };
            // The list is returned nullable because the adapter can yield null for an empty
            // response body.
            return await this.RequestAdapter.SendAsync<global::SeltaVo.AI.OpenAPI.Models.ConversationListResponse>(requestInfo, global::SeltaVo.AI.OpenAPI.Models.ConversationListResponse.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// 返回当前 docType 下的会话列表。
        /// </summary>
        /// <returns>A <see cref="RequestInformation"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public RequestInformation ToGetRequestInformation(Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default)
        {
            var requestInfo = new RequestInformation(Method.GET, UrlTemplate, PathParameters);
            // Query options and headers from the caller are applied before the default Accept,
            // which TryAdd will not overwrite.
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            return requestInfo;
        }
        /// <summary>
        /// Returns a request builder with the provided arbitrary URL. Using this method means any other path or query parameters are ignored.
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.ChatHistoryRequestBuilder"/></returns>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.ChatHistoryRequestBuilder WithUrl(string rawUrl)
        {
            // A raw URL bypasses the doc_type template, so whatever doc_type this builder held is
            // ignored.
            return new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.ChatHistoryRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// 返回当前 docType 下的会话列表。
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
        #pragma warning disable CS1591
        internal class ChatHistoryRequestBuilderGetRequestConfiguration : RequestConfiguration<DefaultQueryParameters>
        {
        }
    }
}
#pragma warning restore CS0618
#pragma warning restore CS1591
