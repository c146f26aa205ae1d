/*
 * A Flyout whose presenter has no background, padding, border, default shadow or vertical
 * scrolling, so a TailContainer set as Content draws its own bubble and shadow. Each time it
 * opens, it measures the Target against the container's parent element and picks the side whose
 * computed distance is smallest. It then sets the container's Placement and TailAnchorOffset for
 * that side.
 */
using CommunityToolkit.WinUI.Controls;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace (Dev Express Namespace)
namespace Tortenex.CrmDesktop.Views.Controls
{
    public class TailedFlyout : Flyout
    {
        public TailedFlyout()
        {
            // Placement is worked out on Opened, once the content is shown and has a parent to
            // measure against.
            Opened += TailedFlyout_Opened;

            var style = new Style(typeof(FlyoutPresenter));
            style.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.Transparent)));
            style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
            style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            style.Setters.Add(new Setter(FlyoutPresenter.IsDefaultShadowEnabledProperty, false));
            style.Setters.Add(new Setter(ScrollViewer.VerticalScrollModeProperty, ScrollMode.Disabled));

            FlyoutPresenterStyle = style;

            AreOpenCloseAnimationsEnabled = false;
        }

        private void TailedFlyout_Opened(object? sender, object e)
        {
            // Content that is not a TailContainer, or a flyout without a Target, keeps whatever
            // placement it already had.
            if (Content is TailContainer container && Target != null)
            {
                CalculatePlacement(container);
            }
        }

        private void CalculatePlacement(TailContainer container)
        {
            // Get the immediate parent panel (usually the Grid in the template)
            if (container.Parent is not FrameworkElement panel || Target == null)
            {
                return;
            }

            // Any exception raised while measuring is swallowed and leaves the container's
            // Placement and offset unchanged.
            try
            {
                // The Target's corners are mapped into the panel's space, and that is the space
                // TailAnchorOffset is given in.
                var transform = Target.TransformToVisual(panel);

                // Calculate the Target's bounding box relative to the Panel
                var topLeft = transform.TransformPoint(new global::Windows.Foundation.Point(0, 0));

                var bottomRight = transform.TransformPoint(
                    new global::Windows.Foundation.Point(Target.ActualWidth, Target.ActualHeight));

                // --- Distances to Panel Boundaries (0, 0) to (width, height) ---

                var w = panel.ActualWidth;
                var h = panel.ActualHeight;

                // Top: 0 - Target Y is TopLeft.Y. Use 'Abs' in case the target is slightly outside.
                var distToTop = Math.Abs(bottomRight.Y - 0); // Simplified: use bottom-right Y

                // Bottom: Panel Height - Target Height Y is BottomRight.Y
                var distToBottom = Math.Abs(topLeft.Y - h);

                // Left: 0 - Target X is TopLeft.X
                var distToLeft = Math.Abs(bottomRight.X - 0);

                // Right: Panel Width - Target Width X is BottomRight.X
                var distToRight = Math.Abs(topLeft.X - w);

                // With a 400 by 300 panel and the Target spanning (50, 20) to (90, 40), the values
                // are top 40, bottom 280, left 90 and right 350. Top wins, and the anchor is (50 +
                // 90) / 2 = 70.
                var distances = new List<double>
                {
                    distToTop,     // 1
                    distToBottom,  // 2
                    distToLeft,    // 3
                    distToRight    // 4
                };

                var minDistance = distances.Where(x => x >= 0).Min();

                // Use a small epsilon for floating-point comparison
                if (Math.Abs(minDistance - distToTop) < 0.000001)
                {
                    container.Placement = TailPlacement.Top;
                    // A horizontal edge takes the Target's horizontal midpoint as its anchor,
                    // while the Left and Right branches below use the vertical midpoint.
                    var target = (topLeft.X + bottomRight.X) / 2;
                    container.TailAnchorOffset = target;
                }
                else if (Math.Abs(minDistance - distToBottom) < 0.000001)
                {
                    container.Placement = TailPlacement.Bottom;
                    var target = (topLeft.X + bottomRight.X) / 2;
                    container.TailAnchorOffset = target;
                }
                else if (Math.Abs(minDistance - distToLeft) < 0.000001)
                {
                    container.Placement = TailPlacement.Left;
                    var target = (topLeft.Y + bottomRight.Y) / 2;
                    container.TailAnchorOffset = target;
                }
                else if (Math.Abs(minDistance - distToRight) < 0.000001)
                {
                    container.Placement = TailPlacement.Right;
                    var target = (topLeft.Y + bottomRight.Y) / 2;
                    container.TailAnchorOffset = target;
                }
                else
                {
                    container.Placement = TailPlacement.Unknown;
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
