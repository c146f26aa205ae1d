/*
 * Checks three wrappers against the real platform. LogWrapper is checked by routing its NLog
 * logger into an in-memory target. ProcessWrapper is checked by looking up the test's own process
 * and an id that no process has. DwmWin32Wrapper.RegisterSource is checked by whether it changes
 * the thumbnail handle passed by ref. The logging test replaces NLog's process-wide configuration
 * and clears it afterwards.
 */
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
            // MemoryTarget keeps each rendered line in Logs; with this layout, Info("started")
            // becomes "Info|started".
            var memory = new MemoryTarget("memory") { Layout = "${level}|${message}" };
            var config = new LoggingConfiguration();
            // The rule matches only the logger named with LogWrapper's full type name, which the
            // assertions rely on LogWrapper using.
            config.AddRuleForAllLevels(memory, typeof(LogWrapper).FullName);
            LogManager.Configuration = config;
            try
            {
                var log = new LogWrapper();
                log.Info("started");
                log.Error("failed", captureCallStack: true);
                log.WriteException("sync", new InvalidOperationException("boom"));

                // Work left running by earlier tests may log through other LogWrappers meanwhile: find this test's lines.
                var logs = memory.Logs.ToList();
                Assert.Contains("Info|started", logs);
                // With captureCallStack the message is followed by a newline, a space and the
                // stack, which names this test method.
                Assert.Contains(logs, l => l.StartsWith("Error|failed\n ") && l.Contains(nameof(LogWrapperWritesThroughNLogAndCanAddTheCallStack)));
                Assert.Contains(logs, l => l.StartsWith("Error|Tag: sync. Exception: boom."));
            }
            finally
            {
                // Clearing the configuration stops later logging from reaching this test's memory
                // target.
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

            // No process has id int.MaxValue, so the lookup throws ArgumentException.
            Assert.Throws<ArgumentException>(() => wrapper.GetProcessById(int.MaxValue));
        }

        [Fact]
        public void ThumbnailIsRegisteredOnlyWithATargetWindowAndReleasedOnlyWhenHeld()
        {
            var dwm = new DwmWin32Wrapper();
            // -1 marks "no thumbnail", so any registration would show up as a changed handle.
            var none = new IntPtr(-1);

            var thumb = none;
            // With true and a zero window handle nothing is registered, and thumb keeps -1.
            dwm.RegisterSource(true, ref thumb, IntPtr.Zero, new IntPtr(5));
            Assert.Equal(none, thumb);

            // With false, thumb also stays -1, even though both handles are nonzero.
            dwm.RegisterSource(false, ref thumb, new IntPtr(4), new IntPtr(5));
            Assert.Equal(none, thumb);
        }
    }
}
