/*
 * Extends TextBox with a character counter and a switch between two application styles. Focus and
 * text-change handlers are attached on Loaded and detached on Unloaded. When the counter is
 * enabled, gaining focus makes it visible and fills CounterText, typing refreshes it only while it
 * is visible, and losing focus hides it unless ShowCounterLostFocus is set. Changing IsLongText
 * replaces Style with one of two resources looked up by key in Application.Current.Resources.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
    public sealed class TortenexTextBox : TextBox
    {
        public TortenexTextBox()
        {
            // Makes the control look up its default template under its own type instead of under
            // TextBox.
            DefaultStyleKey = typeof(TortenexTextBox);

            Loaded += TortenexTextBox_Loaded;
            Unloaded += TortenexTextBox_Unloaded;
        }

        private void TortenexTextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            // This handler also removes itself, while the Loaded subscription made in the
            // constructor stays, so a later Loaded attaches the three handlers again.
            LostFocus -= TortenexTextBox_LostFocus;
            GotFocus -= TortenexTextBox_GotFocus;
            TextChanged -= TortenexTextBox_TextChanged;
            Unloaded -= TortenexTextBox_Unloaded;
        }

        private void TortenexTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            LostFocus += TortenexTextBox_LostFocus;
            GotFocus += TortenexTextBox_GotFocus;
            TextChanged += TortenexTextBox_TextChanged;
        }

        public static readonly DependencyProperty ShowCounterLostFocusProperty =
            DependencyProperty.Register(nameof(ShowCounterLostFocus), typeof(bool), typeof(TortenexTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty IsLongTextProperty =
            DependencyProperty.Register(nameof(IsLongText), typeof(bool), typeof(TortenexTextBox), new PropertyMetadata(false, (d, a) =>
            {
                var v = (TortenexTextBox)d;
                v.UpdateStyle();
            }));

        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.Register(nameof(IsRequired), typeof(bool), typeof(TortenexTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty IsCounterEnabledProperty =
            DependencyProperty.Register(nameof(IsCounterEnabled), typeof(bool), typeof(TortenexTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty CounterTextProperty =
            DependencyProperty.Register(nameof(CounterText), typeof(string), typeof(TortenexTextBox), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsCounterVisibleProperty =
            DependencyProperty.Register(nameof(IsCounterVisible), typeof(bool), typeof(TortenexTextBox), new PropertyMetadata(false));

        public bool ShowCounterLostFocus
        {
            get
            {
                return (bool)GetValue(ShowCounterLostFocusProperty);
            }
            set
            {
                SetValue(ShowCounterLostFocusProperty, value);
            }
        }

        public bool IsLongText
        {
            get
            {
                return (bool)GetValue(IsLongTextProperty);
            }
            set
            {
                SetValue(IsLongTextProperty, value);
            }
        }

        private void UpdateStyle()
        {
            if (IsLongText)
            {
                // Both keys must name Style resources in the application dictionary, since the
                // lookup result is cast straight to Style.
                Style = (Style)Application.Current.Resources["TortenexLongTextBoxTheme"];
            }
            else
            {
                Style = (Style)Application.Current.Resources["TortenexTextBox"];
            }
        }

        public bool IsRequired
        {
            get
            {
                return (bool)GetValue(IsRequiredProperty);
            }
            set
            {
                SetValue(IsRequiredProperty, value);
            }
        }

        public bool IsCounterEnabled
        {
            get
            {
                return (bool)GetValue(IsCounterEnabledProperty);
            }
            set
            {
                SetValue(IsCounterEnabledProperty, value);
            }
        }

        public string CounterText
        {
            get
            {
                return (string)GetValue(CounterTextProperty);
            }
            // Private setters leave CounterText and IsCounterVisible under the control of the
            // focus and text handlers; outside code can only read or bind to them.
            private set
            {
                SetValue(CounterTextProperty, value);
            }
        }

        public bool IsCounterVisible
        {
            get
            {
                return (bool)GetValue(IsCounterVisibleProperty);
            }
            private set
            {
                SetValue(IsCounterVisibleProperty, value);
            }
        }

        private void TortenexTextBox_TextChanged(object sender, Microsoft.UI.Xaml.Controls.TextChangedEventArgs e)
        {
            // Skipping while hidden keeps the counter from updating when it is disabled or after
            // it was hidden on focus loss. GotFocus refreshes the text before showing the counter
            // again.
            if (!IsCounterVisible)
            {
                return;
            }

            // Example: 12 characters with MaxLength 50 gives "12 / 50". With MaxLength 0, which
            // TextBox treats as no limit, it reads "12 / 0".
            CounterText = Text.Length.ToString() + " / " + MaxLength.ToString();
        }

        private void TortenexTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!IsCounterEnabled)
            {
                return;
            }

            IsCounterVisible = true;
            CounterText = Text.Length.ToString() + " / " + MaxLength.ToString();
        }

        private void TortenexTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsCounterEnabled)
            {
                return;
            }

            // With ShowCounterLostFocus set, the counter stays shown after focus leaves, and
            // TextChanged keeps updating it because IsCounterVisible remains true.
            if (ShowCounterLostFocus)
            {
                IsCounterVisible = true;
                return;
            }

            IsCounterVisible = false;
        }
    }
}
