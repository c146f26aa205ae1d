using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using global::SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V1.Ai.Transposition
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v1\ai\transposition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
#pragma warning disable CS1591
    internal class TranspositionRequestBuilder : BaseRequestBuilder
    {
        /// <summary>The call2__v property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Transposition.Call2__v.Call2__vRequestBuilder Call2__v
        {
            // A new builder is built on every access; it carries the parameters of this level,
            // which the path needs no more of.
            get => new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Transposition.Call2__v.Call2__vRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Transposition.TranspositionRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public TranspositionRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/transposition", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Transposition.TranspositionRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public TranspositionRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/transposition", rawUrl)
        {
        }
    }
}
#pragma warning restore CS0618
#pragma warning restore CS1591
