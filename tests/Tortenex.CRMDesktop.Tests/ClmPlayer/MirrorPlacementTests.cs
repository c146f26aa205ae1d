/*
 * Checks MirrorPlacement's pure geometry. Fit scales a source size into an area, keeping its
 * aspect ratio and centring it. Map converts a point between two rects in either direction.
 */
using ClmPlayer.View.Controls;
using Windows.Foundation;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ClmPlayer
{
    /// <summary>
    /// Where the presenter view's mirror shows the slideshow, and how points map between the two.
    /// </summary>
    public class MirrorPlacementTests
    {
        [Fact]
        public void Fit_KeepsTheSourceAspectRatio_CentredInTheArea()
        {
            // 1920x1080 into 1000x1000 at (100,50): scale 1000/1920, height 562.5, centred vertically.
            Rect fit = MirrorPlacement.Fit(new Size(1920, 1080), new Rect(100, 50, 1000, 1000));

            Assert.Equal(new Rect(100, 50 + (1000 - 562.5) / 2, 1000, 562.5), fit);
            // A source with zero width gives an empty rect.
            Assert.True(MirrorPlacement.Fit(new Size(0, 1080), new Rect(0, 0, 10, 10)).IsEmpty);
        }

        [Fact]
        public void Map_SourceToTargetAndBack_ReturnsThePoint_AndLeavesItWithoutARect()
        {
            // The source is a second 1920x1080 screen at x 1920. Fitting into 960x1000 scales by
            // 0.5 to 960x540, centred at y (1000-540)/2 = 230. The source centre (2880, 540)
            // therefore maps to (480, 230 + 270).
            var source = new Rect(1920, 0, 1920, 1080);
            Rect target = MirrorPlacement.Fit(new Size(1920, 1080), new Rect(0, 0, 960, 1000));

            Point onTarget = MirrorPlacement.Map(new Point(1920 + 960, 540), source, target);
            Assert.Equal(new Point(480, target.Y + 270), onTarget);
            Assert.Equal(new Point(2880, 540), MirrorPlacement.Map(onTarget, target, source));

            // With an empty rect to map from, the point comes back unchanged.
            Assert.Equal(new Point(5, 6), MirrorPlacement.Map(new Point(5, 6), Rect.Empty, target));
        }
    }
}
