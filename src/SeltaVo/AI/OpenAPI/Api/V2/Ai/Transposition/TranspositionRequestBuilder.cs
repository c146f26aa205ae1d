using Microsoft.Kiota.Abstractions;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Api.V2.Ai.Transposition {
    /// <summary>
    /// Builds and executes requests for operations under \api\v2\ai\transposition
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class TranspositionRequestBuilder : BaseRequestBuilder {
        /// <summary>The call2__v property</summary>
        public SeltaVo.AI.OpenAPI.Api.V2.Ai.Transposition.Call2__v.Call2__vRequestBuilder Call2__v {
            // The child extends the template with "/call2__v"; each access creates a new instance.
            get => new SeltaVo.AI.OpenAPI.Api.V2.Ai.Transposition.Call2__v.Call2__vRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>
        /// Instantiates a new <see cref="TranspositionRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public TranspositionRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v2/ai/transposition", pathParameters) {
        }
        /// <summary>
        /// Instantiates a new <see cref="TranspositionRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public TranspositionRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v2/ai/transposition", rawUrl) {
        }
    }
}
