/*
 * Builds and shows a modal WinUI ContentDialog in code. The dialog holds an optional title, a
 * message with optional extra lines, and one or two buttons. Every constructor except the
 * message-only one funnels into buildContents, which lays out the content and wires each button. A
 * button click records the choice, hides the dialog, then calls the caller's handler with the
 * object passed to Show(sender) as sender. Until a button or the auto-close timer calls
 * HideDialog, the Closing handler cancels every attempt to close. Show awaits ShowAsync and
 * swallows any exception it throws.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Common.Features;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Extensions;

namespace SeltaVo.View.Controls
{
    public class TortenexWarning
    {
        /// <summary>
        /// Created by every constructor. Its Tag carries the sender given to Show(sender), and the
        /// button handlers forward it to the caller's actions.
        /// </summary>
        private ContentDialog _contentDialog;
        private Button _okButton;
        private Button _cancelButton;
        /// <summary>
        /// Stays null until a button is clicked: it becomes true after OK and false after the
        /// cancel button.
        /// </summary>
        private bool? _isOkButtonPressed = null;
        private RoutedEventHandler _cancelAction = null;

        private object _okBtnTag = null;
        /// <summary>
        /// A one-shot permission read by the Closing handler. HideDialog sets it to true just
        /// before Hide, and the handler consumes it and resets it to false.
        /// </summary>
        private bool _canHideContentDialog = false;
        /// <summary>
        /// Non-null only while an auto-close countdown is running; StopAutoCloseTimer sets it back
        /// to null.
        /// </summary>
        private DispatcherTimer _autoCloseTimer;

        //          This is the constructor that most will be using it. Likely others will be added such as passing in icons      
        public TortenexWarning(string msg, string okBtn, string cancelBtn, RoutedEventHandler action, RoutedEventHandler cancelAction = null)
        {
            buildContents(msg, okBtn, cancelBtn, action, cancelAction, new List<string>());
        }

        /// <summary>
        /// The same dialog without a cancel action: Cancel only closes it.
        /// </summary>
        public TortenexWarning(string msg, string okBtn, string cancelBtn, RoutedEventHandler action)
            : this(msg, okBtn, cancelBtn, action, null)
        {
        }

        //          This is for passing a value to the action routine      
        public TortenexWarning(string msg, string okBtn, string cancelBtn, RoutedEventHandler action, RoutedEventHandler cancelAction, object okBtnTag)
        {
            // Must be assigned before buildContents runs, because buildContents copies it into the
            // OK button's Tag when it creates the button.
            this._okBtnTag = okBtnTag;
            buildContents(msg, okBtn, cancelBtn, action, cancelAction, new List<string>());
        }

        //        This is the constructor that passes in a list, may not want to do this, be backwards compatible
        public TortenexWarning(string msg, string okBtn, string cancelBtn, RoutedEventHandler action, RoutedEventHandler cancelAction, string msg2)
        {
            // The single extra line becomes a one-item list, so it appears below the message after
            // one separator.
            buildContents(msg, okBtn, cancelBtn, action, cancelAction, new List<string> { msg2 });
        }

        //        This is the constructor that passes in a list
        public TortenexWarning(string msg, string okBtn, string cancelBtn, RoutedEventHandler action, RoutedEventHandler cancelAction, List<string> msg2)
        {
            buildContents(msg, okBtn, cancelBtn, action, cancelAction, msg2);
        }

        /// <summary>
        /// A null msg2 is allowed here and just adds no extra lines; with no cancel label the
        /// dialog has the OK button only (the pages show a titled message with one close button).
        /// </summary>
        public TortenexWarning(string title, string msg, string okBtn, string cancelBtn = null, RoutedEventHandler action = null, RoutedEventHandler cancelAction = null, List<string> msg2 = null, bool okBtnAccent = true, DialogSize? dialogSize = null, bool showCommandsSeparator = false)
        {
            buildContents(msg, okBtn, cancelBtn, action, cancelAction, msg2, title, okBtnAccent, dialogSize, showCommandsSeparator);
        }

        public TortenexWarning(TortenexWarningContentHolder contentHolder, RoutedEventHandler action, RoutedEventHandler cancelAction, List<string> msg2 = null, bool okBtnAccent = true, DialogSize? dialogSize = null)
        {
            // PrimaryButtonLabel becomes the OK text and SecondaryButtonLabel the cancel text; an
            // empty secondary label gives an OK-only dialog. A null contentHolder throws
            // NullReferenceException here. No commands separator is drawn.
            buildContents(contentHolder.Message, contentHolder.PrimaryButtonLabel, contentHolder.SecondaryButtonLabel, action, cancelAction, msg2, contentHolder.Title, okBtnAccent, dialogSize);
        }

        public TortenexWarning(string msg)
        {
            // A bare dialog holding just one text block: it has no buttons, and the Closing
            // handler is not attached, so closes are not blocked. Show(int) can still hide it,
            // because HideDialog only needs _contentDialog.
            _contentDialog = new ContentDialog()
            {
                XamlRoot = App.XamlRoot,
                Style = Microsoft.UI.Xaml.Application.Current.Resources["NoCommandSpaceNoTitleContentDialogStyle"] as Style
            };

            var stackPanel = new StackPanel();
            var textcomponents = new TextBlock() { Text = msg };
            stackPanel.Children.Add(textcomponents);

            _contentDialog.Content = stackPanel;
        }

        /// <summary>
        /// Builds the whole tree. An outer grid holds the scrolling title and message in row 0 and
        /// the button row in row 1. _cancelAction is set from the cancelAction argument, and each
        /// button's click handler is wired here.
        /// </summary>
        private void buildContents(string msg, string okBtn, string cancelBtn, RoutedEventHandler action, RoutedEventHandler cancelAction, List<string> msg2,
            string title = null, bool okBtnAccent = true, DialogSize? dialogSize = null, bool showCommandsSeparator = false)
        {
            _contentDialog = new ContentDialog()
            {
                XamlRoot = App.XamlRoot,
                Style = Microsoft.UI.Xaml.Application.Current.Resources["NoCommandSpaceNoTitleContentDialogStyle"] as Style
            };
            
            // Null keeps the width limit from the dialog style; otherwise the calculator's width
            // overrides the ContentDialogMaxWidth resource for this dialog only.
            if (dialogSize != null)
            {
                _contentDialog.Resources["ContentDialogMaxWidth"] = new Tortenex.CrmDesktop.Views.Utils.DialogSizeCalculator().GetSize((DialogSize)dialogSize).Width;
            }

            // Attached on every build so that a close is refused until HideDialog grants
            // permission.
            _contentDialog.Closing += _contentDialog_Closing;
            
            var outerGrid = new Grid();
            // Row 0 takes the remaining height and row 1 sizes to the buttons, so the buttons stay
            // below the content.
            outerGrid.RowDefinitions.AddAll(new[]
            {
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                new RowDefinition {Height = GridLength.Auto},
            });
            var innerGrid = new Grid
            {
                Style = Microsoft.UI.Xaml.Application.Current.Resources["GridContentDialogTopOverlayStyle"] as Style
            };
            innerGrid.RowDefinitions.AddAll(new[]
            {
                new RowDefinition {Height = GridLength.Auto},
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
            });
            // Only the title and message scroll. A long message therefore cannot push the button
            // row, which sits outside the viewer, out of view.
            var scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                VerticalScrollMode = ScrollMode.Enabled,
                Content = innerGrid,
                VerticalAlignment = VerticalAlignment.Top
            };
            Grid.SetRow(scrollViewer, 0);
            outerGrid.Children.Add(scrollViewer);

            // With a null or empty title, row 0 of innerGrid stays empty and the message starts at
            // the top.
            if (!string.IsNullOrEmpty(title))
            {
                var titleTextBlock = new TextBlock
                {
                    Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.BodyStrong),
                    MaxLines = 2, HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top, Text = title,
                    Margin = new Thickness(0, 0, 0, 16)
                };
                Grid.SetRow(titleTextBlock, 0);
                innerGrid.Children.Add(titleTextBlock);
            }
            var stackPanel = new StackPanel();

            _cancelAction = cancelAction;

            var textComponents = new TextBlock()
            {
                Text = msg,
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.Body)
            };
            stackPanel.Children.Add(textComponents);
            // Each extra line is preceded by a separator. For example, msg2 = {"a", "b"} gives
            // msg, separator, a, separator, b. An empty list or null shows the message alone.
            if (msg2 != null)
            {
                foreach (var m in msg2)
                {
                    stackPanel.Children.Add(new MenuFlyoutSeparator());
                    var t = new TextBlock()
                    {
                        Text = m,
                        Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.Body)
                    };
                    
                    stackPanel.Children.Add(t);
                }
            }

            Grid.SetRow(stackPanel, 1);
            innerGrid.Children.Add(stackPanel);
            var buttonGrid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Padding = Microsoft.UI.Xaml.Application.Current.Resources["ContentDialogPadding"] as Thickness? ?? new Thickness(24)
            };
            if (showCommandsSeparator)
            {
                // A line between the message and the command buttons.
                buttonGrid.BorderThickness = new Thickness(0, 1, 0, 0);
                buttonGrid.BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ColorNeutral30);
            }
            // Two equal halves with a fixed 16-pixel gap between them.
            buttonGrid.ColumnDefinitions.AddAll(new[]
            {
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition {Width = new GridLength(16)},
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
            });
            _okButton = new Button()
            {
                Content = okBtn,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Tag = _okBtnTag
            };
            if (okBtnAccent)
            {
                _okButton.Style = Microsoft.UI.Xaml.Application.Current.Resources["AccentButtonStyle"] as Style;
            }
            
            // With a cancel label, OK takes the left half (column 0) and Cancel the right (column
            // 2). Without one, OK alone takes the right half and the left half stays empty.
            Grid.SetColumn(_okButton, string.IsNullOrEmpty(cancelBtn) ? 2 : 0);
            buttonGrid.Children.Add(_okButton);
            AutomationProperties.SetAutomationId(_okButton, "ConfirmOK");

            // The order is record choice, read the Tag, hide, then invoke. The action therefore
            // runs after the dialog has been told to hide, and a null action just closes the
            // dialog.
            _okButton.Click += (s, e) =>
            {
                _isOkButtonPressed = true;
                var buttonTag = _contentDialog.Tag;
                HideDialog();
                action?.Invoke(buttonTag, e);
            };

            // A null or empty cancel label creates no cancel button. _cancelButton then stays
            // null, and cancelAction is never called from a click.
            if (!string.IsNullOrEmpty(cancelBtn))
            {
                _cancelButton = new Button()
                {
                    Content = cancelBtn,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                Grid.SetColumn(_cancelButton, 2);
                AutomationProperties.SetAutomationId(_cancelButton, "ConfirmCancel");

                // Mirrors the OK handler but records false and invokes cancelAction, which may be
                // null.
                _cancelButton.Click += (s, e) =>
                {
                    _isOkButtonPressed = false;
                    var buttonTag = _contentDialog.Tag;
                    HideDialog();
                    cancelAction?.Invoke(buttonTag, e);
                };
                buttonGrid.Children.Add(_cancelButton);
            }

            Grid.SetRow(buttonGrid, 1);
            outerGrid.Children.Add(buttonGrid);

            _contentDialog.Content = outerGrid;
        }

        /// <summary>
        /// The timer is stopped first so it cannot fire again. The flag must be set before Hide,
        /// because Hide raises Closing and the handler reads the flag then.
        /// </summary>
        private void HideDialog()
        {
            StopAutoCloseTimer();
            _canHideContentDialog = true;
            _contentDialog.Hide();
        }

        /// <summary>
        /// Without permission the close is cancelled and the dialog stays open. With permission the
        /// flag is reset and the handler is detached, so any later close of this same instance is
        /// no longer blocked.
        /// </summary>
        private void _contentDialog_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            if (!_canHideContentDialog)
            {
                args.Cancel = true;
            }
            else
            {
                _canHideContentDialog = false;
                _contentDialog.Closing -= _contentDialog_Closing;
            }
        }

        private void FlyoutClosed(object sender, object e)
        {
            if (_isOkButtonPressed == null)
            {
                _cancelAction?.Invoke(_contentDialog.Tag, null);
            }

            _contentDialog.Closed -= FlyoutClosed;
        }

        //          Temporary to keep code compiling
        public async Task Show(Object sender)
        {
            // The sender is kept in the dialog's Tag, and both click handlers pass it on as the
            // sender of the caller's action.
            _contentDialog.Tag = sender;
            await this.Show();
        }

        //          Temporary to keep code compiling
        public async Task Show(Object sender, PlacementMode placementMode)
        {
            // placementMode, and in the next overload the offsets as well, are ignored; these
            // overloads behave exactly like Show(sender).
            await this.Show(sender);
        }

        //          Temporary to keep code compiling
        public async Task Show(Object sender, PlacementMode placementMode, double verticalOffset, double horizontalOffset)
        {
            await this.Show(sender);
        }



        /// <summary>
        /// ShowAsync completes only when the dialog closes. Any exception it throws is swallowed,
        /// so the returned task completes normally even if the dialog was never shown.
        /// </summary>
        public async Task Show()
        {
            try
            {
                await _contentDialog.ShowAsync();
            } catch(Exception) {
                    }   
        }

        private void AutoCloseTimer_Tick(object sender, object e)
        {
            HideDialog();
        }

        private void StartAutoCloseTimer(TimeSpan autoCloseTimeout)
        {
            // Any earlier timer is stopped first, so at most one countdown runs per dialog.
            StopAutoCloseTimer();
            _autoCloseTimer = new DispatcherTimer();
            _autoCloseTimer.Tick += AutoCloseTimer_Tick;
            _autoCloseTimer.Interval = autoCloseTimeout;
            _autoCloseTimer.Start();
        }

        private void StopAutoCloseTimer()
        {
            if (_autoCloseTimer != null)
            {
                _autoCloseTimer.Stop();
                _autoCloseTimer.Tick -= AutoCloseTimer_Tick;
                _autoCloseTimer = null;
            }
        }


        /// <summary>
        /// The timer must start before the await, because Show does not return until the dialog
        /// closes. For example, Show(5) sets a 5-second interval, and the first tick calls
        /// HideDialog, which stops the timer, so it fires once.
        /// </summary>
        public async Task Show(int autoCloseInSeconds)
        {
            StartAutoCloseTimer(TimeSpan.FromSeconds(autoCloseInSeconds));
            await Show();
        }
    }
}
