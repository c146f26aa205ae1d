// Stand-in for CommunityToolkit.WinUI.Controls (package CommunityToolkit.WinUI.Controls.LayoutTransformControl,
// not served): LayoutTransformControl, which hosts one Child and applies Transform to it during layout, so that
// (for example) a 90 degree rotation swaps the width and height the control takes up.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace CommunityToolkit.WinUI.Controls
{
    public partial class LayoutTransformControl : Control
    {
        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register(nameof(Child), typeof(FrameworkElement), typeof(LayoutTransformControl), new PropertyMetadata(null, (d, e) => ((LayoutTransformControl)d).OnChildChanged((FrameworkElement)e.NewValue)));

        /// <summary>
        /// Assigning a new Transform re-measures the control, but in this stub changing a property
        /// of the current Transform (such as a rotation's angle) does not; the toolkit control also
        /// watches the transform's own properties and updates its layout when they change.
        /// </summary>
        public static readonly DependencyProperty TransformProperty =
            DependencyProperty.Register(nameof(Transform), typeof(Transform), typeof(LayoutTransformControl), new PropertyMetadata(null, (d, e) => ((LayoutTransformControl)d).InvalidateMeasure()));

        private readonly Border _layoutRoot = new();
        private readonly MatrixTransform _matrixTransform = new();
        private Matrix _matrix = Matrix.Identity;

        public LayoutTransformControl()
        {
            IsTabStop = false;
            UseLayoutRounding = false;
            // The control has no template of its own: the layout root is its only visual child.
            Template = (ControlTemplate)Microsoft.UI.Xaml.Markup.XamlReader.Load(
                "<ControlTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><ContentPresenter x:Name=\"Presenter\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"/></ControlTemplate>");
            _layoutRoot.RenderTransform = _matrixTransform;
        }

        public FrameworkElement Child
        {
            get => (FrameworkElement)GetValue(ChildProperty);
            set => SetValue(ChildProperty, value);
        }

        public Transform Transform
        {
            get => (Transform)GetValue(TransformProperty);
            set => SetValue(TransformProperty, value);
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("Presenter") is ContentPresenter presenter)
            {
                presenter.Content = _layoutRoot;
            }
        }

        private void OnChildChanged(FrameworkElement child)
        {
            _layoutRoot.Child = child;
            InvalidateMeasure();
        }

        /// <summary>The template's presenter that holds the layout root, or the layout root itself before the template is applied.</summary>
        private UIElement TemplateRoot => VisualTreeHelper.GetChildrenCount(this) > 0 && VisualTreeHelper.GetChild(this, 0) is UIElement root ? root : _layoutRoot;

        private Matrix CurrentMatrix()
        {
            if (Transform is null)
            {
                return Matrix.Identity;
            }

            // Transform the unit vectors to read the transform's 2x2 part (translation is ignored for layout).
            Point o = Transform.TransformPoint(new Point(0, 0));
            Point x = Transform.TransformPoint(new Point(1, 0));
            Point y = Transform.TransformPoint(new Point(0, 1));
            return new Matrix(x.X - o.X, x.Y - o.Y, y.X - o.X, y.Y - o.Y, 0, 0);
        }

        private static Rect Bounds(Matrix m, Size s)
        {
            Point[] pts =
            {
                new Point(0, 0), new Point(s.Width, 0), new Point(0, s.Height), new Point(s.Width, s.Height),
            };
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (Point p in pts)
            {
                double px = (p.X * m.M11) + (p.Y * m.M21);
                double py = (p.X * m.M12) + (p.Y * m.M22);
                minX = Math.Min(minX, px);
                minY = Math.Min(minY, py);
                maxX = Math.Max(maxX, px);
                maxY = Math.Max(maxY, py);
            }

            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _matrix = CurrentMatrix();
            FrameworkElement child = Child;
            if (child is null)
            {
                return new Size(0, 0);
            }

            // For rotations by a multiple of 90 degrees the available size swaps; otherwise measure unconstrained.
            bool swapped = Math.Abs(_matrix.M11) < 1e-9 && Math.Abs(_matrix.M22) < 1e-9;
            // In this stub, a transform that is neither axis-aligned nor a 90 degree rotation
            // measures the child with unlimited space, so the child takes its natural size; the
            // toolkit control instead measures the child at the largest size whose transformed
            // bounds still fit the available space.
            Size childAvailable = swapped ? new Size(availableSize.Height, availableSize.Width)
                : (Math.Abs(_matrix.M12) < 1e-9 && Math.Abs(_matrix.M21) < 1e-9) ? availableSize
                : new Size(double.PositiveInfinity, double.PositiveInfinity);
            UIElement root = TemplateRoot;
            root.Measure(childAvailable);
            Rect bounds = Bounds(_matrix, root.DesiredSize);
            return new Size(bounds.Width, bounds.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            FrameworkElement child = Child;
            if (child is null)
            {
                return finalSize;
            }

            bool swapped = Math.Abs(_matrix.M11) < 1e-9 && Math.Abs(_matrix.M22) < 1e-9;
            UIElement root = TemplateRoot;
            Size childSize = swapped ? new Size(finalSize.Height, finalSize.Width) : root.DesiredSize;
            if (!swapped && Math.Abs(_matrix.M12) < 1e-9 && Math.Abs(_matrix.M21) < 1e-9)
            {
                childSize = new Size(finalSize.Width / Math.Max(1e-9, Math.Abs(_matrix.M11)), finalSize.Height / Math.Max(1e-9, Math.Abs(_matrix.M22)));
            }

            Rect bounds = Bounds(_matrix, childSize);
            _matrixTransform.Matrix = new Matrix(_matrix.M11, _matrix.M12, _matrix.M21, _matrix.M22, -bounds.X, -bounds.Y);
            root.Arrange(new Rect(0, 0, childSize.Width, childSize.Height));
            return finalSize;
        }
    }
}
