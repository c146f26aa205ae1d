/*
 * Three alert badges of different priority share one base class that draws a round badge in a
 * theme colour picked by the subclass, with the count centred inside it. The file also holds a
 * sync glyph icon and an empty control for the zoom area. Each concrete icon builds its content in
 * its constructor. A later change to Count rebuilds the whole badge through the Refresh callback
 * from HPZoomIconBase.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.HomePage
{
    /// <summary>
    /// The number of alerts of one priority in a round badge of that priority's colour (see
    /// HPZoomIconTask).
    /// </summary>
    public abstract class HPZoomIconAlertBase : HPZoomIconBase
    {
        /// <summary>
        /// Defaults to 0, so a badge shows "0" until a count is bound. Each change calls Refresh,
        /// which replaces Content with a new Border rather than editing the existing text.
        /// </summary>
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register(nameof(Count), typeof(int), typeof(HPZoomIconAlertBase), new PropertyMetadata(0, Refresh));

        public int Count { get => (int)GetValue(CountProperty); set => SetValue(CountProperty, value); }

        protected abstract ColorThemeResourceKey BadgeColor { get; }

        protected override void Build()
        {
            // A corner radius of 24 on a 48-by-48 border makes the badge a circle. The brush is
            // looked up again on every rebuild.
            Content = new Border
            {
                Width = 48,
                Height = 48,
                CornerRadius = new CornerRadius(24),
                Background = ResourceLookup.GetThemeBrush(BadgeColor),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = CountText(Count.ToString())
            };
        }
    }

    public sealed class HPZoomIconAlertUrgent : HPZoomIconAlertBase
    {
        protected override ColorThemeResourceKey BadgeColor => ColorThemeResourceKey.SystemFillColorCriticalBackgroundBrush;

        public HPZoomIconAlertUrgent() => Build();
    }

    public sealed class HPZoomIconAlertImportant : HPZoomIconAlertBase
    {
        protected override ColorThemeResourceKey BadgeColor => ColorThemeResourceKey.SystemFillColorCautionBackgroundBrush;

        public HPZoomIconAlertImportant() => Build();
    }

    public sealed class HPZoomIconAlertNormal : HPZoomIconAlertBase
    {
        protected override ColorThemeResourceKey BadgeColor => ColorThemeResourceKey.SystemFillColorNeutralBackgroundBrush;

        public HPZoomIconAlertNormal() => Build();
    }

    /// <summary>
    /// The sync status mark (a sync glyph).
    /// </summary>
    public sealed class HPZoomIconSyncStat : HPZoomIconBase
    {
        public HPZoomIconSyncStat() => Build();

        protected override void Build() => Content = GlyphIcon("\uE895");
    }

    /// <summary>
    /// The home page's zoomed-in area: the control that holds the zoom tiles.
    /// </summary>
    public sealed class HPZoom : UserControl
    {
    }
}
