using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Threading;
using System.Threading.Tasks;
using global::SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V1.Ai.ToolResult
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v1\ai\tool-result
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
#pragma warning disable CS1591
    internal class ToolResultRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ToolResult.ToolResultRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ToolResultRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/tool-result", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ToolResult.ToolResultRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ToolResultRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/tool-result", rawUrl)
        {
        }
        /// <summary>
        /// 提交工具执行结果，返回助手的后续回复。
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        /// <exception cref="global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse">When receiving a 422 status code</exception>
        public async Task<global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse?> PostAsync(global::SeltaVo.AI.OpenAPI.Models.MobileToolResultRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            // The body is checked here as well as in ToPostRequestInformation so a null fails
            // before any request or error map is built.
            if(body == null) throw new ArgumentNullException(nameof(body));
            var requestInfo = ToPostRequestInformation(body, requestConfiguration);
            // As with chat, only 422 becomes a typed IrregularFinishErrorResponse exception; other
            // statuses use the adapter's default handling.
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>>
            {
                { "422", global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse.CreateFromDiscriminatorValue },
            };
            // The reply is the same MobileChatResponse a chat turn returns, so a tool result can
            // itself produce a further assistant reply to handle in the same way. Null is possible
            // on an empty body.
            return await this.RequestAdapter.SendAsync<global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse>(requestInfo, global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// 提交工具执行结果，返回助手的后续回复。
        /// </summary>
        /// <returns>A <see cref="RequestInformation"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public RequestInformation ToPostRequestInformation(global::SeltaVo.AI.OpenAPI.Models.MobileToolResultRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default)
        {
            if(body == null) throw new ArgumentNullException(nameof(body));
            var requestInfo = new RequestInformation(Method.POST, UrlTemplate, PathParameters);
            // Applied before the Accept header so a caller-set Accept survives the TryAdd.
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            return requestInfo;
        }
        /// <summary>
        /// Returns a request builder with the provided arbitrary URL. Using this method means any other path or query parameters are ignored.
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ToolResult.ToolResultRequestBuilder"/></returns>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ToolResult.ToolResultRequestBuilder WithUrl(string rawUrl)
        {
            // Path parameters are dropped when a raw URL is used.
            return new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ToolResult.ToolResultRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// 提交工具执行结果，返回助手的后续回复。
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
        #pragma warning disable CS1591
        internal class ToolResultRequestBuilderPostRequestConfiguration : RequestConfiguration<DefaultQueryParameters>
        {
        }
    }
}
#pragma warning restore CS0618
#pragma warning restore CS1591
