using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    [Collection(LocatorCollection.Name)]
    public class SingleInstanceTests
    {
        /// <summary>Never created: SingleInstance only needs the application type.</summary>
        public class CrmApp : Microsoft.UI.Xaml.Application, ISingleInstanceApp
        {
            public Task<bool> SignalExternalCommandLineArgs(IList<string> args) => Task.FromResult(true);
            public Task<Process> ShutdownAndKill() => Task.FromResult<Process>(null);
        }

        [Fact]
        public void TheFirstStartRunsAndALaterOneHandsOverItsArguments()
        {
            using var container = Locator.Use();
            try
            {
                Assert.True(SingleInstance<CrmApp>.InitializeAsFirstInstance("crm"));
                Assert.Equal(System.Environment.GetCommandLineArgs(), SingleInstance<CrmApp>.CommandLineArgs);
                Assert.False(SingleInstance<CrmApp>.InitializeAsFirstInstance("crm"));
            }
            finally
            {
                SingleInstance<CrmApp>.Cleanup();
            }
        }
    }
}
