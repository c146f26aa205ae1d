using Microsoft.Kiota.Abstractions;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Api {
    /// <summary>
    /// Builds and executes requests for operations under \api
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class ApiRequestBuilder : BaseRequestBuilder {
        /// <summary>The v1 property</summary>
        public SeltaVo.AI.OpenAPI.Api.V1.V1RequestBuilder V1 {
            // Each access builds a new builder that shares this one's path parameters and adapter,
            // so nothing is cached here.
            get => new SeltaVo.AI.OpenAPI.Api.V1.V1RequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>The v2 property</summary>
        public SeltaVo.AI.OpenAPI.Api.V2.V2RequestBuilder V2 {
            // Makes a fresh V2 builder on every access, using the same path parameters and
            // adapter.
            get => new SeltaVo.AI.OpenAPI.Api.V2.V2RequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>The v3 property</summary>
        public SeltaVo.AI.OpenAPI.Api.V3.V3RequestBuilder V3 {
            // Makes a fresh V3 builder on every access, using the same path parameters and
            // adapter.
            get => new SeltaVo.AI.OpenAPI.Api.V3.V3RequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>
        /// Instantiates a new <see cref="ApiRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ApiRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api", pathParameters) {
        }
        /// <summary>
        /// Instantiates a new <see cref="ApiRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public ApiRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api", rawUrl) {
        }
    }
}
