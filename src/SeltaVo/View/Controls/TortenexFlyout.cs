/*
 * Wraps a WinUI Flyout so callers can set the presenter's look and placement as plain properties
 * and open or close it through IsOpen. Each appearance property keeps its value and a ready
 * Setter. Opening builds a fresh FlyoutPresenter style, based on StyleFlyout, from whichever
 * setters exist, then shows the flyout at PlacementTarget. Placement and the two offsets feed
 * AdjustMargins, which produces the Margin setter. The inner flyout's Closed event resets the open
 * flag and is raised again to callers, so values changed while open apply only at the next
 * opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Views.Features;

namespace SeltaVo.View.Controls
{
    public class TortenexFlyout
    {
        public TortenexFlyout()
        {
            // The default placement is FlyoutPlacementMode.Left, which the Placement getter
            // reports as PlacementMode.Right. AdjustMargins is not called here, so there is no
            // margin setter until Placement or an offset is set.
            _flyOut = new Flyout { AreOpenCloseAnimationsEnabled = false }; ;
            _flyOut.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Left;
            _flyOut.Closed += _flyOut_Closed;
        }

        /// <summary>
        /// The resource is read when the instance is created. The "as" cast leaves the field null
        /// when the resource is not a Style, and the built style then has no BasedOn.
        /// </summary>
        Style _styleFlyout = Microsoft.UI.Xaml.Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style;
 
        /// <summary>
        /// Clearing _IsOpen here lets a later IsOpen = true open the flyout again. The event is
        /// raised again with this wrapper as sender.
        /// </summary>
        void _flyOut_Closed(object sender, object e)
        {
            _IsOpen = false;
            if (Closed != null)
            {
                Closed(this, e);
            }
        }

        /// <summary>
        /// Each value field below is paired with a Setter that stays null until its property is
        /// first changed. Only non-null setters reach the presenter.
        /// </summary>
        Flyout _flyOut;
        Setter _margin;
        Boolean _IsOpen;
        double _verticalOffset;
        double _horizontalOffset;
        HorizontalAlignment _horizontalAlignment;
        Setter _horizontalAlignmentSet;
        Thickness _padding;
        Setter _paddingSet;
        double _maxHeight;
        Setter _maxHeightSet;
        double _minHeight;
        Setter _minHeightSet;
        double _minWidth;
        Setter _minWidthSet;
        double _maxWidth;
        Setter _maxWidthSet;
        Brush _brush;
        Setter _brushSet;
        Thickness _borderThick;
        Setter _borderThickSet;
        SolidColorBrush _background;
        Setter _backgroundSet;
        /// <summary>
        /// These two fields are public. Assigning them directly creates no setter, so only the
        /// matching properties make the value reach the presenter.
        /// </summary>
        public ScrollBarVisibility _verticalScrollBarVisibility;
        Setter _verticalScrollBarVisibilitySet;
        public ScrollMode _verticalScrollMode;
        Setter _verticalScrollModeSet;

        public Boolean IsOpen
        {
            get { return _IsOpen; }
            set
            {
                // Assigning the current value does nothing, so the style is not rebuilt and the
                // flyout is not shown again.
                if (_IsOpen != value)
                {
                    _IsOpen = value;
                    if (_IsOpen)
                    {
                        var baseStyle = this.StyleFlyout;

                        // A new Style is built on every opening, so setters created since the last
                        // opening take effect now. Null entries stand for properties never set;
                        // they are skipped, so the base style's values stay.
                        Style style = new Style(typeof(FlyoutPresenter));
                        style.BasedOn = baseStyle;
                        List<Setter> setters = new List<Setter>() { _borderThickSet, _margin, _paddingSet, _maxHeightSet, _brushSet, _borderThickSet, _backgroundSet, _minWidthSet, _horizontalAlignmentSet, _minHeightSet, _maxWidthSet, _verticalScrollBarVisibilitySet, _verticalScrollModeSet };
                        foreach (Setter setter in setters)
                        {
                            if (setter != null)
                            {
                                style.Setters.Add(setter);
                            }
                        }

                        _flyOut.FlyoutPresenterStyle = style;

                        // With no PlacementTarget, or when GetAncestors returns null or nothing,
                        // the style is assigned but nothing is shown. _IsOpen stays true, so a
                        // further IsOpen = true is ignored until IsOpen is set to false.
                        if (this.PlacementTarget != null)
                        {
                            var parent = this.PlacementTarget.GetAncestors();
                            if (parent == null || parent.Count() == 0)
                            {
                                return;
                            }

                            _flyOut.ShowAt(this.PlacementTarget);
                        }
                    }
                    else
                    {
                        _flyOut.Hide();
                    }
                }
            }
        }

        public event EventHandler<object> Closed;

        public FrameworkElement PlacementTarget { get; set; }

        /// <summary>
        /// Left and right map crosswise: PlacementMode.Left is stored as FlyoutPlacementMode.Right
        /// and the reverse, Top and Bottom map directly, and Mouse maps to Full. The getter
        /// reverses the same mapping, so a value set here reads back unchanged.
        /// </summary>
        public Microsoft.UI.Xaml.Controls.Primitives.PlacementMode Placement
        {
            get 
            {
                switch (_flyOut.Placement)
                {
                    case Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Bottom:
                        return Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom;
                    case Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Right:
                        return Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Left;
                    case Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Top:
                        return Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top;
                    case Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Left:
                        return Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right;
                    case Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Full:
                        return Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Mouse;
                }
                return PlacementMode.Right;
            }
            set
            {
                // A PlacementMode outside these five cases leaves the flyout placement unchanged.
                // Margins are still recomputed.
                switch (value)
                {
                    case Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top:
                        _flyOut.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Top;
                        break;
                    case Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom:
                        _flyOut.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Bottom;
                        break;
                    case Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Left:
                        _flyOut.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Right;
                        break;
                    case Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right:
                        _flyOut.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Left;
                        break;
                    case Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Mouse:
                        _flyOut.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Full;
                        break;
                }
                AdjustMargins();
            }
        }

        public double VerticalOffset
        {
            get { return _verticalOffset; }
            set { _verticalOffset = value; AdjustMargins(); }
        }

        public double HorizontalOffset
        {
            get { return _horizontalOffset; }
            set { _horizontalOffset = value; AdjustMargins(); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return _horizontalAlignment; }
            // Unlike the other properties, this one rebuilds its setter on every assignment, even
            // when the value is unchanged.
            set { _horizontalAlignment = value; _horizontalAlignmentSet = new Setter(FrameworkElement.HorizontalAlignmentProperty, _horizontalAlignment); }
        }

        /// <summary>
        /// Turns the offsets into a presenter margin whose sides depend on the current flyout
        /// placement. For example, FlyoutPlacementMode.Bottom with VerticalOffset 8 and
        /// HorizontalOffset 4 gives Left 4 and Top 8. FlyoutPlacementMode.Left with the same
        /// offsets gives Right 4 and Bottom 8. Full and unlisted placements give a zero margin.
        /// </summary>
        void AdjustMargins()
        {
            Thickness value = new Thickness();
            switch (_flyOut.Placement)
            {
                case FlyoutPlacementMode.Bottom:
                    value.Top = _verticalOffset;
                    value.Left = _horizontalOffset;
                    break;
                case FlyoutPlacementMode.Left:
                    value.Bottom = _verticalOffset;
                    value.Right = _horizontalOffset;
                    break;
                case FlyoutPlacementMode.Right:
                    value.Bottom = _verticalOffset;
                    value.Left = _horizontalOffset;
                    break;
                case FlyoutPlacementMode.Top:
                    value.Bottom = _verticalOffset;
                    value.Left = _horizontalOffset;
                    break;
            }
            // The setter is replaced, not edited, so a style already assigned keeps the old margin
            // until the next opening.
            _margin = new Setter(Microsoft.UI.Xaml.FrameworkElement.MarginProperty, value);
        }

        public UIElement Content
        {
            get { return _flyOut.Content; }
            set { _flyOut.Content = value; }
        }

        /// <summary>
        /// The value is stored as the presenter's Padding. The presenter's Margin comes only from
        /// AdjustMargins.
        /// </summary>
        public Thickness Margin
        {
            get { return _padding; }
            set { if (_padding != value) { _padding = value; _paddingSet = new Setter(Control.PaddingProperty, _padding); } }
        }

        public double MaxHeight
        {
            get { return _maxHeight; }
            // Because of the equality check, assigning the field's default first creates no
            // setter. For example, MaxHeight = 0 on a new instance leaves _maxHeightSet null, and
            // the base style's value stays in force. The same holds for the other checked
            // properties.
            set { if (_maxHeight != value) { _maxHeight = value; _maxHeightSet = new Setter(FrameworkElement.MaxHeightProperty, _maxHeight); } }
        }

        public double MinHeight
        {
            get { return _minHeight; }
            set { if (_minHeight != value) { _minHeight = value; _minHeightSet = new Setter(FrameworkElement.MinHeightProperty, _minHeight); } }
        }

        public double MinWidth
        {
            get { return _minWidth; }
            set { if (_minWidth != value) { _minWidth = value; _minWidthSet = new Setter(FrameworkElement.MinWidthProperty, _minWidth); } }
        }

        public double MaxWidth
        {
            get { return _maxWidth; }
            set { if (_maxWidth != value) { _maxWidth = value; _maxWidthSet = new Setter(FrameworkElement.MaxWidthProperty, _maxWidth); } }
        }

        public Brush BorderBrush
        {
            get { return _brush; }
            // Brushes are compared by reference, so a different brush object with the same color
            // still replaces the setter.
            set { if (_brush != value) { _brush = value; _brushSet = new Setter(Control.BorderBrushProperty, _brush); } }
        }

        public Thickness BorderThickness
        {
            get { return _borderThick; }
            set { if (_borderThick != value) { _borderThick = value; _borderThickSet = new Setter(Control.BorderThicknessProperty, _borderThick); } }
        }

        public object Tag
        { get; set; }

        public SolidColorBrush Background
        {
            get { return _background; }
            set { if (_background != value) { _background = value; _backgroundSet = new Setter(Control.BackgroundProperty, _background); } }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return _verticalScrollBarVisibility; }
            set { if (_verticalScrollBarVisibility != value) { _verticalScrollBarVisibility = value; _verticalScrollBarVisibilitySet = new Setter(ScrollViewer.VerticalScrollBarVisibilityProperty, _verticalScrollBarVisibility); } }
        }

        public ScrollMode VerticalScrollMode
        {
            get { return _verticalScrollMode; }
            set { if (_verticalScrollMode != value) { _verticalScrollMode = value; _verticalScrollModeSet = new Setter(ScrollViewer.VerticalScrollModeProperty, _verticalScrollMode); } }
        }

        /// <summary>
        /// Replacing StyleFlyout affects only the next opening, because the presenter style is
        /// built in the IsOpen setter.
        /// </summary>
        public Style StyleFlyout { get => _styleFlyout; set => _styleFlyout = value; }
    }
}
