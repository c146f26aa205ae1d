using Microsoft.Kiota.Abstractions;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatHistory
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v1\ai\chat-history
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class ChatHistoryRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Gets an item from the SeltaVo.AI.OpenAPI.api.v1.ai.chat_history.item collection
        /// </summary>
        /// <param name="position">Unique identifier item</param>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatHistory.Item.WithConversation_ItemRequestBuilder"/></returns>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatHistory.Item.WithConversation_ItemRequestBuilder this[string position]
        {
            // Each access makes a new builder, so the indexer can be used for many conversations
            // without shared state.
            get
            {
                // The parent's path parameters are copied so that adding conversation_id does not
                // change this builder's dictionary.
                var urlTplParams = new Dictionary<string, object>(PathParameters);
                // Add throws if conversation_id is already present in the copied parameters; the
                // value fills the {conversation_id} segment of the child template.
                urlTplParams.Add("conversation_id", position);
                return new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatHistory.Item.WithConversation_ItemRequestBuilder(urlTplParams, RequestAdapter);
            }
        }
        /// <summary>
        /// Instantiates a new <see cref="SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatHistory.ChatHistoryRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ChatHistoryRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/chat-history", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatHistory.ChatHistoryRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ChatHistoryRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/chat-history", rawUrl)
        {
        }
    }
}
