using Microsoft.Kiota.Abstractions;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Api.V3.Ai {
    /// <summary>
    /// Builds and executes requests for operations under \api\v3\ai
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class AiRequestBuilder : BaseRequestBuilder {
        /// <summary>The transposition property</summary>
        public SeltaVo.AI.OpenAPI.Api.V3.Ai.Transposition.TranspositionRequestBuilder Transposition {
            // The child builder extends the template with "/transposition" and shares this
            // builder's path parameters and adapter.
            get => new SeltaVo.AI.OpenAPI.Api.V3.Ai.Transposition.TranspositionRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>
        /// Instantiates a new <see cref="AiRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public AiRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v3/ai", pathParameters) {
        }
        /// <summary>
        /// Instantiates a new <see cref="AiRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public AiRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v3/ai", rawUrl) {
        }
    }
}
