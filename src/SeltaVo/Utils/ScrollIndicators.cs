using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.View.Utility;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Shows or hides an upper and a lower hint depending on whether a ScrollViewer is at its top
    /// or bottom; either hint may be null.
    /// </summary>
    public class ScrollIndicators
    {
        private ScrollViewer _scrollViewer;
        private TextBlock _upperIndicator;
        private TextBlock _lowerIndicator;
        private double _topScroll;
        private Thickness _margin;

        public ScrollIndicators(ScrollViewer scrollViewer, TextBlock upperIndicator, TextBlock lowerIndicator, Thickness margin)
        {
            _scrollViewer = scrollViewer;
            _upperIndicator = upperIndicator;
            _lowerIndicator = lowerIndicator;
            _margin = margin;
            PrepareEvents();
        }

        /// <summary>
        /// With a null dependencyObject nothing is stored or wired, so every later call returns
        /// early on the null scroll viewer.
        /// </summary>
        public ScrollIndicators(DependencyObject dependencyObject, TextBlock upperIndicator, TextBlock lowerIndicator, Thickness margin)
        {
            if (dependencyObject != null)
            {
                _scrollViewer = ViewUtils.GetScrollViewer(dependencyObject);
                _upperIndicator = upperIndicator;
                _lowerIndicator = lowerIndicator;
                _margin = margin;
                PrepareEvents();
            }
        }

        /// <summary>
        /// Unregisters all the event handlers.
        /// Control's whose events are being handled need to call this function on unload.
        /// </summary>
        public void CleanUp()
        {
            if (_scrollViewer == null)
            {
                return;
            }

            _scrollViewer.Loaded -= _scrollViewer_Loaded;
            _scrollViewer.Unloaded -= _scrollViewer_Unloaded;
            _scrollViewer.ViewChanged -= _scrollViewer_ViewChanged;

            // Clearing the field makes later updates and Loaded calls no-ops and a second CleanUp
            // harmless.
            _scrollViewer = null;
        }

        public void UpdateScrollIndicators()
        {
            if (_scrollViewer == null)
            {
                return;
            }

            // ViewChanged and Loaded can arrive off the UI thread path, and Visibility and Margin
            // must be set on the UI thread.
            ThreadingUtil.ForceOnUI(() =>
            {
                // If there is an upper indicator check if the scroll viewer is scrolled to the top,
                // and if it is hide the scroll indicator, else show it.
                if (_upperIndicator != null)
                {
                    // The 0.1 tolerance absorbs fractional offsets, so an offset of 0.05 against a
                    // top of 0 still counts as at the top.
                    if (Math.Abs(_scrollViewer.VerticalOffset - _topScroll) <= 0.1)
                    {
                        _upperIndicator.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        _upperIndicator.Visibility = Visibility.Visible;
                        _upperIndicator.Margin = _margin;
                    }
                }

                // If there is a lower indicator check if the scroll viewer is scrolled to the bottom,
                // and if it is hide the scroll indicator, else show it.
                if (_lowerIndicator != null)
                {
                    // When the content fits, ScrollableHeight is 0 and the offset is 0, so the
                    // lower hint stays hidden.
                    if (Math.Abs(_scrollViewer.VerticalOffset - _scrollViewer.ScrollableHeight) <= 0.1)
                    {
                        _lowerIndicator.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        _lowerIndicator.Visibility = Visibility.Visible;
                        _lowerIndicator.Margin = _margin;
                    }
                }
            });
        }

        /// <summary>
        /// Enables the scroll events.
        /// </summary>
        private void PrepareEvents()
        {
            if (_scrollViewer == null)
            {
                return;
            }

            // Set Manipulation mode to None to avoid bounce/rubberband
            _scrollViewer.ManipulationMode = ManipulationModes.None;
            // The offset at wiring time is taken as the top position, so a viewer already scrolled
            // when attached treats that offset as its top.
            _topScroll = _scrollViewer.VerticalOffset;

            // Sets the initial hint state before any scroll event arrives.
            UpdateScrollIndicators();

            _scrollViewer.ViewChanged += _scrollViewer_ViewChanged;
            _scrollViewer.Loaded += _scrollViewer_Loaded;
            _scrollViewer.Unloaded += _scrollViewer_Unloaded;
        }

        private void _scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            if (_scrollViewer == null)
            {
                return;
            }

            UpdateScrollIndicators();
        }

        private void _scrollViewer_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading removes all handlers, so the same instance does not resume if the viewer
            // is loaded again; a new instance is needed.
            CleanUp();
        }

        private void _scrollViewer_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            UpdateScrollIndicators();
        }
    }
}
