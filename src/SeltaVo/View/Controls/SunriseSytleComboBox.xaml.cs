/*
 * Keeps a ComboBox that uses the SunriseStyleComboBox style opening its list just below the box,
 * and shows the selected text in the placeholder while open. Focus captures the shown item text.
 * Opening locates the popup border and its ScrollViewer and waits for that ScrollViewer to load.
 * On load, the captured text is copied to the placeholder, the border's top margin may be shifted
 * down, and the horizontal scroll is reset. The cached border and ScrollViewer fields pass state
 * from the open handler to the load handler; Loaded and Unloaded attach and detach the other
 * handlers.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using SeltaVo.View.Utility;
using Tortenex.CrmDesktop.Views.Features;
using Windows.Foundation;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// ComboBox using the SunriseStyleComboBox style, with popup positioning below the combobox
    /// </summary>
    public class SunriseSytleComboBox : ComboBox
    {
        #region Private Fields

        /// <summary>
        /// Set by SunriseSytleComboBox_DropDownOpened and read only after the ScrollViewer has
        /// loaded.
        /// </summary>
        private Border? _popupBorder = null;
        private ScrollViewer? _scrollviewer = null;
        /// <summary>
        /// Captured on focus; it stays empty when the content TextBlock is absent or its Text is
        /// null.
        /// </summary>
        private string _currentText = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Contructor
        /// </summary>
        public SunriseSytleComboBox()
        {
            ComboBox comboBox = this;
            // Resolved by key from the application resources; the as cast yields null when the
            // resource is not a Style.
            comboBox.Style = Application.Current.Resources["SunriseStyleComboBox"] as Microsoft.UI.Xaml.Style;
            // Attached here so the handlers work before the first Loaded; the remove-then-add in
            // the Loaded handler prevents double subscriptions.
            comboBox.DropDownOpened += SunriseSytleComboBox_DropDownOpened;
            comboBox.Unloaded += SunriseSytleComboBox_Unloaded;
            comboBox.GettingFocus += SunriseStyleComboBox_GettingFocus;
            comboBox.Loaded += SunriseSytleComboBox_Loaded;
        }

        #endregion

        #region Event Handlers

        private void SunriseSytleComboBox_DropDownOpened(object sender, object e)
        {
            // Reset before the search so stale elements from a previous open are never
            // repositioned.
            _popupBorder = null;
            _scrollviewer = null;

            if (sender is not FrameworkElement combobox)
                return;

            Popup? popup = combobox.GetFirstDescendantOfType<Popup>();
            // Only a Canvas child of the popup is scanned; any other structure leaves both fields
            // null.
            if (popup?.Child is Canvas canvas)
            {
                foreach (UIElement item in canvas.Children)
                {
                    // A matching border without a ScrollViewer keeps the loop going and leaves
                    // _popupBorder set with _scrollviewer null, which makes Scrollviewer_Loaded
                    // return early.
                    if (item is Border border && border.Name == "PopupBorder")
                    {
                        _popupBorder = border;
                        ScrollViewer? scrollviewer = border.GetFirstDescendantOfType<ScrollViewer>();
                        if (scrollviewer != null)
                        {
                            _scrollviewer = scrollviewer;
                            // Remove before add, so reopening onto the same ScrollViewer does not
                            // stack handlers.
                            _scrollviewer.Loaded -= Scrollviewer_Loaded;
                            _scrollviewer.Loaded += Scrollviewer_Loaded;
                            return;
                        }
                    }
                }
            }
        }

        private void SunriseStyleComboBox_GettingFocus(UIElement sender, GettingFocusEventArgs args)
        {
            TextBlock? contentTextBlocks = FindContentTextBlock();
            if (contentTextBlocks != null)
            {
                _currentText = contentTextBlocks.Text ?? string.Empty;
            }
            else
            {
                _currentText = string.Empty;
            }
        }

        private void Scrollviewer_Loaded(object sender, RoutedEventArgs e)
        {
            if (_scrollviewer == null || _popupBorder == null)
                return;

            // Unhooked so the work runs once per open; the next open hooks it again.
            _scrollviewer.Loaded -= Scrollviewer_Loaded;

            UpdatePlaceHolderTextWhenDroppedDown();
            MoveScrollViewSelectionCtrlBelowComboboxTextPresenter();
            // Horizontal offset 0, vertical offset and zoom left unchanged by passing null, no
            // animation.
            _scrollviewer.ChangeView(0, null, null, true);
        }

        /// <summary>
        /// Updates the place holder text when the combobox is dropped down
        /// </summary>
        private void UpdatePlaceHolderTextWhenDroppedDown()
        {
            // Returns null whenever the first TextBlock in the ContentPresenter is item text
            // rather than the placeholder.
            TextBlock? placeHolderTextBlock = FindPlaceHolderTextBlock();
            if (placeHolderTextBlock != null)
            {
                placeHolderTextBlock.Text = _currentText;
                placeHolderTextBlock.Opacity = 1.0;
            }
        }

        /// <summary>
        /// If there is sufficient space below the combobox, the popup border is moved so that the scrollviewer starts below the combobox.
        /// </summary>
        private void MoveScrollViewSelectionCtrlBelowComboboxTextPresenter()
        {
            double cornerRadius = 3;
            double bottomMarginBuffer = 15.0;

            Rect comboboxRect = ViewUtils.GetElementRect(this);
            Rect scrollviewerRect = ViewUtils.GetElementRect(_scrollviewer!);

            // The list has to fit 15 units above the window bottom. Example: a window height of
            // 800 gives 785. A box bottom of 600 plus a list height of 200 is 800, which is at
            // least 785, so nothing moves.
            double popupBottomLimit = App.Window.Bounds.Height - bottomMarginBuffer;
            // Check if there is space below comboBox to accommodate the scrollviewer height
            if (comboboxRect.Bottom + scrollviewerRect.Height >= popupBottomLimit)
            {
                return;
            }

            Thickness currentBorderMargin = _popupBorder!.Margin;
            // The border top minus its current top margin is where it would sit unshifted; if that
            // is already at or below the box bottom, no shift is needed.
            Rect popupBorderRect = ViewUtils.GetElementRect(_popupBorder!);

            // Don't move the popup border if it already starts below the combobox
            if (popupBorderRect.Top - currentBorderMargin.Top >= comboboxRect.Bottom)
            {
                return;
            }

            Thickness currentMargin = _popupBorder!.Margin;

            // Example: box bottom 200, ScrollViewer top 150 and current top margin 10 give diffY
            // 60. The new top margin is 63 after adding cornerRadius; left, right and bottom are
            // kept.
            double diffY = comboboxRect.Bottom - scrollviewerRect.Top + currentBorderMargin.Top;

            _popupBorder.Margin = new Thickness(currentMargin.Left,
                                                diffY + cornerRadius,
                                                currentMargin.Right,
                                                currentMargin.Bottom);
        }

        /// <summary>
        /// Handle unloaded event
        /// </summary>
        private void SunriseSytleComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            // All three subscriptions are dropped; the Loaded handler attaches them again.
            DropDownOpened -= SunriseSytleComboBox_DropDownOpened;
            Unloaded -= SunriseSytleComboBox_Unloaded;
            GettingFocus -= SunriseStyleComboBox_GettingFocus;
        }

        /// <summary>
        /// Handle loaded event
        /// </summary>
        private void SunriseSytleComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            DropDownOpened -= SunriseSytleComboBox_DropDownOpened;
            DropDownOpened += SunriseSytleComboBox_DropDownOpened;
            Unloaded -= SunriseSytleComboBox_Unloaded;
            Unloaded += SunriseSytleComboBox_Unloaded;
            GettingFocus -= SunriseStyleComboBox_GettingFocus;
            GettingFocus += SunriseStyleComboBox_GettingFocus;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Both helpers test the first TextBlock under the ContentPresenter named
        /// "ContentPresenter" for opposite names, so at most one returns non-null.
        /// </summary>
        private TextBlock? FindContentTextBlock()
        {
            ContentPresenter? contentPresenter = this.GetFirstDescendantOfType<ContentPresenter>();
            if (contentPresenter?.Name == "ContentPresenter")
            {
                TextBlock? contentTextBlock = contentPresenter.GetFirstDescendantOfType<TextBlock>();
                if (contentTextBlock != null && contentTextBlock.Name != "PlaceholderTextBlock")
                {
                    return contentTextBlock;
                }
            }
            return null;
        }

        private TextBlock? FindPlaceHolderTextBlock()
        {
            ContentPresenter? contentPresenter = this.GetFirstDescendantOfType<ContentPresenter>();
            if (contentPresenter?.Name == "ContentPresenter")
            {
                TextBlock? placeHolderTextBlock = contentPresenter.GetFirstDescendantOfType<TextBlock>();
                if (placeHolderTextBlock != null && placeHolderTextBlock.Name == "PlaceholderTextBlock")
                {
                    return placeHolderTextBlock;
                }
            }
            return null;
        }

        #endregion
    }
}
