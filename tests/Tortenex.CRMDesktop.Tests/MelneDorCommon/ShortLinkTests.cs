/*
 * Tests how the send-presentation service asks the MC server for short links to an HQ presentation
 * and how it reads the reply. Each test points a signed-in session at a LocalHttpServer, so the
 * real HTTP client wrapper talks to it. The test then checks the recorded request and the status
 * the service reports.
 */
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    [Collection(LocatorCollection.Name)]
    public class ShortLinkTests
    {
        /// <summary>
        /// A session provider whose auth context is fixed to a signed-in user, with the MC server
        /// set to the local server's address.
        /// </summary>
        private class SignedIn : SessionContextProvider
        {
            public SignedIn(string mcServer) => AuthContext = MelneDor.Common.Parameters.AuthContext.Create(
                "https://vault.test/api", "session-42", "rep@vault.test", "user-1", "https://vault.test/api", mcServer, "mc", null, "vault-9");
            public override IAuthContext AuthContext { get; }
        }

        private static SendPresentationDataService Service(LocalHttpServer server)
        {
            // The locator is given stub settings, user object and message services and a real
            // IsiPiDataService before the service is built; the constructor's other dependencies
            // are null.
            Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.Initialize(true);
            Locator.Use(b =>
            {
                b.RegisterInstance(Answers.For<ISettingsService>(new()));
                b.RegisterInstance(Answers.For<IUserObjectService>(new()));
                b.RegisterInstance(Answers.For<IMessageService>(new()));
                b.RegisterType<IsiPiDataService>().As<IIsiPiDataService>().SingleInstance();
            });
            var log = new LogWrapper();
            return new SendPresentationDataService(null, null, new HttpClientWrapper(new SignedIn(server.BaseUrl), log), null, null, null, null, log);
        }

        /// <summary>
        /// Builds the presentation with a vault DNS name and the given vault document id.
        /// </summary>
        private static LogicalPresentation HqPresentation(string vaultDocId) =>
            new LogicalPresentation(new MCLMPresentation { id = "P1", name__v = "Cardio", vault_dns__v = "docs.vault.test", vault_doc_id__v = vaultDocId });

        [Fact]
        public async Task AnHqPresentationLinkIsAskedOfTheMcServerAndItsLinksReturned()
        {
            using var server = new LocalHttpServer(r => (200,
                "{\"status\":\"SUCCESS\",\"data\":{\"shortURL\":\"https://s.test/Ab1\",\"longURL\":\"https://l.test/full\",\"previewURL\":\"https://l.test/preview\"}}"));

            var result = await Service(server).GetShortLink(HqPresentation("42"), null, null, false, null);

            var request = server.Requests.Single();
            // The path joins the session's mc path with the short-link endpoint.
            Assert.Equal("/mc/api/v1/shorturl/presentationurls", request.PathAndQuery);
            // The body carries the id the result reports as its sent message id, and the vault
            // document id as a JSON string.
            Assert.Contains(result.SentMessageMobileId, request.Body);
            Assert.Contains("\"42\"", request.Body);
            Assert.Equal(ShortLinkStatus.Success, result.Status);
            Assert.Equal("https://s.test/Ab1", result.ShortLink);
            // The short link comes from shortURL and the preview link from previewURL.
            Assert.Equal("https://l.test/preview", result.PreviewLink);
        }

        /// <summary>
        /// Only a 400 reply maps its message to a specific status: an expired document reads as not
        /// approved, and an FLS failure as such. The same kind of message under 500 gives unknown,
        /// as does a success reply lacking the long and preview links.
        /// </summary>
        [Theory]
        [InlineData(400, "{\"status\":\"FAILURE\",\"message\":\"DOCUMENT_EXPIRED: withdrawn\"}", ShortLinkStatus.ErrorPresentationNotApproved)]
        [InlineData(400, "{\"status\":\"FAILURE\",\"message\":\"FLS_VALIDATION_FAILURE\"}", ShortLinkStatus.ErrorFLSValidationFailed)]
        [InlineData(500, "{\"status\":\"FAILURE\",\"message\":\"INVALID_DOCUMENT: 42\"}", ShortLinkStatus.ErrorUnknown)]
        [InlineData(200, "{\"status\":\"SUCCESS\",\"data\":{\"shortURL\":\"https://s.test/Ab1\"}}", ShortLinkStatus.ErrorUnknown)]
        public async Task ServerRefusalsAreToldApartOnlyForABadRequestWithAMessage(int status, string json, ShortLinkStatus expected)
        {
            using var server = new LocalHttpServer(r => (status, json));

            var result = await Service(server).GetShortLink(HqPresentation("42"), null, null, false, null);

            Assert.Equal(expected, result.Status);
        }

        [Fact]
        public async Task AnHqPresentationWithoutItsVaultDocumentAsksNothing()
        {
            using var server = new LocalHttpServer(r => (200, "{}"));

            // Without a vault document id the service sends nothing and reports unknown.
            var result = await Service(server).GetShortLink(HqPresentation(null), null, null, false, null);

            Assert.Empty(server.Requests);
            Assert.Equal(ShortLinkStatus.ErrorUnknown, result.Status);
        }
    }
}
