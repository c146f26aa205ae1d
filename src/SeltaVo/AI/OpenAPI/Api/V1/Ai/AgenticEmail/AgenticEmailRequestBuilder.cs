using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V1.Ai.AgenticEmail
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v1\ai\agentic-email
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class AgenticEmailRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Instantiates a new <see cref="SeltaVo.AI.OpenAPI.Api.V1.Ai.AgenticEmail.AgenticEmailRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public AgenticEmailRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/agentic-email", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="SeltaVo.AI.OpenAPI.Api.V1.Ai.AgenticEmail.AgenticEmailRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public AgenticEmailRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/agentic-email", rawUrl)
        {
        }
        /// <summary>
        /// Process an agentic email request
        /// </summary>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        /// <returns>A <see cref="AgenticEmailResponse"/></returns>
        /// <exception cref="global::Microsoft.Kiota.Abstractions.ApiException">When receiving a failed response</exception>
        public async Task<AgenticEmailResponse?> PostAsync(AgenticEmailRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            // A null body fails here, before the request is built or sent.
            _ = body ?? throw new ArgumentNullException(nameof(body));
#pragma warning disable CS0618
            RequestInformation requestInfo = ToPostRequestInformation(body, requestConfiguration);
            // Only a 422 reply is turned into IrregularFinishErrorResponse; other failure codes
            // raise the general ApiException.
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>>
            {
                { "422", global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse.CreateFromDiscriminatorValue },
            };
            // The JSON reply is parsed into AgenticEmailResponse; null is possible for an empty
            // reply.
            return await RequestAdapter.SendAsync(requestInfo, AgenticEmailResponse.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
#pragma warning restore CS0618
        }
        /// <summary>
        /// Process an agentic email request
        /// </summary>
        /// <param name="body">The request body</param>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <returns>A <see cref="RequestInformation"/></returns>
        public RequestInformation ToPostRequestInformation(AgenticEmailRequest body, Action<RequestConfiguration<DefaultQueryParameters>>? requestConfiguration = default)
        {
            // Also checked here since this method is public and may be called without PostAsync.
            _ = body ?? throw new ArgumentNullException(nameof(body));
            RequestInformation requestInfo = new RequestInformation(Method.POST, UrlTemplate, PathParameters);
            // Caller configuration goes first so that its headers take precedence over the default
            // Accept added below.
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            // The body is written as JSON by the adapter's serializer.
            requestInfo.SetContentFromParsable(RequestAdapter, "application/json", body);
            return requestInfo;
        }
        /// <returns>A <see cref="AgenticEmailRequestBuilder"/></returns>
        public AgenticEmailRequestBuilder WithUrl(string rawUrl)
        {
            // Only the adapter is kept; requests go to rawUrl exactly as given.
            return new SeltaVo.AI.OpenAPI.Api.V1.Ai.AgenticEmail.AgenticEmailRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// Process an agentic email request
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
        #pragma warning disable CS1591
        internal class AgenticEmailRequestBuilderPostRequestConfiguration : RequestConfiguration<DefaultQueryParameters>
        #pragma warning restore CS1591
        {
        }
    }
}
