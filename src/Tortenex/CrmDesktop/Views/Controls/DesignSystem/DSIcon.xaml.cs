/*
 * Shows a design-system icon built from up to two path layers, chosen by the DSIconType value.
 * Changing DSIconType looks up path geometry in the application resources by a key built from the
 * enum name. It puts a copy of that geometry on the primary IconSourceElement and, when present,
 * on SecondaryPathIcon, then applies SecondaryBrush to the second layer. Changing SecondaryBrush
 * only reapplies the brush. The cloning helpers copy a PathGeometry figure by figure and segment
 * by segment, so each icon instance gets its own geometry objects rather than the ones held in the
 * resources.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Views.Controls.DesignSystem
{
    public sealed partial class DSIcon : UserControl
    {
        /// <summary>
        /// Only a change of value runs DSIconTypeChanged. An icon whose DSIconType stays at the
        /// enum default loads nothing until it is given a different value.
        /// </summary>
        public static readonly DependencyProperty DSIconTypeProperty =
            DependencyProperty.Register(
                nameof(DSIconType),
                typeof(DSIconType),
                typeof(DSIcon),
                new PropertyMetadata(default(DSIconType), DSIconTypeChanged));

        /// <summary>
        /// ApplyBrushes touches only SecondaryPathIcon, so this brush never changes the primary
        /// layer.
        /// </summary>
        public static readonly DependencyProperty SecondaryBrushProperty =
            DependencyProperty.Register(
                nameof(SecondaryBrush),
                typeof(Brush),
                typeof(DSIcon),
                new PropertyMetadata(null, BrushChanged));

        public DSIconType DSIconType
        {
            get => (DSIconType)(GetValue(DSIconTypeProperty) ?? default(DSIconType));
            set => SetValue(DSIconTypeProperty, value);
        }

        public Brush SecondaryBrush
        {
            get => (Brush)GetValue(SecondaryBrushProperty);
            set => SetValue(SecondaryBrushProperty, value);
        }

        public DSIcon()
        {
            InitializeComponent();
        }

        private static void DSIconTypeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            (depObj as DSIcon)?.LoadIcon();
        }

        private static void BrushChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            (depObj as DSIcon)?.ApplyBrushes();
        }

        /// <summary>
        /// Resource keys are the enum name plus a suffix: a value named X reads "XPathData" for the
        /// primary layer and "XSecondaryPathData" for the optional second layer.
        /// </summary>
        private void LoadIcon()
        {
            ResourceDictionary resourceDictionary = Application.Current.Resources;
            string pathResourceKey = $"{DSIconType}PathData";

            // When the primary key is missing or holds something other than a PathIconSource, the
            // method returns before touching either layer, so the previously loaded icon stays as
            // it was.
            if (!resourceDictionary.TryGetValue(pathResourceKey, out object? primaryResource)
                || primaryResource is not PathIconSource primaryPathIconSource)
            {
                return;
            }

            // A copy is set instead of the resource object, so every icon gets its own geometry.
            // If the resource's Data is not a PathGeometry, Clone hands back the resource itself.
            IconSourceElement.SetValue(IconSourceElement.IconSourceProperty, Clone(primaryPathIconSource));

            string secondaryPathResourceKey = $"{DSIconType}SecondaryPathData";
            // A missing or mistyped secondary resource is not an error. The second layer is
            // cleared and collapsed, which also removes a layer left over from an earlier icon
            // type.
            if (resourceDictionary.TryGetValue(secondaryPathResourceKey, out object? secondaryResource)
                && secondaryResource is PathIconSource secondaryPathIconSource)
            {
                SecondaryPathIcon.Data = CloneGeometry(secondaryPathIconSource);
                SecondaryPathIcon.Visibility = Visibility.Visible;
            }
            else
            {
                SecondaryPathIcon.ClearValue(PathIcon.DataProperty);
                SecondaryPathIcon.Visibility = Visibility.Collapsed;
            }

            // Brushes are reapplied after the layers change so the secondary layer's foreground
            // matches SecondaryBrush for the new icon.
            ApplyBrushes();
        }

        private void ApplyBrushes()
        {
            // A null brush clears the local Foreground value rather than assigning null, letting
            // the element fall back to its style or inherited foreground.
            if (SecondaryBrush == null)
            {
                SecondaryPathIcon.ClearValue(PathIcon.ForegroundProperty);
                return;
            }

            SecondaryPathIcon.Foreground = SecondaryBrush;
        }

        private PathIconSource Clone(PathIconSource pathIconSource)
        {
            PathGeometry? pathGeometry = CloneGeometry(pathIconSource);

            if (pathGeometry != null)
            {
                return new PathIconSource { Data = pathGeometry };
            }

            return pathIconSource;
        }

        /// <summary>
        /// Returns null when the source's Data is not a PathGeometry. Figures are copied in their
        /// original order, so the drawing order is kept.
        /// </summary>
        private static PathGeometry? CloneGeometry(PathIconSource pathIconSource)
        {
            if (pathIconSource.Data is not PathGeometry pathGeometry)
            {
                return null;
            }

            PathGeometry clonedGeometry = new PathGeometry();

            foreach (PathFigure figure in pathGeometry.Figures)
            {
                clonedGeometry.Figures.Add(CloneFigure(figure));
            }

            return clonedGeometry;
        }

        /// <summary>
        /// Copies the figure's start point and its closed and filled flags, then its segments in
        /// order. Segments that CloneSegment does not recognise come back null and are left out of
        /// the copy.
        /// </summary>
        private static PathFigure CloneFigure(PathFigure figure)
        {
            PathFigure clonedFigure = new PathFigure
            {
                IsClosed = figure.IsClosed,
                IsFilled = figure.IsFilled,
                StartPoint = figure.StartPoint
            };

            foreach (PathSegment segment in figure.Segments)
            {
                PathSegment clonedSegment = CloneSegment(segment);
                if (clonedSegment != null)
                {
                    clonedFigure.Segments.Add(clonedSegment);
                }
            }

            return clonedFigure;
        }

        /// <summary>
        /// Handles seven segment types by copying their point and shape properties into a new
        /// instance; the poly variants copy each point of their Points collection. Any other
        /// segment type yields null, which CloneFigure skips.
        /// </summary>
        private static PathSegment CloneSegment(PathSegment pathSegment)
        {
            if (pathSegment is ArcSegment arcSegment)
            {
                return new ArcSegment
                {
                    IsLargeArc = arcSegment.IsLargeArc,
                    Point = arcSegment.Point,
                    RotationAngle = arcSegment.RotationAngle,
                    Size = arcSegment.Size,
                    SweepDirection = arcSegment.SweepDirection
                };
            }

            if (pathSegment is BezierSegment bezierSegment)
            {
                return new BezierSegment
                {
                    Point1 = bezierSegment.Point1,
                    Point2 = bezierSegment.Point2,
                    Point3 = bezierSegment.Point3
                };
            }

            if (pathSegment is LineSegment lineSegment)
            {
                return new LineSegment { Point = lineSegment.Point };
            }

            if (pathSegment is PolyBezierSegment polyBezierSegment)
            {
                PolyBezierSegment clonedSegment = new PolyBezierSegment();
                foreach (global::Windows.Foundation.Point point in polyBezierSegment.Points)
                {
                    clonedSegment.Points.Add(point);
                }

                return clonedSegment;
            }

            if (pathSegment is PolyLineSegment polyLineSegment)
            {
                PolyLineSegment clonedSegment = new PolyLineSegment();
                foreach (global::Windows.Foundation.Point point in polyLineSegment.Points)
                {
                    clonedSegment.Points.Add(point);
                }

                return clonedSegment;
            }

            if (pathSegment is PolyQuadraticBezierSegment polyQuadraticBezierSegment)
            {
                PolyQuadraticBezierSegment clonedSegment = new PolyQuadraticBezierSegment();
                foreach (global::Windows.Foundation.Point point in polyQuadraticBezierSegment.Points)
                {
                    clonedSegment.Points.Add(point);
                }

                return clonedSegment;
            }

            if (pathSegment is QuadraticBezierSegment quadraticBezierSegment)
            {
                return new QuadraticBezierSegment
                {
                    Point1 = quadraticBezierSegment.Point1,
                    Point2 = quadraticBezierSegment.Point2
                };
            }

            return null!;
        }
    }

}
