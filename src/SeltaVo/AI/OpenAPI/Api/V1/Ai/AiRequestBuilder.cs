using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using global::SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V1.Ai
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v1\ai
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
#pragma warning disable CS1591
    internal class AiRequestBuilder : BaseRequestBuilder
    {
        /// <summary>The agenticEmail property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.AgenticEmail.AgenticEmailRequestBuilder AgenticEmail
        {
            // Child builders receive the same PathParameters dictionary; they only read it, and
            // the indexer below copies it before adding.
            get => new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.AgenticEmail.AgenticEmailRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>The chat property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Chat.ChatRequestBuilder Chat
        {
            get => new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Chat.ChatRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>The chatStream property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatStream.ChatStreamRequestBuilder ChatStream
        {
            get => new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ChatStream.ChatStreamRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>The compliance property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Compliance.ComplianceRequestBuilder Compliance
        {
            get => new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Compliance.ComplianceRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>The help property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Help.HelpRequestBuilder Help
        {
            get => new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Help.HelpRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>The insightQuality property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.InsightQuality.InsightQualityRequestBuilder InsightQuality
        {
            get => new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.InsightQuality.InsightQualityRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>The toolResult property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ToolResult.ToolResultRequestBuilder ToolResult
        {
            get => new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.ToolResult.ToolResultRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>The transposition property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Transposition.TranspositionRequestBuilder Transposition
        {
            get => new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Transposition.TranspositionRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>Gets an item from the SeltaVo.AI.OpenAPI.api.v1.ai.item collection</summary>
        /// <param name="position">Unique identifier of the item</param>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.WithDoc_typeItemRequestBuilder"/></returns>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.WithDoc_typeItemRequestBuilder this[string position]
        {
            get
            {
                // The parent's parameters are copied so that adding doc_type does not alter this
                // builder or other children sharing the same dictionary.
                var urlTplParams = new Dictionary<string, object>(PathParameters);
                // Add throws if doc_type is already in the parameters, e.g. when this builder was
                // created from parameters that already carry it.
                urlTplParams.Add("doc_type", position);
                // The doc_type value is filled into the {doc_type} segment of the URL template
                // when the request is built.
                return new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.WithDoc_typeItemRequestBuilder(urlTplParams, RequestAdapter);
            }
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.AiRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public AiRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.AiRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public AiRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai", rawUrl)
        {
        }
    }
}
#pragma warning restore CS0618
#pragma warning restore CS1591
