// Stand-in for Win2D (Microsoft.Graphics.Canvas, package Microsoft.Graphics.Win2D, not served): CanvasDevice.
// A plain stand-in: it draws nothing.
namespace Microsoft.Graphics.Canvas
{
    /// <summary>The device that Win2D resources are made on; here only a token that text layouts take.</summary>
    public sealed class CanvasDevice : IDisposable
    {
        private static readonly Lazy<CanvasDevice> Shared = new Lazy<CanvasDevice>(() => new CanvasDevice());

        private CanvasDevice()
        {
        }

        /// <summary>The one device shared by the app.</summary>
        public static CanvasDevice GetSharedDevice() => Shared.Value;

        public void Dispose()
        {
        }
    }
}
