using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Services.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Services
{
    /// <summary>
    /// The tray service without a window: nothing is subclassed, so it stays uninitialized and sends
    /// nothing to the shell.
    /// </summary>
    public class WindowsTrayServiceTests
    {
        [Fact]
        public void WithoutAWindowHandleTheTrayStaysUninitializedAndIconChangesAreRefused()
        {
            var tray = new WindowsTrayService(new LogWrapper());

            Assert.False(tray.Initialize(IntPtr.Zero, "icon.ico", null));
            Assert.False(tray.SetIcon("other.ico"));
        }
    }
}
