// Stand-in for CommunityToolkit.WinUI.Controls (package CommunityToolkit.WinUI.Controls.DockPanel, not served):
// DockPanel, which docks each child to an edge (the Dock attached property) and gives the last child the rest
// of the space when LastChildFill is set.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace CommunityToolkit.WinUI.Controls
{
    public enum Dock
    {
        Left,
        Top,
        Right,
        Bottom,
    }

    public partial class DockPanel : Panel
    {
        public static readonly DependencyProperty DockProperty =
            DependencyProperty.RegisterAttached("Dock", typeof(Dock), typeof(DockPanel), new PropertyMetadata(Dock.Left, OnDockChanged));

        /// <summary>
        /// This stub has no Padding property, unlike the toolkit's DockPanel, so its children are
        /// docked right against the panel's edges.
        /// </summary>
        public static readonly DependencyProperty LastChildFillProperty =
            DependencyProperty.Register(nameof(LastChildFill), typeof(bool), typeof(DockPanel), new PropertyMetadata(true, (d, e) => (d as DockPanel)?.InvalidateArrange()));

        public static Dock GetDock(FrameworkElement obj) => (Dock)obj.GetValue(DockProperty);

        public static void SetDock(FrameworkElement obj, Dock value) => obj.SetValue(DockProperty, value);

        public bool LastChildFill
        {
            get => (bool)GetValue(LastChildFillProperty);
            set => SetValue(LastChildFillProperty, value);
        }

        private static void OnDockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element && element.Parent is DockPanel panel)
            {
                panel.InvalidateArrange();
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double usedW = 0, usedH = 0, maxW = 0, maxH = 0;
            foreach (FrameworkElement child in Children.OfType<FrameworkElement>())
            {
                child.Measure(new Size(Math.Max(0, availableSize.Width - usedW), Math.Max(0, availableSize.Height - usedH)));
                Size s = child.DesiredSize;
                switch (GetDock(child))
                {
                    case Dock.Left:
                    case Dock.Right:
                        maxH = Math.Max(maxH, usedH + s.Height);
                        usedW += s.Width;
                        break;
                    default:
                        maxW = Math.Max(maxW, usedW + s.Width);
                        usedH += s.Height;
                        break;
                }
            }

            return new Size(Math.Max(maxW, usedW), Math.Max(maxH, usedH));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var children = Children.OfType<FrameworkElement>().ToList();
            double left = 0, top = 0, right = 0, bottom = 0;
            for (int i = 0; i < children.Count; i++)
            {
                FrameworkElement child = children[i];
                double w = Math.Max(0, finalSize.Width - left - right);
                double h = Math.Max(0, finalSize.Height - top - bottom);
                if (LastChildFill && i == children.Count - 1)
                {
                    child.Arrange(new Rect(left, top, w, h));
                    break;
                }

                Size s = child.DesiredSize;
                switch (GetDock(child))
                {
                    case Dock.Left:
                        child.Arrange(new Rect(left, top, Math.Min(s.Width, w), h));
                        left += Math.Min(s.Width, w);
                        break;
                    case Dock.Right:
                        child.Arrange(new Rect(finalSize.Width - right - Math.Min(s.Width, w), top, Math.Min(s.Width, w), h));
                        right += Math.Min(s.Width, w);
                        break;
                    case Dock.Top:
                        child.Arrange(new Rect(left, top, w, Math.Min(s.Height, h)));
                        top += Math.Min(s.Height, h);
                        break;
                    case Dock.Bottom:
                        child.Arrange(new Rect(left, finalSize.Height - bottom - Math.Min(s.Height, h), w, Math.Min(s.Height, h)));
                        bottom += Math.Min(s.Height, h);
                        break;
                }
            }

            return finalSize;
        }
    }
}
