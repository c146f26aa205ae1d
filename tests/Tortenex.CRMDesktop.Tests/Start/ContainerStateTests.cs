/*
 * Builds the program's container as the start does, then switches the static
 * ClmIocController.ContentSource and checks which presentation service each resolve returns. The
 * results show the choice is made at resolve time from that static value, not once when the
 * container is built. The UI culture and the content source are saved first and restored in
 * finally, so later tests in the collection see them unchanged.
 */
using System.Globalization;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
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

        [Fact]
        public void TheClmDocumentModelSelectsTheDocumentBackedPresentationService()
        {
            // Both statics are saved before either is changed, so finally can restore them.
            var (culture, before) = (CultureInfo.CurrentUICulture, ClmIocController.ContentSource);
            try
            {
                // As App() builds the container (see StartContainerTests).
                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                DispatcherHelper.Initialize(true);
                var locator = IOCProvider.CreateServiceLocator(LegacyApplicationType.CRM, null, new OneInstance());
                ServiceLocator.SetLocatorProvider(() => locator);

                // As the sign-in (VMPageLogin) and the media library's refresh set it.
                ClmIocController.ContentSource = ClmContentSource.BinaryFileAndClmDocument;
                // The two sources that carry the document model give the document-backed service.
                Assert.IsType<CustomDocumentPresentationService>(locator.GetInstance<ICustomPresentationServiceInner>());
                ClmIocController.ContentSource = ClmContentSource.DatabaseWithModelsOnly;
                Assert.IsType<CustomDocumentPresentationService>(locator.GetInstance<ICustomPresentationServiceInner>());
                // The binary file alone gives the plain presentation service.
                ClmIocController.ContentSource = ClmContentSource.BinaryFile;
                Assert.IsType<CustomPresentationService>(locator.GetInstance<ICustomPresentationServiceInner>());
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
                ClmIocController.ContentSource = before;
            }
        }
    }
}
