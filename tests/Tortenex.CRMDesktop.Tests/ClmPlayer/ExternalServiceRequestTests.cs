using Autofac;
using Autofac.Extras.CommonServiceLocator;
using ClmPlayer.Utils;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;
using Newtonsoft.Json;
using Tortenex.CRMDesktop.Tests.MelneDorCommon;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ClmPlayer
{
    /// <summary>
    /// A slide's request to an outside service, sent by the CLM player's request helper to a server on this
    /// machine; the browser that gets the callbacks and the network check (wininet) are doubles.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ExternalServiceRequestTests
    {
        [Fact]
        public async Task A_content_type_with_a_charset_is_sent_and_the_callback_gets_the_answer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<INetworkWrapper>.Create(("IsNetworkAvailable", _ => true)).Service).As<INetworkWrapper>();
            builder.RegisterInstance(new IdentityCcmTranslator()).As<ICcmTranslator>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            using var server = new LocalHttpServer(_ => (200, "{\"ok\":true}"));
            var (browser, fake) = Fake<IBrowserUtils>.Create();
            // As VMTortenexApi reads the slide's request object.
            var payload = JsonConvert.DeserializeObject<Dictionary<string, object>>(
                "{\"url\":\"" + server.BaseUrl + "/orders\",\"method\":\"POST\",\"body\":\"{}\",\"callBack\":\"done\"," +
                "\"headers\":{\"Content-Type\":\"application/json; charset=utf-8\"}}");

            await new ExternalServiceJavaScriptHelper(payload, browser).RunRequestExternalService();

            var request = Assert.Single(server.Requests);
            Assert.Equal("application/json; charset=utf-8", request.Headers["Content-Type"]);
            Assert.Equal(1, fake.Calls.GetValueOrDefault("ExecuteScriptAsync"));
            Assert.False(fake.Calls.ContainsKey("RunErrorCallBack"));
        }
    }
}
