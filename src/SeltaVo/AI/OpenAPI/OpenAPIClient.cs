using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Serialization.Form;
using Microsoft.Kiota.Serialization.Json;
using Microsoft.Kiota.Serialization.Multipart;
using Microsoft.Kiota.Serialization.Text;
using System.Collections.Generic;
using SeltaVo.AI.OpenAPI.Api;
#pragma warning disable CS0618
namespace SeltaVo.AI.OpenAPI
{
    /// <summary>
    /// The main entry point of the SDK, exposes the configuration and the fluent API.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class OpenAPIClient : BaseRequestBuilder
    {
        /// <summary>The Api property</summary>
        public global::SeltaVo.AI.OpenAPI.Api.ApiRequestBuilder Api
        {
            // Each access creates a new builder that shares this client's path parameters and
            // adapter.
            get => new global::SeltaVo.AI.OpenAPI.Api.ApiRequestBuilder(PathParameters, RequestAdapter);
        }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.OpenAPIClient"/> and sets the default values.
        /// </summary>
        /// <param name="requestAdapter">The request adapter to use to execute the requests.</param>
        public OpenAPIClient(IRequestAdapter requestAdapter) : base(requestAdapter, "{+baseurl}", new Dictionary<string, object>()) 
        {
            // The default serializers are registered each time a client is constructed. Multipart
            // is registered only for writing, so multipart responses are not parsed.
            ApiClientBuilder.RegisterDefaultSerializer<JsonSerializationWriterFactory>();
            ApiClientBuilder.RegisterDefaultSerializer<TextSerializationWriterFactory>();
            ApiClientBuilder.RegisterDefaultSerializer<FormSerializationWriterFactory>();
            ApiClientBuilder.RegisterDefaultSerializer<MultipartSerializationWriterFactory>();
            ApiClientBuilder.RegisterDefaultDeserializer<JsonParseNodeFactory>();
            ApiClientBuilder.RegisterDefaultDeserializer<TextParseNodeFactory>();
            ApiClientBuilder.RegisterDefaultDeserializer<FormParseNodeFactory>();
            // The templated default url is used only when the adapter has no base url; an adapter
            // that already has one keeps it.
            if (string.IsNullOrEmpty(RequestAdapter.BaseUrl))
            {
                RequestAdapter.BaseUrl = "https://vcrm-app{instance}-{geo}{qualifier}.tortenex-vcrm{env}.com/262.2.10-4410";
            }
            // TryAdd keeps any existing baseurl entry, so the first value wins.
            PathParameters.TryAdd("baseurl", RequestAdapter.BaseUrl);
        }
    }
}
