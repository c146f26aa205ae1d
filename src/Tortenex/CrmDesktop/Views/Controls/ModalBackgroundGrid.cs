/*
 * Lays out a dimmed overlay as a three-by-three grid whose middle cell is meant to hold modal
 * content. The six Center dependency properties each forward their new value, through a change
 * callback, onto the one shared middle ColumnDefinition or RowDefinition held in the private
 * fields. Those fields must exist before any callback runs, so they are created by field
 * initializers ahead of the constructor body. The constructor inserts them between star-sized side
 * tracks and adds a translucent black layer over all nine cells.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Tortenex.CrmDesktop.Views.Controls
{
    public class ModalBackgroundGrid : Microsoft.UI.Xaml.Controls.Grid
    {
        /// <summary>
        /// Exposes positive infinity as a bindable value, for example so CenterMaxWidth or
        /// CenterMaxHeight can be set to it to lift the cap on the middle track.
        /// </summary>
        public static double Infinity => double.PositiveInfinity;
        public ColumnDefinition CenterColumnDefinition => _centerColumnDefinition;
        public RowDefinition CenterRowDefinition => _centerRowDefinition;
        /// <summary>
        /// Each callback copies the value only when it has the expected type, so any other value
        /// leaves the definition unchanged.
        /// </summary>
        private static void CenterHeightChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModalBackgroundGrid grid && e.NewValue is GridLength gridLength)
            {
                grid.CenterRowDefinition.Height = gridLength;
            }
        }
        public GridLength CenterHeight
        {
            get => (GridLength)GetValue(CenterHeightProperty);
            set => SetValue(CenterHeightProperty, value);
        }

        private static void CenterWidthChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModalBackgroundGrid grid && e.NewValue is GridLength gridLength)
            {
                grid.CenterColumnDefinition.Width = gridLength;
            }
        }
        public GridLength CenterWidth
        {
            get => (GridLength)GetValue(CenterWidthProperty);
            set => SetValue(CenterWidthProperty, value);
        }

        private static void CenterMaxWidthChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModalBackgroundGrid grid && e.NewValue is double maxWidth)
            {
                grid.CenterColumnDefinition.MaxWidth = maxWidth;
            }
        }
        public double CenterMaxWidth
        {
            get => (double)GetValue(CenterMaxWidthProperty);
            set => SetValue(CenterMaxWidthProperty, value);
        }

        private static void CenterMinWidthChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModalBackgroundGrid grid && e.NewValue is double minWidth)
            {
                grid.CenterColumnDefinition.MinWidth = minWidth;
            }
        }
        public double CenterMinWidth
        {
            get => (double)GetValue(CenterMinWidthProperty);
            set => SetValue(CenterMinWidthProperty, value);
        }

        private static void CenterMaxHeightChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModalBackgroundGrid grid && e.NewValue is double maxHeight)
            {
                grid.CenterRowDefinition.MaxHeight = maxHeight;
            }
        }
        public double CenterMaxHeight
        {
            get => (double)GetValue(CenterMaxHeightProperty);
            set => SetValue(CenterMaxHeightProperty, value);
        }

        private static void CenterMinHeightChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModalBackgroundGrid grid && e.NewValue is double MinWidth)
            {
                grid.CenterRowDefinition.MinHeight = MinWidth;
            }
        }
        public double CenterMinHeight
        {
            get => (double)GetValue(CenterMinHeightProperty);
            set => SetValue(CenterMinHeightProperty, value);
        }

        /// <summary>
        /// These defaults equal the values the field initializers give the middle definitions,
        /// because a callback only runs when a value changes and so never applies the default
        /// itself.
        /// </summary>
        public static readonly DependencyProperty CenterHeightProperty = DependencyProperty.Register(nameof(CenterHeight), typeof(GridLength), typeof(ModalBackgroundGrid), new PropertyMetadata(new GridLength(10, GridUnitType.Star), CenterHeightChangedCallback));
        public static readonly DependencyProperty CenterWidthProperty = DependencyProperty.Register(nameof(CenterWidth), typeof(GridLength), typeof(ModalBackgroundGrid), new PropertyMetadata(new GridLength(10, GridUnitType.Star), CenterWidthChangedCallback));
        public static readonly DependencyProperty CenterMaxWidthProperty = DependencyProperty.Register(nameof(CenterMaxWidth), typeof(double), typeof(ModalBackgroundGrid), new PropertyMetadata(1400d, CenterMaxWidthChangedCallback));
        public static readonly DependencyProperty CenterMinWidthProperty = DependencyProperty.Register(nameof(CenterMinWidth), typeof(double), typeof(ModalBackgroundGrid), new PropertyMetadata(700d, CenterMinWidthChangedCallback));
        public static readonly DependencyProperty CenterMaxHeightProperty = DependencyProperty.Register(nameof(CenterMaxHeight), typeof(double), typeof(ModalBackgroundGrid), new PropertyMetadata(900d, CenterMaxHeightChangedCallback));
        public static readonly DependencyProperty CenterMinHeightProperty = DependencyProperty.Register(nameof(CenterMinHeight), typeof(double), typeof(ModalBackgroundGrid), new PropertyMetadata(500d, CenterMinHeightChangedCallback));



        /// <summary>
        /// The same instances are added to the grid and kept here, so later property changes resize
        /// the live middle column and row.
        /// </summary>
        ColumnDefinition _centerColumnDefinition = new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star), MaxWidth = 1400, MinWidth = 700 };
        RowDefinition _centerRowDefinition = new RowDefinition { Height = new GridLength(10, GridUnitType.Star), MinHeight = 500, MaxHeight = 900 };

        /// <summary>
        /// The side tracks are 1* and the middle is 10*, so the middle gets ten twelfths of the
        /// space before its min and max apply.
        /// </summary>
        public ModalBackgroundGrid()
        {
            // At 1200 wide the middle gets 1000, inside 700 to 1400, and each side gets 100; at
            // 2400 the middle's 2000 is capped at 1400 and each side gets 500.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(_centerColumnDefinition);
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(_centerRowDefinition);
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Half-opaque black dims whatever lies beneath the grid while its middle cell stays
            // open for content.
            var background = new Grid
            {
                Opacity = 0.5,
                Background = new SolidColorBrush(Colors.Black),
            };
            // Spanning all three columns and rows makes the dimming cover the side margins as well
            // as the middle cell.
            SetColumnSpan(background, 3);
            SetRowSpan(background, 3);
            // Added first, so children added later draw above this layer.
            Children.Add(background);
        }
    }
}
