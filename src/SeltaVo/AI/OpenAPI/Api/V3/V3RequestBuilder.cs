using Microsoft.Kiota.Abstractions;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Api.V3 {
    /// <summary>
    /// Builds and executes requests for operations under \api\v3
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class V3RequestBuilder : BaseRequestBuilder {
        /// <summary>The ai property</summary>
        public SeltaVo.AI.OpenAPI.Api.V3.Ai.AiRequestBuilder Ai {
            // Passes on the path parameters and adapter; the child adds "/ai" to the
            // "{+baseurl}/api/v3" template.
            get => new SeltaVo.AI.OpenAPI.Api.V3.Ai.AiRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>
        /// Instantiates a new <see cref="V3RequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public V3RequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v3", pathParameters) {
        }
        /// <summary>
        /// Instantiates a new <see cref="V3RequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public V3RequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v3", rawUrl) {
        }
    }
}
