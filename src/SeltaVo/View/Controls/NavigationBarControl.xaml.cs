using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Linq;
using Windows.Foundation;


namespace SeltaVo.View.Controls
{
    /// <summary>
    /// Base user control for a header/footer navigation bar
    /// </summary>
    public sealed partial class NavigationBarControl : UserControl
    {
        /// <summary>
        /// Layout updated handling to avoid multiple updates
        /// </summary>
        private bool _ignoreSizeChanged = false;
        /// <summary>
        /// Toggled on each LayoutUpdated call, so only every other call adjusts the margin; the
        /// padding change made by that call raises another LayoutUpdated, which just resets the
        /// flag instead of looping.
        /// </summary>
        private bool _updatingLayout = false;
        /// <summary>
        /// Counts the adjusting passes; once it exceeds the threshold the handler detaches itself,
        /// and resizing is left to the SizeChanged handlers.
        /// </summary>
        private int _layoutUpdated = 0;
        private const int LAYOUT_UPDATED_TRESHOLD = 18;

        /// <summary>
        /// Dependency property for the center part of the bar. 
        /// Generated buttons or controls dependent on the main view.
        /// </summary>
        public static readonly DependencyProperty CenterAlignedContentProperty =
            DependencyProperty.Register(
                "CenterAlignedContent",
                typeof(object),
                typeof(NavigationBarControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Property to return/set content on the central part of the navigation bar
        /// </summary>
        public object CenterAlignedContent
        {
            get { return GetValue(CenterAlignedContentProperty); }
            set { SetValue(CenterAlignedContentProperty, value); }
        }

        /// <summary>
        /// Dependency property for the left side of the bar.
        /// Back buttons, navigation buttons or controls dependent on the main view.
        /// </summary>
        public static readonly DependencyProperty LeftAlignedContentProperty =
            DependencyProperty.Register(
                "LeftAlignedContent",
                typeof(object),
                typeof(NavigationBarControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Property to return/set content on the left part of the navigation bar
        /// </summary>
        public object LeftAlignedContent
        {
            get { return GetValue(LeftAlignedContentProperty); }
            set { SetValue(LeftAlignedContentProperty, value); }
        }

        /// <summary>
        /// Dependency property for the right side of the bar.
        /// Menu buttons, action buttons or controls dependent on the main view.
        /// </summary>
        public static readonly DependencyProperty RightAlignedContentProperty =
            DependencyProperty.Register(
                "RightAlignedContent",
                typeof(object),
                typeof(NavigationBarControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Property to return/set content on the right part of the navigation bar
        /// </summary>
        public object RightAlignedContent
        {
            get { return GetValue(RightAlignedContentProperty); }
            set { SetValue(RightAlignedContentProperty, value); }
        }
        public NavigationBarControl()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// This eventhandling keeps the center part centered while the three parts are laid out
        /// </summary>
        private void MainPanel_LayoutUpdated(object sender, object e)
        {
            // Runs SetTitleMargin without forcing UpdateLayout, since forcing layout from inside a
            // layout pass would recurse.
            if (!_updatingLayout)
            {
                _updatingLayout = true;
                _layoutUpdated++;
                SetTitleMargin(false);
            }
            else
            {
                _updatingLayout = false;
                // After 19 adjusting passes (threshold 18) this handler is removed for the life of
                // the control.
                if (_layoutUpdated > LAYOUT_UPDATED_TRESHOLD)
                {
                    this.MainPanel.LayoutUpdated -= MainPanel_LayoutUpdated;
                }
            }
        }

        private void ContentControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Skips events whose size did not actually change, so the padding is not recomputed
            // needlessly.
            if (e.PreviousSize != e.NewSize)
            {
                SetTitleMargin();
            }
        }

        private void CenterAlignedContentControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The flag is set just before this control's Padding is changed, so the resize caused
            // by our own padding is skipped once and does not recompute the margin again.
            if (!_ignoreSizeChanged)
            {
                SetTitleMargin();
            }
            // Cleared on every call, so at most one SizeChanged is ever ignored per padding
            // change.
            _ignoreSizeChanged = false;
        }

        /// <summary>
        /// Public interface to update the left and right supplied controls to make sure the center control is centered
        /// within the full size of the bar.
        /// </summary>
        public void SetTitleMargin(bool updateLayout = true)
        {
            // A zero width means the center part has not been measured yet (or is empty); its
            // rectangle would be meaningless, so nothing is changed.
            if (this.CenterAlignedContentControl.ActualWidth != 0)
            {
                if (updateLayout)
                {
                    this.LeftAlignedContentControl.UpdateLayout();
                    this.RightAlignedContentControl.UpdateLayout();
                    this.CenterAlignedContentControl.UpdateLayout();
                }

                // All rectangles are in window coordinates, so overlaps between the three parts
                // can be compared directly.
                Rect leftRect = this.GetElementRect(this.LeftAlignedContentControl);
                Rect rightRect = this.GetElementRect(this.RightAlignedContentControl);
                Rect centerRect = this.GetElementRect(this.CenterAlignedContentControl);
                Thickness margins = new Thickness();

                // Padding the center by the overlap width pushes its content clear of the side
                // part. Example: left spans 0 to 120 and center spans 100 to 300, giving a left
                // padding of 20.
                Rect intersect = RectHelper.Intersect(leftRect, centerRect);
                if (!intersect.IsEmpty)
                {
                    margins.Left = intersect.Width;
                }

                intersect = RectHelper.Intersect(rightRect, centerRect);
                if (!intersect.IsEmpty)
                {
                    margins.Right = intersect.Width;
                }

                // Assigning only on change avoids a SizeChanged/LayoutUpdated cycle when the
                // margins are already correct.
                if (this.CenterAlignedContentControl.Padding != margins)
                {
                    this._ignoreSizeChanged = true;
                    this.CenterAlignedContentControl.Padding = margins;
                }
            }
        }
        private Rect GetElementRect(FrameworkElement element)
        {
            // TransformToVisual(null) maps the element's origin into window coordinates; size
            // comes from the last layout pass.
            Rect elementRect = new Rect(element.TransformToVisual(null).TransformPoint(new Point()),
                new Size(element.ActualWidth, element.ActualHeight));
            return elementRect;
        }
    }
}
