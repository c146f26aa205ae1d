/*
 * Checks two pieces. The first is token replacement in website URLs: resolvers fill known tokens,
 * unknown ones are blanked or kept, and the log hides user values. The second is the update check
 * built from a Squirrel release list.
 */
using System;
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Settings;
using MelneDor.Common.Applications.Services.WebsiteUrlToken;
using MelneDor.Common.Wrappers;
using Squirrel;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    public class UrlTokenAndUpdateInfoTests
    {
        [Fact]
        public void TokensInAWebsiteUrlAreFilledByTheFirstResolverThatKnowsThem()
        {
            var resolvers = new List<IUrlTokenResolver> { new UrlTokenSentMessageMobileIdResolver("SM-7"), new UrlTokenLinkTrackerResolver() };
            // The two spellings, with and without spaces inside the braces, both resolve to SM-7.
            // linkTracker expands into several parameters, and the unknown token becomes empty.
            var url = new ResolveTokensInUrl("https://site.test/p?m={{ MessageId }}&{{linkTracker}}&x={{unknown}}&again={{MessageId}}", resolvers).Resolve();

            Assert.StartsWith("https://site.test/p?m=SM-7&src=VaultCRM&dvc=CRM_Windows&sentDateTime=", url);
            // sentDateTime is a UTC timestamp with its colons encoded as %3A, so only its shape is
            // checked.
            Assert.Matches(@"sentDateTime=\d{4}-\d\d-\d\dT\d\d%3A\d\d%3A\d\dZ&x=&again=SM-7$", url);
        }

        [Fact]
        public void UnknownTokensCanBeKeptAndAMissingMessageIdIsBlanked()
        {
            var resolvers = new List<IUrlTokenResolver> { new UrlTokenSentMessageMobileIdResolver(null) };
            // With invalidTokenAsBlank false, the unknown token is kept. The MessageId token is
            // still blanked when the id is null.
            Assert.Equal("https://site.test/?m=&x={{unknown}}",
                new ResolveTokensInUrl("https://site.test/?m={{MessageId}}&x={{unknown}}", resolvers, invalidTokenAsBlank: false).Resolve());
            // A null resolver list leaves the URL unchanged, and a null URL gives an empty string.
            Assert.Equal("https://site.test/?x={{unknown}}", new ResolveTokensInUrl("https://site.test/?x={{unknown}}", null).Resolve());
            Assert.Equal("", new ResolveTokensInUrl(null, resolvers).Resolve());
        }

        [Fact]
        public void The_log_names_the_resolved_user_tokens_in_place_of_their_values()
        {
            var logged = new List<string>();
            // Info is answered by recording its message. The null return fits a void method.
            var logger = Fake<ILogWrapper>.Create(("Info", a => { logged.Add((string)a[0]); return null; })).Service;
            var resolvers = new List<IUrlTokenResolver> { new UrlTokenDefinedTemplateResolver(null, new UserInfoSettings { Email = "rep@vault.test" }, null) };

            // The e-mail is URL-encoded, so @ becomes %40.
            Assert.Equal("https://site.test/?e=rep%40vault.test&x=",
                new ResolveTokensInUrl("https://site.test/?e={{userEmailAddress}}&x={{unknown}}", resolvers, logger).Resolve());
            // The logged result shows the user token's name where the resolved URL has the e-mail.
            // The unknown token appears blanked.
            Assert.Equal(new[] { "ResolveTokensInUrl Result: Input=[https://site.test/?e={{userEmailAddress}}&x={{unknown}}], Resolved=[https://site.test/?e={{userEmailAddress}}&x=]" }, logged);
        }

        /// <summary>
        /// Each version becomes a full-package release line made of a 40-character hash field, the
        /// file name and a size of 100. The current release is 24.1.0.
        /// </summary>
        private static UpdateInfo Releases(params string[] versions)
        {
            var entries = new List<ReleaseEntry>();
            foreach (var v in versions)
                entries.Add(ReleaseEntry.ParseReleaseEntry($"{new string('a', 40)} CRMDesktop-{v}-full.nupkg 100"));
            return UpdateInfo.Create(ReleaseEntry.ParseReleaseEntry($"{new string('b', 40)} CRMDesktop-24.1.0-full.nupkg 100"), entries, "pkgs");
        }

        [Fact]
        public void AnUpdateIsRequiredOnlyWhenANewerReleaseExistsAndTheMinimumIsAboveTheCurrentVersion()
        {
            var current = new Version(24, 1, 0);
            // Both releases are newer than 24.1.0, so an update is available. The minimum of
            // 24.1.0 is not above the current version, so it is not required.
            var optional = new AppUpdateInfo(Releases("24.2.0", "24.3.1"), new Version(24, 1, 0), current);
            Assert.True(optional.IsUpdateAvailable);
            Assert.False(optional.IsUpdateRequired);

            // The minimum, 24.3.0, is above 24.1.0, and 24.3.1 exists, so the update is required.
            var required = new AppUpdateInfo(Releases("24.3.1"), new Version(24, 3, 0), current);
            Assert.True(required.IsUpdateRequired);

            // 24.0.9 is older than 24.1.0, so nothing is available. Required stays false even
            // though the minimum of 25.0.0 is above the current version.
            var nothingNewer = new AppUpdateInfo(Releases("24.0.9"), new Version(25, 0, 0), current);
            Assert.False(nothingNewer.IsUpdateAvailable);
            Assert.False(nothingNewer.IsUpdateRequired);
            Assert.Throws<ArgumentNullException>(() => new AppUpdateInfo(null, new Version(1, 0), current));
        }
    }
}
