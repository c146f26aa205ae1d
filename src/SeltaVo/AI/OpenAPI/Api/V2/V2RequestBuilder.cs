using Microsoft.Kiota.Abstractions;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Api.V2 {
    /// <summary>
    /// Builds and executes requests for operations under \api\v2
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class V2RequestBuilder : BaseRequestBuilder {
        /// <summary>The ai property</summary>
        public SeltaVo.AI.OpenAPI.Api.V2.Ai.AiRequestBuilder Ai {
            // Builds a fresh child each time, extending "{+baseurl}/api/v2" with "/ai".
            get => new SeltaVo.AI.OpenAPI.Api.V2.Ai.AiRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>
        /// Instantiates a new <see cref="V2RequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public V2RequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v2", pathParameters) {
        }
        /// <summary>
        /// Instantiates a new <see cref="V2RequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public V2RequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v2", rawUrl) {
        }
    }
}
