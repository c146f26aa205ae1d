/*
 * Builds a modal overlay entirely in code: a translucent black layer sized to a host panel, with a
 * centred white card holding a title, optional scrolling content, an error line, a busy ring and
 * cancel and save buttons. The buttons only raise SaveClicked and CancelClicked. The dialog that
 * owns the modal reacts to those events and drives it back through SetSaveEnabled, SetBusy and
 * ShowError. The modal copies the host's size once when it is built, and again on each host resize
 * while it is loaded.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.StakeholderNavigator
{
    /// <summary>
    /// The modal frame SNKeyStakeholderDialog shows in a popup on its host panel: a dimmed layer over the whole host
    /// with a card holding the title, the given content, an error line, a busy ring and the save and cancel buttons.
    /// Save stays disabled while busy; the dialog decides what the buttons do.
    /// </summary>
    public sealed class SNKeyStakeholderModal : UserControl
    {
        /// <summary>
        /// The panel whose actual size the modal copies. Its SizeChanged event is followed only
        /// between Loaded and Unloaded.
        /// </summary>
        private readonly Panel _host;
        private readonly Button _saveButton;
        private readonly Button _cancelButton;
        private readonly ProgressRing _busyRing;
        private readonly TextBlock _errorText;
        /// <summary>
        /// The caller's save setting is kept apart from the busy state, so that SetBusy(false)
        /// brings back whatever SetSaveEnabled last set.
        /// </summary>
        private bool _saveEnabled = true;
        private bool _busy;

        public event EventHandler SaveClicked;
        public event EventHandler CancelClicked;

        /// <summary>
        /// A null content leaves out the scroll area. A null title gives an empty title line.
        /// </summary>
        public SNKeyStakeholderModal(Panel host, string title, UIElement content, string saveLabel, string cancelLabel)
        {
            _host = host;

            var titleText = new TextBlock
            {
                Text = title ?? string.Empty,
                FontSize = 20,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.WrapWholeWords,
                Margin = new Thickness(0, 0, 0, 16)
            };

            _errorText = new TextBlock
            {
                TextWrapping = TextWrapping.WrapWholeWords,
                Foreground = new SolidColorBrush(Colors.Firebrick),
                Visibility = Visibility.Collapsed,
                Margin = new Thickness(0, 8, 0, 0)
            };

            _busyRing = new ProgressRing { IsActive = false, Width = 24, Height = 24, Visibility = Visibility.Collapsed };

            _cancelButton = new Button { Content = cancelLabel, MinWidth = 96 };
            // Neither button closes the modal. Each only raises its event for the listener to act
            // on.
            _cancelButton.Click += (_, _) => CancelClicked?.Invoke(this, EventArgs.Empty);
            _saveButton = new Button { Content = saveLabel, MinWidth = 96 };
            _saveButton.Click += (_, _) => SaveClicked?.Invoke(this, EventArgs.Empty);

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 16, 0, 0)
            };
            // The ring sits to the left of the buttons in the right-aligned row and stays
            // collapsed until SetBusy(true).
            buttons.Children.Add(_busyRing);
            buttons.Children.Add(_cancelButton);
            buttons.Children.Add(_saveButton);

            var body = new StackPanel();
            body.Children.Add(titleText);
            if (content != null)
            {
                // Content taller than 560 scrolls inside the card instead of pushing the error
                // line and buttons further down.
                body.Children.Add(new ScrollViewer { Content = content, MaxHeight = 560, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            }
            body.Children.Add(_errorText);
            body.Children.Add(buttons);

            var card = new Border
            {
                Child = body,
                Padding = new Thickness(24),
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush(Colors.White),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // The dimmed layer takes the whole host, so nothing behind the modal can be clicked.
            Content = new Grid
            {
                Background = new SolidColorBrush(Windows.UI.Color.FromArgb(0x66, 0, 0, 0)),
                Children = { card }
            };

            // Takes the host's current ActualWidth and ActualHeight. These are 0 if the host has
            // not been laid out yet, and the next host SizeChanged corrects them while the modal
            // is loaded.
            FitToHost();
            // The handler is added on Loaded and removed on Unloaded, so the host's event stops
            // reaching the modal once it leaves the tree. Loading it again subscribes again.
            Loaded += (_, _) => _host.SizeChanged += OnHostSizeChanged;
            Unloaded += (_, _) => _host.SizeChanged -= OnHostSizeChanged;
        }

        public void SetSaveEnabled(bool enabled)
        {
            _saveEnabled = enabled;
            UpdateButtons();
        }

        public void SetBusy(bool busy)
        {
            _busy = busy;
            _busyRing.IsActive = busy;
            _busyRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            UpdateButtons();
        }

        /// <summary>
        /// An empty or null message hides the error line.
        /// </summary>
        public void ShowError(string message)
        {
            _errorText.Text = message ?? string.Empty;
            _errorText.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void UpdateButtons()
        {
            // Example: SetSaveEnabled(true) then SetBusy(true) disables both buttons.
            // SetBusy(false) enables both again, but save stays off if SetSaveEnabled(false) was
            // called meanwhile.
            _saveButton.IsEnabled = _saveEnabled && !_busy;
            _cancelButton.IsEnabled = !_busy;
        }

        private void OnHostSizeChanged(object sender, SizeChangedEventArgs e) => FitToHost();

        private void FitToHost()
        {
            // With no host, Width and Height stay at their defaults.
            if (_host == null)
            {
                return;
            }
            Width = _host.ActualWidth;
            Height = _host.ActualHeight;
        }
    }
}
