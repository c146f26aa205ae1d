// Stand-in for CommunityToolkit.WinUI.Media (package CommunityToolkit.WinUI.Media, not served): AttachedCardShadow,
// a card-style shadow attached through CommunityToolkit.WinUI.Effects.Shadow, and InnerContentClipMode.
using Microsoft.UI.Xaml;

namespace CommunityToolkit.WinUI.Media
{
    public enum InnerContentClipMode
    {
        None,
        CompositionMaskBrush,
        CompositionGeometricClip,
    }

    public sealed class AttachedCardShadow : AttachedShadowBase
    {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(double), typeof(AttachedCardShadow), new PropertyMetadata(4d, (d, e) => ((AttachedCardShadow)d).UpdateAll()));

        public static readonly DependencyProperty InnerContentClipModeProperty =
            DependencyProperty.Register(nameof(InnerContentClipMode), typeof(InnerContentClipMode), typeof(AttachedCardShadow), new PropertyMetadata(InnerContentClipMode.CompositionGeometricClip, (d, e) => ((AttachedCardShadow)d).UpdateAll()));

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public InnerContentClipMode InnerContentClipMode
        {
            get => (InnerContentClipMode)GetValue(InnerContentClipModeProperty);
            set => SetValue(InnerContentClipModeProperty, value);
        }
    }
}
