using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Threading;
using System.Threading.Tasks;
using global::SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V2.Ai.Chat
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v2\ai\chat
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
#pragma warning disable CS1591
    internal class ChatRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V2.Ai.Chat.ChatRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ChatRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v2/ai/chat", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V2.Ai.Chat.ChatRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ChatRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v2/ai/chat", rawUrl)
        {
        }
        /// <summary>
        /// 以 message 触发一轮 Agent 对话；返回本轮异常提示与助手回复。
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        /// <exception cref="global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse">When receiving a 422 status code</exception>
        public async Task<global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse?> PostAsync(global::SeltaVo.AI.OpenAPI.Models.MobileChatRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            // The body is checked here as well as in ToPostRequestInformation so a null fails
            // before any request or error map is built.
            if(body == null) throw new ArgumentNullException(nameof(body));
            // Sending reuses the same request construction callers get from
            // ToPostRequestInformation, so both paths always produce an identical request.
            var requestInfo = ToPostRequestInformation(body, requestConfiguration);
            // Only a 422 response is turned into a typed IrregularFinishErrorResponse exception;
            // other error statuses go through the adapter's default handling.
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>>
            {
                { "422", global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse.CreateFromDiscriminatorValue },
            };
            // The reply type MobileChatResponse is shared with the tool-result endpoint, so a chat
            // turn and a tool-result follow-up can be handled by the same code. Null is possible
            // when the response has no body.
            return await this.RequestAdapter.SendAsync<global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse>(requestInfo, global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// 以 message 触发一轮 Agent 对话；返回本轮异常提示与助手回复。
        /// </summary>
        /// <returns>A <see cref="RequestInformation"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public RequestInformation ToPostRequestInformation(global::SeltaVo.AI.OpenAPI.Models.MobileChatRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default)
        {
            if(body == null) throw new ArgumentNullException(nameof(body));
            var requestInfo = new RequestInformation(Method.POST, UrlTemplate, PathParameters);
            // Configuration is applied first; TryAdd then keeps a caller-supplied Accept header
            // rather than overwriting it.
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            // The body is serialized to JSON now, at build time, not when the request is sent.
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            return requestInfo;
        }
        /// <summary>
        /// Returns a request builder with the provided arbitrary URL. Using this method means any other path or query parameters are ignored.
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Api.V2.Ai.Chat.ChatRequestBuilder"/></returns>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        public global::SeltaVo.AI.OpenAPI.Api.V2.Ai.Chat.ChatRequestBuilder WithUrl(string rawUrl)
        {
            // Any path parameters held by this builder are ignored once a raw URL is given.
            return new global::SeltaVo.AI.OpenAPI.Api.V2.Ai.Chat.ChatRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// 以 message 触发一轮 Agent 对话；返回本轮异常提示与助手回复。
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
        #pragma warning disable CS1591
        internal class ChatRequestBuilderPostRequestConfiguration : RequestConfiguration<DefaultQueryParameters>
        {
        }
    }
}
#pragma warning restore CS0618
#pragma warning restore CS1591
