/*
 * Builds menu flyouts that list the navigation service's history entries and navigate to the
 * chosen one. Each item stores its list position in Tag, and the click handlers turn that position
 * into a navigation stack index by skipping entries the menu never shows. The static helpers
 * either return a bare flyout for the caller to place, or build a NavigationHistoryBackWithMenu
 * anchored to the back button and open it at once. That object cleans itself up when its flyout
 * closes unless it is told not to.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using SeltaVo.Logging;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;

namespace SeltaVo.View
{
    internal static class NavigationHistoryUtils
    {
        /// <summary>
        /// Returns a flyout with no anchor that opens above its target, so the caller must set the
        /// target and open it. Item clicks go to the static handler below.
        /// </summary>
        public static TortenexMenuFlyout CreateNavigationHistoryFlyout()
        {
            TortenexMenuFlyout histFlyout = new TortenexMenuFlyout();
            histFlyout.Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top;

            int i = 0;

            foreach (string str in ServiceLocator.Current.GetInstance<INavigationService>().GetNavigationHistory())
            {
                MenuFlyoutItem mfi = new MenuFlyoutItem();
                mfi.Text = str;
                // Tag holds the zero-based position in the history list, and the click handler
                // reads it back.
                mfi.Tag = i;
                mfi.Click += HistoryItemTapped;
                histFlyout.Items.Add(mfi);
                i++;
            }
            return histFlyout;
        }
        private static void HistoryItemTapped(object sender, RoutedEventArgs e)
        {
            int i = (int)((sender as MenuFlyoutItem).Tag);
            // As in NavigationHistoryBackWithMenu: position 0 goes to stack index 1, and later
            // positions skip the WRF entry, so position 1 goes to index 3.
            ServiceLocator.Current.GetInstance<INavigationService>().NavigateTo(i == 0 ? i + 1 : i + 2);
        }
        /// <summary>
        /// Holding and right-tap both open a fresh menu that cleans itself up on close. Only the
        /// right-tap overload marks the event handled, so a holding event still reaches other
        /// handlers.
        /// </summary>
        public static void ShowNavigationHistory(object backButton, Microsoft.UI.Xaml.Input.HoldingRoutedEventArgs e)
        {
            (new NavigationHistoryBackWithMenu(backButton as FrameworkElement)).Open();
        }

        public static void ShowNavigationHistory(object backButton, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
        {
            (new NavigationHistoryBackWithMenu(backButton as FrameworkElement)).Open();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Owns one history flyout anchored to an element, plus optional gesture handlers that the
    /// caller attached to that element and that CleanUp detaches.
    /// </summary>
    public class NavigationHistoryBackWithMenu
    {
        private TortenexMenuFlyout _histFlyout;
        /// <summary>
        /// When true, closing the flyout runs CleanUp, so the instance can be opened only once.
        /// </summary>
        private bool _autoDisposeAfterOpen = true;

        // used to attach nav history button to handler
        private HoldingEventHandler _hold;
        private TappedEventHandler _tapped;
        private RightTappedEventHandler _rightTapped;
        /// <summary>
        /// The history list is read once here, so entries added after construction are not shown.
        /// </summary>
        public NavigationHistoryBackWithMenu(FrameworkElement element, bool autoDisposeAfterOpen, HoldingEventHandler hold, TappedEventHandler tapped, RightTappedEventHandler rightTapped)
        {
            _autoDisposeAfterOpen = autoDisposeAfterOpen;
            _hold = hold;
            _tapped = tapped;
            _rightTapped = rightTapped;

            _histFlyout = new TortenexMenuFlyout();
            _histFlyout.Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top;
            _histFlyout.PlacementTarget = element;
            _histFlyout.Closed += HistFlyoutClosed;
            _histFlyout.IsOpen = false;

            int i = 0;

            foreach (string str in ServiceLocator.Current.GetInstance<INavigationService>().GetNavigationHistory())
            {
                MenuFlyoutItem mfi = new MenuFlyoutItem();
                mfi.Text = str;
                mfi.Tag = i;
                mfi.Click += HistoryItemTapped;
                _histFlyout.Items.Add(mfi);
                i++;
            }
        }
        public NavigationHistoryBackWithMenu(FrameworkElement element, bool autoDisposeAfterOpen) : this(element, autoDisposeAfterOpen, null, null, null)
        { }

        public NavigationHistoryBackWithMenu(FrameworkElement element) : this(element, true, null, null, null)
        { }
        private void HistFlyoutClosed(object sender, object e)
        {
            if (_autoDisposeAfterOpen)
            {
                CleanUp();
            }
        }

        /// <summary>
        /// Does nothing once CleanUp has run, since the flyout reference is then null.
        /// </summary>
        public void Open()
        {
            if (this._histFlyout != null)
            {
                this._histFlyout.IsOpen = true;
            }
        }

        /// <summary>
        /// A second call finds the flyout null and returns without work. Otherwise it clears the
        /// items and detaches the stored handlers from the placement target before dropping both
        /// references.
        /// </summary>
        public void CleanUp()
        {
            if (_histFlyout != null)
            {
                foreach (MenuFlyoutItemBase mfi in _histFlyout.Items)
                {
                    mfi.Tapped -= HistoryItemTapped;
                }
                _histFlyout.Items.Clear();
                _histFlyout.Closed -= HistFlyoutClosed;
                UIElement fEle = _histFlyout.PlacementTarget;
                if (fEle != null)
                {
                    if (_tapped != null) fEle.Tapped -= _tapped;
                    if (_hold != null) fEle.Holding -= _hold;
                    if (_rightTapped != null) fEle.RightTapped -= _rightTapped;
                }
                _tapped = null;
                _hold = null;
                _rightTapped = null;
                _histFlyout.PlacementTarget = null;
                _histFlyout = null;
            }
        }

        /// <summary>
        /// Any failure while reading the tag or navigating is caught and discarded, so it never
        /// leaves this click handler. Worked mapping: position 0 goes to index 1, position 1 to 3,
        /// and position 2 to 4.
        /// </summary>
        private void HistoryItemTapped(object sender, RoutedEventArgs e)
        {
            try
            {
                int i = (int)((sender as MenuFlyoutItem).Tag);
                // The stack will get like this - 0: Blank from start, 1: Landing, 2: WRF, 3: Details, etc.
                if (i == 0)
                {
                    i++;
                }
                else
                {
                    i += 2;
                }                                                                                                                        //To skip WRF
                ServiceLocator.Current.GetInstance<INavigationService>().NavigateTo(i);

            }
            catch (Exception)
            {
            }
        }
    }
}
