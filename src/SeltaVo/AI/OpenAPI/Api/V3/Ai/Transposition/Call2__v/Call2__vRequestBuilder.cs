using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System;
using SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V3.Ai.Transposition.Call2__v {
    /// <summary>
    /// Builds and executes requests for operations under \api\v3\ai\transposition\call2__v
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class Call2__vRequestBuilder : BaseRequestBuilder {
        /// <summary>
        /// Instantiates a new <see cref="Call2__vRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public Call2__vRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v3/ai/transposition/call2__v", pathParameters) {
        }
        /// <summary>
        /// Instantiates a new <see cref="Call2__vRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public Call2__vRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v3/ai/transposition/call2__v", rawUrl) {
        }
        /// <summary>
        /// Convert provided text to the warmer, cooler version or to one of the Content Variations of the Call1 Word Document Object
        /// </summary>
        /// <returns>A <see cref="TranspositionResultV2"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        /// <exception cref="System.ArgumentNullException">When argument is null</exception>
        /// <exception cref="Microsoft.Kiota.Abstractions.ApiException">When receiving a failed response</exception>
        public async Task<TranspositionResultV2?> PostAsync(CallTranspositionRequestV3 body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default) {
#nullable enable
            // Fails before any request is built, so a null body never reaches the adapter.
            _ = body ?? throw new ArgumentNullException(nameof(body));
#nullable restore
            // Request construction lives in its own method so callers can inspect or send the
            // request themselves.
            var requestInfo = ToPostRequestInformation(body, requestConfiguration);
            // Only a 422 reply is turned into the typed IrregularFinishErrorResponse; other
            // failure codes get the adapter's own handling.
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>> {
                { "422", SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse.CreateFromDiscriminatorValue },
            };
            // The result may be null when the service returns no body.
            return await RequestAdapter.SendAsync<TranspositionResultV2>(requestInfo, TranspositionResultV2.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Convert provided text to the warmer, cooler version or to one of the Content Variations of the Call1 Word Document Object
        /// </summary>
        /// <returns>A <see cref="RequestInformation"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <exception cref="System.ArgumentNullException">When argument is null</exception>
        public RequestInformation ToPostRequestInformation(CallTranspositionRequestV3 body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default) {
#nullable enable
            // Checked again here because this method is public and can be called directly.
            _ = body ?? throw new ArgumentNullException(nameof(body));
#nullable restore
            // The URL template and path parameters come from this builder, so "{+baseurl}" must
            // already be in PathParameters.
            var requestInfo = new RequestInformation(Method.POST, UrlTemplate, PathParameters);
            // The caller's configuration is applied before the Accept header is set, and TryAdd
            // leaves a caller-set Accept unchanged.
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            // The body is serialized as JSON through the adapter's serialization writer.
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            return requestInfo;
        }
        /// <summary>
        /// Returns a request builder with the provided arbitrary URL. Using this method means any other path or query parameters are ignored.
        /// </summary>
        /// <returns>A <see cref="Call2__vRequestBuilder"/></returns>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        public Call2__vRequestBuilder WithUrl(string rawUrl) {
            // The new builder uses only rawUrl; this builder's path parameters are not carried
            // over.
            return new Call2__vRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// Convert provided text to the warmer, cooler version or to one of the Content Variations of the Call1 Word Document Object
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        internal class Call2__vRequestBuilderPostRequestConfiguration : RequestConfiguration<DefaultQueryParameters> {
        }
    }
}
