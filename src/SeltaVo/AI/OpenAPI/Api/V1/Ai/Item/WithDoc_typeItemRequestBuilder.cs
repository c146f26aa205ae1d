using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using global::SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V1.Ai.Item
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v1\ai\{doc_type}
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
#pragma warning disable CS1591
    internal class WithDoc_typeItemRequestBuilder : BaseRequestBuilder
    {
        /// <summary>The chatHistory property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.ChatHistoryRequestBuilder ChatHistory
        {
            // The doc_type parameter already added by the parent indexer travels on in
            // PathParameters and fills {doc_type} in the child's template.
            get => new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.ChatHistoryRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.WithDoc_typeItemRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public WithDoc_typeItemRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/{doc_type}", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.WithDoc_typeItemRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public WithDoc_typeItemRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/{doc_type}", rawUrl)
        {
        }
    }
}
#pragma warning restore CS0618
#pragma warning restore CS1591
