using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Threading;
using System.Threading.Tasks;
using global::SeltaVo.AI.OpenAPI.Models;
namespace SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.Messages
{
    /// <summary>
    /// Builds and executes requests for operations under \api\v1\ai\{doc_type}\chat-history\{conversation_id}\messages
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
#pragma warning disable CS1591
    internal class MessagesRequestBuilder : BaseRequestBuilder
    {
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.Messages.MessagesRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="pathParameters">Path parameters for the request</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public MessagesRequestBuilder(Dictionary<string, object> pathParameters, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/{doc_type}/chat-history/{conversation_id}/messages{?before*,limit*}", pathParameters)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.Messages.MessagesRequestBuilder"/> and sets the default values.
        /// </summary>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public MessagesRequestBuilder(string rawUrl, IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}/api/v1/ai/{doc_type}/chat-history/{conversation_id}/messages{?before*,limit*}", rawUrl)
        {
        }
        /// <summary>
        /// Returns one page of the conversation&apos;s messages, older than before when it is given.
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.ChatMessageListResponse"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        /// <param name="cancellationToken">Cancellation token to use when cancelling requests</param>
        /// <exception cref="global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse">When receiving a 422 status code</exception>
        public async Task<global::SeltaVo.AI.OpenAPI.Models.ChatMessageListResponse?> GetAsync(Action<RequestConfiguration<global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.Messages.MessagesRequestBuilder.MessagesRequestBuilderGetQueryParameters>>? requestConfiguration = default, CancellationToken cancellationToken = default)
        {
            var requestInfo = ToGetRequestInformation(requestConfiguration);
            var errorMapping = new Dictionary<string, ParsableFactory<IParsable>>
            {
                { "422", global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse.CreateFromDiscriminatorValue },
            };
            return await this.RequestAdapter.SendAsync<global::SeltaVo.AI.OpenAPI.Models.ChatMessageListResponse>(requestInfo, global::SeltaVo.AI.OpenAPI.Models.ChatMessageListResponse.CreateFromDiscriminatorValue, errorMapping, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Returns one page of the conversation&apos;s messages, older than before when it is given.
        /// </summary>
        /// <returns>A <see cref="RequestInformation"/></returns>
        /// <param name="requestConfiguration">Configuration for the request such as headers, query parameters, and middleware options.</param>
        public RequestInformation ToGetRequestInformation(Action<RequestConfiguration<global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.Messages.MessagesRequestBuilder.MessagesRequestBuilderGetQueryParameters>>? requestConfiguration = default)
        {
            var requestInfo = new RequestInformation(Method.GET, UrlTemplate, PathParameters);
            requestInfo.Configure(requestConfiguration);
            requestInfo.Headers.TryAdd("Accept", "application/json");
            return requestInfo;
        }
        /// <summary>
        /// Returns a request builder with the provided arbitrary URL. Using this method means any other path or query parameters are ignored.
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.Messages.MessagesRequestBuilder"/></returns>
        /// <param name="rawUrl">The raw URL to use for the request builder.</param>
        public global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.Messages.MessagesRequestBuilder WithUrl(string rawUrl)
        {
            return new global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.Messages.MessagesRequestBuilder(rawUrl, RequestAdapter);
        }
        /// <summary>
        /// Returns one page of the conversation&apos;s messages, older than before when it is given.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
        #pragma warning disable CS1591
        internal partial class MessagesRequestBuilderGetQueryParameters 
        #pragma warning restore CS1591
        {
            /// <summary>Only messages created before this time are returned.</summary>
            [QueryParameter("before")]
            public DateTimeOffset? Before { get; set; }
            /// <summary>The largest number of messages returned.</summary>
            [QueryParameter("limit")]
            public int? Limit { get; set; }
        }
        /// <summary>
        /// Configuration for the request such as headers, query parameters, and middleware options.
        /// </summary>
        [Obsolete("This class is deprecated. Please use the generic RequestConfiguration class generated by the generator.")]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Kiota", "1.0.0")]
        #pragma warning disable CS1591
        internal class MessagesRequestBuilderGetRequestConfiguration : RequestConfiguration<global::SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.Messages.MessagesRequestBuilder.MessagesRequestBuilderGetQueryParameters>
        {
        }
    }
}
#pragma warning restore CS0618
#pragma warning restore CS1591
