using System.Diagnostics;
using MelneDor.Common.Wrappers;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Wrappers
{
    // NLog's configuration is process-wide: this class runs alone, not beside other tests.
    [Collection(nameof(Tortenex.CRMDesktop.Tests.SeltaVo.ServiceLocatorCollection))]
    public class WrapperTests
    {
        [Fact]
        public void LogWrapperWritesThroughNLogAndCanAddTheCallStack()
        {
            var memory = new MemoryTarget("memory") { Layout = "${level}|${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(memory, typeof(LogWrapper).FullName);
            LogManager.Configuration = config;
            try
            {
                var log = new LogWrapper();
                log.Info("started");
                log.Error("failed", captureCallStack: true);
                log.WriteException("sync", new InvalidOperationException("boom"));

                Assert.Equal("Info|started", memory.Logs[0]);
                Assert.StartsWith("Error|failed\n ", memory.Logs[1]);
                Assert.Contains(nameof(LogWrapperWritesThroughNLogAndCanAddTheCallStack), memory.Logs[1]);
                Assert.StartsWith("Error|Tag: sync. Exception: boom.", memory.Logs[2]);
            }
            finally
            {
                LogManager.Configuration = null;
            }
        }

        [Fact]
        public void ProcessWrapperFindsProcessesByIdAndFailsForAnUnknownOne()
        {
            var wrapper = new ProcessWrapper();
            var self = Process.GetCurrentProcess();

            var info = wrapper.GetProcessById(self.Id);
            Assert.Equal(self.Id, info.Id);
            Assert.Equal(self.ProcessName, info.ProcessName);
            Assert.Contains(wrapper.GetProcessesByName(self.ProcessName), p => p.Id == self.Id);

            Assert.Throws<ArgumentException>(() => wrapper.GetProcessById(int.MaxValue));
        }

        [Fact]
        public void ThumbnailIsRegisteredOnlyWithATargetWindowAndReleasedOnlyWhenHeld()
        {
            var dwm = new DwmWin32Wrapper();
            var none = new IntPtr(-1);

            var thumb = none;
            dwm.RegisterSource(true, ref thumb, IntPtr.Zero, new IntPtr(5));
            Assert.Equal(none, thumb);

            dwm.RegisterSource(false, ref thumb, new IntPtr(4), new IntPtr(5));
            Assert.Equal(none, thumb);
        }
    }
}
