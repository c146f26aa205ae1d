using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Threading;
using System.Threading.Tasks;
using global::SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V2.Ai.Transposition.Call2__v
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v2\ai\transposition\call2__v
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
#pragma warning disable CS1591
    internal class Call2__vRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V2.Ai.Transposition.Call2__v.Call2__vRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public Call2__vRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v2/ai/transposition/call2__v", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V2.Ai.Transposition.Call2__v.Call2__vRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public Call2__vRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v2/ai/transposition/call2__v", rawUrl)
        {
        }
        /// <summary>
        /// 上次呼叫操作的转译，供当日后续沟通参考。
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.TranspositionResultV2"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        /// <exception cref="global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse">When receiving a 422 status code</exception>
        public async Task<global::SeltaVo.AI.OpenAPI.Models.TranspositionResultV2?> PostAsync(global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            // The body is checked here as well as in ToPostRequestInformation so a null fails
            // before any request or error map is built; the caller sees ArgumentNullException, not
            // a serialization failure.
            if(body == null) throw new ArgumentNullException(nameof(body));
            // Building the request is kept in its own public method so callers can inspect or
            // batch the same request without sending it.
            var requestInfo = ToPostRequestInformation(body, requestConfiguration);
            // Only status 422 maps to a typed error: such a response is parsed into
            // IrregularFinishErrorResponse and thrown. Other failing statuses fall to the
            // adapter's default handling, which knows nothing of this type.
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>>
            {
                { "422", global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse.CreateFromDiscriminatorValue },
            };
            // The result is nullable because the adapter can return null for an empty response
            // body. ConfigureAwait(false) keeps the continuation off the caller's context, so UI
            // callers that block on this do not deadlock.
            return await this.RequestAdapter.SendAsync<global::SeltaVo.AI.OpenAPI.Models.TranspositionResultV2>(requestInfo, global::SeltaVo.AI.OpenAPI.Models.TranspositionResultV2.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// 上次呼叫操作的转译，供当日后续沟通参考。
        /// </summary>
        /// <returns>A <see cref="RequestInformation"/></returns>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public RequestInformation ToPostRequestInformation(global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default)
        {
            if(body == null) throw new ArgumentNullException(nameof(body));
            // The URL template, including the {+baseurl} placeholder, is expanded later by the
            // adapter from PathParameters, so the base URL must already be in those parameters.
            var requestInfo = new RequestInformation(Method.POST, UrlTemplate, PathParameters);
            // Caller configuration is applied before the Accept header; TryAdd then leaves any
            // Accept the caller set untouched.
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            // The body is serialized as JSON at this point, so later changes to the body object do
            // not alter this request.
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            return requestInfo;
        }
        /// <summary>
        /// Returns a request builder with the provided arbitrary URL. Using this method means any other path or query parameters are ignored.
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Api.V2.Ai.Transposition.Call2__v.Call2__vRequestBuilder"/></returns>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        public global::SeltaVo.AI.OpenAPI.Api.V2.Ai.Transposition.Call2__v.Call2__vRequestBuilder WithUrl(string rawUrl)
        {
            // The raw URL replaces the template entirely; path parameters held by this builder are
            // dropped.
            return new global::SeltaVo.AI.OpenAPI.Api.V2.Ai.Transposition.Call2__v.Call2__vRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// 上次呼叫操作的转译，供当日后续沟通参考。
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
        #pragma warning disable CS1591
        internal class Call2__vRequestBuilderPostRequestConfiguration : RequestConfiguration<DefaultQueryParameters>
        {
        }
    }
}
#pragma warning restore CS0618
#pragma warning restore CS1591
