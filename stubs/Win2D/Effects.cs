// Stand-in for Win2D (Microsoft.Graphics.Canvas.Effects, package Microsoft.Graphics.Win2D, not served): GaussianBlurEffect,
// the effect description that Compositor.CreateEffectFactory takes. A plain stand-in: it carries the effect's name and
// parameters but not Win2D's Direct2D interop, so it renders nothing itself.
using Windows.Graphics.Effects;

namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class GaussianBlurEffect : IGraphicsEffect
    {
        /// <summary>The name by which its properties are addressed ("Name.BlurAmount").</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>Blur radius (standard deviation), in device-independent pixels.</summary>
        public float BlurAmount { get; set; } = 3.0f;

        /// <summary>What is blurred.</summary>
        public IGraphicsEffectSource Source { get; set; }
    }
}
