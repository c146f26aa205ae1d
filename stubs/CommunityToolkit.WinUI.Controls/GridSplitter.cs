// Stand-in for CommunityToolkit.WinUI.Controls (package CommunityToolkit.WinUI.Controls.Sizers, not served):
// SizerBase and GridSplitter, which resizes the Grid rows or columns on either side of it as it is dragged
// (with the mouse, touch, or the arrow keys).
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace CommunityToolkit.WinUI.Controls
{
    /// <summary>Base of the sizer controls: turns drags and arrow keys into horizontal or vertical changes.</summary>
    public abstract partial class SizerBase : Control
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(SizerBase), new PropertyMetadata(Orientation.Vertical));

        public static readonly DependencyProperty DragIncrementProperty =
            DependencyProperty.Register(nameof(DragIncrement), typeof(double), typeof(SizerBase), new PropertyMetadata(1d));

        public static readonly DependencyProperty KeyboardIncrementProperty =
            DependencyProperty.Register(nameof(KeyboardIncrement), typeof(double), typeof(SizerBase), new PropertyMetadata(8d));

        private static ControlTemplate s_template;

        protected SizerBase()
        {
            // No theme resources ship with this stand-in: the sizer draws itself as a Border (transparent unless a
            // Background is set, so that it still takes pointer input).
            s_template ??= (ControlTemplate)Microsoft.UI.Xaml.Markup.XamlReader.Load(
                "<ControlTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">"
                + "<Border Background=\"{TemplateBinding Background}\" BorderBrush=\"{TemplateBinding BorderBrush}\" BorderThickness=\"{TemplateBinding BorderThickness}\"/></ControlTemplate>");
            // Applied as the element loads, so a Template or Background from a style wins.
            Loading += (s, e) =>
            {
                Template ??= s_template;
                Background ??= new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
            };
            ManipulationMode = ManipulationModes.TranslateX | ManipulationModes.TranslateY;
            IsTabStop = true;
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double DragIncrement
        {
            get => (double)GetValue(DragIncrementProperty);
            set => SetValue(DragIncrementProperty, value);
        }

        public double KeyboardIncrement
        {
            get => (double)GetValue(KeyboardIncrementProperty);
            set => SetValue(KeyboardIncrementProperty, value);
        }

        /// <summary>Called when a drag or key press starts a resize.</summary>
        protected abstract void OnDragStarting();

        /// <summary>Resize by a total horizontal change since the drag started; false if it cannot go further.</summary>
        protected abstract bool OnDragHorizontal(double horizontalChange);

        /// <summary>Resize by a total vertical change since the drag started; false if it cannot go further.</summary>
        protected abstract bool OnDragVertical(double verticalChange);

        protected override void OnManipulationStarted(ManipulationStartedRoutedEventArgs e)
        {
            OnDragStarting();
            base.OnManipulationStarted(e);
        }

        protected override void OnManipulationDelta(ManipulationDeltaRoutedEventArgs e)
        {
            double step = Math.Max(1, DragIncrement);
            double dx = Math.Truncate(e.Cumulative.Translation.X / step) * step;
            double dy = Math.Truncate(e.Cumulative.Translation.Y / step) * step;
            bool moved = Orientation == Orientation.Vertical ? OnDragHorizontal(dx) : OnDragVertical(dy);
            if (!moved)
            {
                e.Complete();
            }

            base.OnManipulationDelta(e);
        }

        protected override void OnKeyDown(KeyRoutedEventArgs e)
        {
            double step = KeyboardIncrement;
            // Left and Up both shrink, and Right and Down both grow, whatever the Orientation,
            // unlike the toolkit sizer, which answers only the two arrow keys along its own axis.
            double change = e.Key switch
            {
                VirtualKey.Left or VirtualKey.Up => -step,
                VirtualKey.Right or VirtualKey.Down => step,
                _ => 0,
            };

            if (change != 0)
            {
                OnDragStarting();
                bool horizontal = Orientation == Orientation.Vertical;
                if (FlowDirection == FlowDirection.RightToLeft && horizontal)
                {
                    change = -change;
                }

                _ = horizontal ? OnDragHorizontal(change) : OnDragVertical(change);
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
    }

    public partial class GridSplitter : SizerBase
    {
        public enum GridResizeDirection
        {
            Auto,
            Columns,
            Rows,
        }

        public enum GridResizeBehavior
        {
            BasedOnAlignment,
            CurrentAndNext,
            PreviousAndCurrent,
            PreviousAndNext,
        }

        public static readonly DependencyProperty ResizeDirectionProperty =
            DependencyProperty.Register(nameof(ResizeDirection), typeof(GridResizeDirection), typeof(GridSplitter), new PropertyMetadata(GridResizeDirection.Auto));

        public static readonly DependencyProperty ResizeBehaviorProperty =
            DependencyProperty.Register(nameof(ResizeBehavior), typeof(GridResizeBehavior), typeof(GridSplitter), new PropertyMetadata(GridResizeBehavior.BasedOnAlignment));

        public static readonly DependencyProperty ParentLevelProperty =
            DependencyProperty.Register(nameof(ParentLevel), typeof(int), typeof(GridSplitter), new PropertyMetadata(0));

        private double _currentSize;
        private double _siblingSize;
        private DependencyObject _current;
        private DependencyObject _sibling;

        public GridSplitter()
        {
            ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.SizeWestEast);
            Loaded += (s, e) => UpdateCursorAndOrientation();
        }

        public GridResizeDirection ResizeDirection
        {
            get => (GridResizeDirection)GetValue(ResizeDirectionProperty);
            set => SetValue(ResizeDirectionProperty, value);
        }

        public GridResizeBehavior ResizeBehavior
        {
            get => (GridResizeBehavior)GetValue(ResizeBehaviorProperty);
            set => SetValue(ResizeBehaviorProperty, value);
        }

        /// <summary>How many levels above the splitter's own parent the Grid to resize is.</summary>
        public int ParentLevel
        {
            get => (int)GetValue(ParentLevelProperty);
            set => SetValue(ParentLevelProperty, value);
        }

        private Grid TargetGrid
        {
            get
            {
                DependencyObject parent = Parent;
                for (int i = 0; i < ParentLevel && parent is FrameworkElement fe; i++)
                {
                    parent = fe.Parent;
                }

                return parent as Grid;
            }
        }

        /// <summary>Columns when the splitter is taller than wide or stretched vertically; Rows otherwise.</summary>
        private GridResizeDirection ActualDirection
        {
            get
            {
                if (ResizeDirection != GridResizeDirection.Auto)
                {
                    return ResizeDirection;
                }

                if (HorizontalAlignment != HorizontalAlignment.Stretch)
                {
                    return GridResizeDirection.Columns;
                }

                if (VerticalAlignment == VerticalAlignment.Stretch && ActualWidth <= ActualHeight)
                {
                    return GridResizeDirection.Columns;
                }

                return GridResizeDirection.Rows;
            }
        }

        private void UpdateCursorAndOrientation()
        {
            bool columns = ActualDirection == GridResizeDirection.Columns;
            Orientation = columns ? Orientation.Vertical : Orientation.Horizontal;
            ProtectedCursor = InputSystemCursor.Create(columns ? InputSystemCursorShape.SizeWestEast : InputSystemCursorShape.SizeNorthSouth);
        }

        protected override void OnDragStarting()
        {
            UpdateCursorAndOrientation();
            _current = null;
            _sibling = null;
            Grid grid = TargetGrid;
            if (grid is null)
            {
                return;
            }

            bool columns = ActualDirection == GridResizeDirection.Columns;
            int index = columns ? Grid.GetColumn(this) : Grid.GetRow(this);
            int count = columns ? grid.ColumnDefinitions.Count : grid.RowDefinitions.Count;

            GridResizeBehavior behavior = ResizeBehavior;
            if (behavior == GridResizeBehavior.BasedOnAlignment)
            {
                bool start = columns ? HorizontalAlignment == HorizontalAlignment.Left : VerticalAlignment == VerticalAlignment.Top;
                bool end = columns ? HorizontalAlignment == HorizontalAlignment.Right : VerticalAlignment == VerticalAlignment.Bottom;
                behavior = start ? GridResizeBehavior.PreviousAndCurrent : end ? GridResizeBehavior.CurrentAndNext : GridResizeBehavior.PreviousAndNext;
            }

            (int first, int second) = behavior switch
            {
                GridResizeBehavior.CurrentAndNext => (index, index + 1),
                GridResizeBehavior.PreviousAndCurrent => (index - 1, index),
                _ => (index - 1, index + 1),
            };

            if (first < 0 || second >= count)
            {
                return;
            }

            _current = columns ? grid.ColumnDefinitions[first] : grid.RowDefinitions[first];
            _sibling = columns ? grid.ColumnDefinitions[second] : grid.RowDefinitions[second];
            _currentSize = ActualSize(_current);
            _siblingSize = ActualSize(_sibling);
        }

        protected override bool OnDragHorizontal(double horizontalChange)
        {
            if (FlowDirection == FlowDirection.RightToLeft)
            {
                horizontalChange = -horizontalChange;
            }

            return Resize(horizontalChange);
        }

        protected override bool OnDragVertical(double verticalChange) => Resize(verticalChange);

        private bool Resize(double change)
        {
            if (_current is null || _sibling is null)
            {
                return false;
            }

            double newCurrent = _currentSize + change;
            double newSibling = _siblingSize - change;
            if (newCurrent < MinSize(_current) || newCurrent > MaxSize(_current) || newSibling < MinSize(_sibling) || newSibling > MaxSize(_sibling))
            {
                return false;
            }

            // Star-sized neighbours keep their proportion; fixed ones get pixel sizes.
            bool starBoth = IsStar(_current) && IsStar(_sibling);
            SetSize(_current, starBoth ? new GridLength(newCurrent, GridUnitType.Star) : new GridLength(newCurrent));
            if (!IsStar(_sibling) || starBoth)
            {
                SetSize(_sibling, starBoth ? new GridLength(newSibling, GridUnitType.Star) : new GridLength(newSibling));
            }

            return true;
        }

        private static double ActualSize(DependencyObject d) => d is ColumnDefinition c ? c.ActualWidth : ((RowDefinition)d).ActualHeight;

        private static double MinSize(DependencyObject d) => d is ColumnDefinition c ? c.MinWidth : ((RowDefinition)d).MinHeight;

        private static double MaxSize(DependencyObject d) => d is ColumnDefinition c ? c.MaxWidth : ((RowDefinition)d).MaxHeight;

        private static bool IsStar(DependencyObject d) => d is ColumnDefinition c ? c.Width.IsStar : ((RowDefinition)d).Height.IsStar;

        private static void SetSize(DependencyObject d, GridLength length)
        {
            if (d is ColumnDefinition c)
            {
                c.Width = length;
            }
            else
            {
                ((RowDefinition)d).Height = length;
            }
        }
    }
}
