// Stand-in for CommunityToolkit.WinUI.Controls (package CommunityToolkit.WinUI.Controls.Primitives, not served):
// WrapPanel, a panel that lays its children out in a row (or column) and wraps onto the next one when the
// space runs out, and StretchChild.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace CommunityToolkit.WinUI.Controls
{
    /// <summary>Whether the last child of each line is stretched to fill the rest of the line.</summary>
    public enum StretchChild
    {
        None,
        Last,
    }

    public partial class WrapPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(WrapPanel), new PropertyMetadata(Orientation.Horizontal, LayoutPropertyChanged));

        public static readonly DependencyProperty HorizontalSpacingProperty =
            DependencyProperty.Register(nameof(HorizontalSpacing), typeof(double), typeof(WrapPanel), new PropertyMetadata(0d, LayoutPropertyChanged));

        public static readonly DependencyProperty VerticalSpacingProperty =
            DependencyProperty.Register(nameof(VerticalSpacing), typeof(double), typeof(WrapPanel), new PropertyMetadata(0d, LayoutPropertyChanged));

        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register(nameof(Padding), typeof(Thickness), typeof(WrapPanel), new PropertyMetadata(default(Thickness), LayoutPropertyChanged));

        public static readonly DependencyProperty StretchChildProperty =
            DependencyProperty.Register(nameof(StretchChild), typeof(StretchChild), typeof(WrapPanel), new PropertyMetadata(StretchChild.None, LayoutPropertyChanged));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double HorizontalSpacing
        {
            get => (double)GetValue(HorizontalSpacingProperty);
            set => SetValue(HorizontalSpacingProperty, value);
        }

        public double VerticalSpacing
        {
            get => (double)GetValue(VerticalSpacingProperty);
            set => SetValue(VerticalSpacingProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public StretchChild StretchChild
        {
            get => (StretchChild)GetValue(StretchChildProperty);
            set => SetValue(StretchChildProperty, value);
        }

        private static void LayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WrapPanel panel)
            {
                panel.InvalidateMeasure();
                panel.InvalidateArrange();
            }
        }

        // U is the direction items flow in (X for Horizontal), V the direction lines stack in.
        private bool Horizontal => Orientation == Orientation.Horizontal;

        private double U(Size s) => Horizontal ? s.Width : s.Height;

        private double V(Size s) => Horizontal ? s.Height : s.Width;

        private Size ToSize(double u, double v) => Horizontal ? new Size(u, v) : new Size(v, u);

        private double SpacingU => Horizontal ? HorizontalSpacing : VerticalSpacing;

        private double SpacingV => Horizontal ? VerticalSpacing : HorizontalSpacing;

        protected override Size MeasureOverride(Size availableSize)
        {
            Thickness p = Padding;
            var inner = new Size(
                Math.Max(0, availableSize.Width - p.Left - p.Right),
                Math.Max(0, availableSize.Height - p.Top - p.Bottom));
            double limitU = U(inner);

            double lineU = 0, lineV = 0, totalU = 0, totalV = 0;
            bool lineHasItems = false;
            foreach (UIElement child in Children)
            {
                child.Measure(inner);
                if (child.Visibility == Visibility.Collapsed)
                {
                    continue;
                }

                double cu = U(child.DesiredSize), cv = V(child.DesiredSize);
                double needed = lineHasItems ? lineU + SpacingU + cu : cu;
                if (lineHasItems && needed > limitU)
                {
                    totalU = Math.Max(totalU, lineU);
                    totalV += lineV + SpacingV;
                    lineU = cu;
                    lineV = cv;
                }
                else
                {
                    lineU = needed;
                    lineV = Math.Max(lineV, cv);
                }

                lineHasItems = true;
            }

            if (lineHasItems)
            {
                totalU = Math.Max(totalU, lineU);
                totalV += lineV;
            }

            if (Horizontal ? !double.IsInfinity(inner.Width) && StretchChild == StretchChild.Last : !double.IsInfinity(inner.Height) && StretchChild == StretchChild.Last)
            {
                totalU = Math.Max(totalU, limitU);
            }

            Size size = ToSize(totalU, totalV);
            return new Size(size.Width + p.Left + p.Right, size.Height + p.Top + p.Bottom);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Thickness p = Padding;
            var inner = new Size(
                Math.Max(0, finalSize.Width - p.Left - p.Right),
                Math.Max(0, finalSize.Height - p.Top - p.Bottom));
            double limitU = U(inner);

            // Split the children into lines first, so each line's height (V) is known when it is placed.
            var lines = new List<List<UIElement>>();
            var current = new List<UIElement>();
            double lineU = 0;
            foreach (UIElement child in Children)
            {
                if (child.Visibility == Visibility.Collapsed)
                {
                    continue;
                }

                double cu = U(child.DesiredSize);
                double needed = current.Count > 0 ? lineU + SpacingU + cu : cu;
                if (current.Count > 0 && needed > limitU)
                {
                    lines.Add(current);
                    current = new List<UIElement>();
                    lineU = cu;
                }
                else
                {
                    lineU = needed;
                }

                current.Add(child);
            }

            if (current.Count > 0)
            {
                lines.Add(current);
            }

            double v = 0;
            foreach (List<UIElement> line in lines)
            {
                double lineV = line.Max(c => V(c.DesiredSize));
                double u = 0;
                for (int i = 0; i < line.Count; i++)
                {
                    UIElement child = line[i];
                    double cu = U(child.DesiredSize);
                    // This stub stretches the last child of every line to the end of that line;
                    // the toolkit WrapPanel stretches only the last child of the whole panel, and
                    // leaves the other lines at their natural length.
                    if (StretchChild == StretchChild.Last && i == line.Count - 1)
                    {
                        cu = Math.Max(cu, limitU - u);
                    }

                    Size s = ToSize(cu, lineV);
                    Point origin = Horizontal ? new Point(p.Left + u, p.Top + v) : new Point(p.Left + v, p.Top + u);
                    child.Arrange(new Rect(origin, s));
                    u += cu + SpacingU;
                }

                v += lineV + SpacingV;
            }

            foreach (UIElement child in Children)
            {
                if (child.Visibility == Visibility.Collapsed)
                {
                    child.Arrange(new Rect(0, 0, 0, 0));
                }
            }

            return finalSize;
        }
    }
}
