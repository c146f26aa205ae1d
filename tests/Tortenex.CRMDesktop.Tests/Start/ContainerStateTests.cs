using System.Globalization;
using System.Linq;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Parameters;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.MelneDorCommon;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Start
{
    /// <summary>States that the start and sign-in set and that parts of the container act on.</summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ContainerStateTests
    {
        private sealed class OneInstance : ISingleInstanceApp
        {
            public Task<bool> SignalExternalCommandLineArgs(IList<string> args) => Task.FromResult(true);
            public Task<System.Diagnostics.Process> ShutdownAndKill() => Task.FromResult<System.Diagnostics.Process>(null);
        }

        private static IServiceLocator Container()
        {
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            DispatcherHelper.Initialize(true);
            var locator = IOCProvider.CreateServiceLocator(LegacyApplicationType.CRM, null, new OneInstance());
            ServiceLocator.SetLocatorProvider(() => locator);
            return locator;
        }

        [Fact]
        public async Task ARemoteSignatureRequestGoesToTheVersionThreeApi()
        {
            using var server = new LocalHttpServer(r => (200, "{\"status\":\"SUCCESS\",\"data\":[{\"zoomUserId\":\"z1\"}]}"));
            var locator = Container();
            // As AppInitService fills the session after the vault sign-in.
            locator.GetInstance<SessionContextProvider>().AuthContext.Overlay(
                AuthContext.Create("https://vault.test", "session-42", "rep@vault.test", "user-1", server.BaseUrl, null, null, null, "vault-9"), true);

            var answer = await locator.GetInstance<IRemoteSignatureService>().GetRemoteSignatureAttendees("M1");

            Assert.Equal("/api/v3/hcp-proxy/attendees/M1", server.Requests.Single().PathAndQuery);
            Assert.Equal("z1", answer.Data.Single().ZoomUserId);
        }

        [Fact]
        public void TheClmDocumentModelSelectsTheDocumentBackedPresentationService()
        {
            var locator = Container();
            var before = ClmIocController.ContentSource;
            try
            {
                // As the sign-in (VMPageLogin) and the media library's refresh set it.
                ClmIocController.ContentSource = ClmContentSource.BinaryFileAndClmDocument;
                Assert.IsType<CustomDocumentPresentationService>(locator.GetInstance<ICustomPresentationServiceInner>());
                ClmIocController.ContentSource = ClmContentSource.DatabaseWithModelsOnly;
                Assert.IsType<CustomDocumentPresentationService>(locator.GetInstance<ICustomPresentationServiceInner>());
                ClmIocController.ContentSource = ClmContentSource.BinaryFile;
                Assert.IsType<CustomPresentationService>(locator.GetInstance<ICustomPresentationServiceInner>());
            }
            finally
            {
                ClmIocController.ContentSource = before;
            }
        }
    }
}
