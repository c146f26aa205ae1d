/*
 * Checks two shell model types. Connection picks its server URL from its connection type, and only
 * a custom connection can be deleted. A custom connection's text form also reads back in through
 * its string-array constructor. A small ReactorBase subclass counts its initialization runs and
 * chooses each run's outcome. That shows a failed or throwing run lets Initialize run again, while
 * a successful one is not repeated.
 */
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.ViewModels.Models;
using Tortenex.CrmDesktop.ViewModels.Reactors;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ViewModels
{
    public class ShellModelsTests
    {
        [Fact]
        public void SalesforceConnectionsUseTheFixedHostsAndOnlyCustomOnesRoundTripAndDelete()
        {
            // For Production and Sandbox the given URL is replaced by the fixed Salesforce login
            // hosts asserted below.
            var production = new Connection("Prod", "https://ignored.test", ConnectionType.Production);
            var sandbox = new Connection("Test", "https://ignored.test", ConnectionType.Sandbox);
            // The array constructor takes the name and then the URL; ToString joins them with ';'
            // again, so this string round-trips.
            var custom = new Connection("My vault;https://my.vault.test".Split(';'));

            Assert.Equal("https://login.salesforce.com", production.ServerUrl);
            Assert.Equal("https://test.salesforce.com", sandbox.ServerUrl);
            Assert.False(production.CanBeDeleted || sandbox.CanBeDeleted);
            Assert.True(custom.CanBeDeleted);
            Assert.Equal("My vault;https://my.vault.test", custom.ToString());
            // A null array yields the display name "Unknown" and an empty server URL.
            Assert.Equal(("Unknown", ""), (new Connection((string[])null).DisplayName, new Connection((string[])null).ServerUrl));
        }

        private class CountingReactor : ReactorBase
        {
            /// <summary>
            /// Counts PerformInitialization calls, which shows whether Initialize actually ran
            /// again.
            /// </summary>
            public int Runs;
            /// <summary>
            /// Lets each step choose success, failure or an exception for the next run.
            /// </summary>
            public Func<bool> Result = () => true;
            public CountingReactor() : base(new LogWrapper()) { }
            protected override Task<bool> PerformInitialization() { Runs++; return Task.FromResult(Result()); }
        }

        [Fact]
        public async Task ReactorInitializesOnceButRetriesAfterAFailureOrAnException()
        {
            // Run 1 returns false and run 2 throws, leaving IsInitializing false. Run 3 succeeds,
            // and the fourth Initialize returns true without running, so Runs ends at 3.
            var reactor = new CountingReactor { Result = () => false };
            Assert.False(await reactor.Initialize());
            reactor.Result = () => throw new InvalidOperationException("boom");
            Assert.False(await reactor.Initialize());
            Assert.False(reactor.IsInitializing);
            reactor.Result = () => true;
            Assert.True(await reactor.Initialize());
            Assert.True(await reactor.Initialize());
            Assert.Equal(3, reactor.Runs);
        }
    }
}
