/*
 * Tests how ClmHiddenSlideService saves a presentation's hidden slides to content preferences when
 * the insert fails. The preference service double has hiding enabled, returns a record for another
 * version of the same document and throws on insert. The test expects one insert attempt and no
 * delete.
 */
using Autofac;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Services;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.MelneDorCommon;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>The hidden slides of a presentation as saved in its content preferences.</summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ClmHiddenSlideServiceTests
    {
        [Fact]
        public void AFailedSaveOfTheHiddenSlidesKeepsTheOtherVersionsRecord()
        {
            DispatcherHelper.Initialize(true);
            // SessionContextProvider is registered as one shared instance in the test locator.
            Locator.Use(b => b.RegisterType<SessionContextProvider>().AsSelf().SingleInstance());
            // This record has the same unbound document D1 and slide S1 as the presentation below,
            // but it is bound to P1 rather than P2.
            var otherVersion = new content_preference__v { preference_document__v = "P1", preference_document_unbound__v = "D1", hidden_slide_unbound__v = "S1" };
            var preferences = Fake<IContentPreferenceService>.Create(
                ("get_IsHideSlidesEnabled", _ => true),
                ("GetContentPreferences", _ => new List<content_preference__v> { otherVersion }),
                ("InsertContentPreferences", _ => throw new IOException("disk full")));
            var pres = new LogicalPresentation(new MDocument { id = "P2", document_id = "D1" },
                new List<(MBinderNode, MDocument)> { (new MBinderNode(), new MDocument { document_id = "S1" }) });
            // The one slide is staged as hidden, which gives the flush something to save.
            pres.PresentationSlides[0].IsHidden = true;

            new ClmHiddenSlideService(preferences.Service, Fake<IDataBaseService>.Create().Service, new LogWrapper())
                .FlushStagedHiddenSlides(pres);

            Assert.Equal(1, preferences.Fake.Calls.GetValueOrDefault(nameof(IContentPreferenceService.InsertContentPreferences)));
            // With no delete, the P1 record survives the failed save.
            Assert.Equal(0, preferences.Fake.Calls.GetValueOrDefault(nameof(IContentPreferenceService.DeleteContentPreferences)));
        }
    }
}
