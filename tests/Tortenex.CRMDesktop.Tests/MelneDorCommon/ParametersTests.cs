/*
 * Tests the session's parameter objects. It covers how a sign-in context is overlaid onto the
 * session and announced through the event aggregator, and which contexts an overlay accepts. It
 * also covers when the vault service factory can build a service, how a meeting context derives
 * its operation, and how a client flag reads the feature flag file. Each test installs the service
 * locator first, since the contexts publish through its aggregator.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Parameters;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    [Collection(LocatorCollection.Name)]
    public class ParametersTests
    {
        [Fact]
        public void SignInContextOverlaysTheSessionAndAnnouncesIt()
        {
            var events = new List<string>();
            using var container = Locator.Use();
            // Subscribing on the locator's aggregator catches what the contexts publish.
            var aggregator = (IEventAggregator)CommonServiceLocator.ServiceLocator.Current.GetService(typeof(IEventAggregator));
            aggregator.GetEvent<AuthContextChangedEvent>().Subscribe(c => events.Add("auth:" + c.VaultUserId));
            aggregator.GetEvent<RestApiRequestContextChangedEvent>().Subscribe(c => events.Add("rest:" + c.SecurityToken));

            var session = new SessionContextProvider();
            Assert.Null(session.Username);
            var signedIn = AuthContext.Create("https://vault.test/api", "token-1", "rep@vault.test", "user-1",
                "https://app.test/base/", "https://mc.test", "/mc", "https://ms.test", "vault-9");
            // A deep overlay also copies the nested REST parameters, which is why a REST event
            // fires too.
            session.AuthContext.Overlay(signedIn, deepOverlay: true);

            Assert.Equal(HostAppExecutionParamsParsingStatus.Success, session.AuthContext.ParsingStatus);
            Assert.Equal("rep@vault.test", session.Username);
            Assert.Equal("vault-9", session.VaultId);
            Assert.Equal("https://app.test/base", session.AuthContext.RestApiParams.BaseApiAddress);
            Assert.Equal("https://vault.test", session.AuthContext.RestApiParams.XVaultEndPoint);
            // The nested context announces itself before the outer one.
            Assert.Equal(new[] { "rest:token-1", "auth:user-1" }, events);
        }

        [Fact]
        public void OnlyAParsedContextIsOverlaidAndAShallowOverlayKeepsTheRestParameters()
        {
            using var container = Locator.Use();
            var session = new SessionContextProvider();
            // Neither an invalid nor an empty context is taken, so the status stays Pending.
            session.AuthContext.Overlay(ParametersBase.CreateInvalid<AuthContext>());
            session.AuthContext.Overlay(ParametersBase.CreateEmpty<AuthContext>());
            Assert.Equal(HostAppExecutionParamsParsingStatus.Pending, session.AuthContext.ParsingStatus);

            // The default shallow overlay copies the top-level values but leaves the REST
            // parameters unset and pending.
            session.AuthContext.Overlay(AuthContext.Create("https://vault.test", "t", "u", "id", "b", "m", "r", "s", "v"));
            Assert.Equal("id", session.AuthContext.VaultUserId);
            Assert.Null(session.AuthContext.RestApiParams.EndPoint);
            Assert.Equal(HostAppExecutionParamsParsingStatus.Pending, session.AuthContext.RestApiParams.ParsingStatus);
        }

        [Fact]
        public void TheVaultServiceFactoryGivesAServiceOnlyForACompleteSession()
        {
            using var container = Locator.Use();
            var log = new MelneDor.Common.Wrappers.LogWrapper();
            // Auth settings with debug options from an empty folder, which the factory needs
            // alongside the session.
            var settings = new MelneDor.Common.Applications.Interfaces.Models.Auth.AuthSettings("a", "b", "v25.1", "S256", "https://login.test/",
                new AppSettingsService(log), new MelneDor.Common.Parameters.DebugOptionsFromFile.DebugOptionsProvider(
                    new MelneDor.Common.Parameters.DebugOptionsFromFile.DebugOptionsRepo(TempFolderFiles.In(TempFolderFiles.NewFolder()), log), log,
                    new MelneDor.Common.Parameters.DebugOptionsFromFile.DebugOptionsDefaultValues(), new ProtocolRegistryService(log, GetType().Assembly, "k", "v", "l")));
            var session = new SessionContextProvider();
            var factory = new VaultDataServiceFactory(session, settings);
            // Before sign-in the session is incomplete and the factory gives null.
            Assert.Null(factory.GetVaultDataService());

            // The three null arguments do not stop the session counting as complete.
            session.AuthContext.Overlay(AuthContext.Create("https://vault.test/api", "t", "u", "id", "https://vault.test", null, null, null, "v"), deepOverlay: true);
            Assert.IsType<VaultDataService>(factory.GetVaultDataService());
            // Each call builds a new metadata service rather than reusing one.
            Assert.NotSame(factory.GetVaultMetadataService(), factory.GetVaultMetadataService());
        }

        [Fact]
        public void MeetingContextTellsTheOperationFromItsIds()
        {
            using var container = Locator.Use();
            // A meeting id with a call id means a remote meeting; a call id alone means a remote
            // call.
            Assert.Equal(HostOperationType.BeginRemoteMeeting, ((MeetingContext)MeetingContext.Create("m", "c", null, null, null)).OperationType);
            Assert.Equal(HostOperationType.BeginRemoteCall, ((MeetingContext)MeetingContext.Create(null, "c", null, null, null)).OperationType);

            var session = new SessionContextProvider();
            IMeetingContext published = null;
            var aggregator = (IEventAggregator)CommonServiceLocator.ServiceLocator.Current.GetService(typeof(IEventAggregator));
            aggregator.GetEvent<MeetingContextChangedEvent>().Subscribe(c => published = c);
            session.MeetingContext.Overlay(MeetingContext.Create("m", null, "r", "p", "t"));
            ((MeetingContext)session.MeetingContext).ClearMeetingAndCallIds();

            // The published object is the session's own context. Clearing both ids leaves the
            // operation Invalid but keeps the remote meeting id.
            Assert.Same(session.MeetingContext, published);
            Assert.Equal(HostOperationType.Invalid, ((MeetingContext)session.MeetingContext).OperationType);
            Assert.Equal("r", session.MeetingContext.RemoteMeetingId);
        }

        [Fact]
        public void AClientFlagIsReadFromTheFlagFileElseKeepsItsDefault()
        {
            var dir = TempFolderFiles.NewFolder();
            var log = new MelneDor.Common.Wrappers.LogWrapper();
            // The client flag parameters read through the flag repository registered here over the
            // temporary folder.
            using var container = Locator.Use(b => Autofac.RegistrationExtensions.RegisterInstance<MelneDor.Common.Parameters.FeatureFlagsFromFile.IFeatureFlagRepo>(b,
                new MelneDor.Common.Parameters.FeatureFlagsFromFile.LocalFeatureFlagRepo(TempFolderFiles.In(dir), log)));
            const string name = "RefreshPanelWhenFavoriteStatusChanged";
            // With no file, each parameter keeps the default it was given.
            Assert.False(new BoolFlagParameter(name, ParameterType.Client, false).Value);
            Assert.True(new BoolFlagParameter(name, ParameterType.Client, true).Value);

            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "FeatureFlags.txt"), "refreshpanelwhenfavoritestatuschanged = true\nOther=false\n");
            // Parameters built after the file is written see it: the lower-case name with spaces
            // around = still matches. The test expects Other to keep its default true even though
            // the file lists it as false.
            Assert.True(new BoolFlagParameter(name, ParameterType.Client, false).Value);
            Assert.True(new BoolFlagParameter("Other", ParameterType.Client, true).Value);
        }
    }
}
