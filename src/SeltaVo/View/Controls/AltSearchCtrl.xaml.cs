namespace SeltaVo.View.Controls {
    /// <summary>
    /// AltSearchCtrl
    /// </summary>
    public sealed partial class AltSearchCtrl : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// Shared by every keystroke so that only one pending one-second countdown exists per
        /// control.
        /// </summary>
        private global::Microsoft.UI.Xaml.DispatcherTimer delayedTextChangedTimer;

        /// <summary>
        /// Event handler for text changed event.
        /// </summary>
        public event global::System.EventHandler<global::System.EventArgs> HubSearchTextChanged;

        /// <summary>
        /// Gets or sets the background color of the control.
        /// </summary>
        public global::Microsoft.UI.Xaml.Media.Brush BackgroundColor
        {
            // A plain property rather than a dependency property. The XAML reads it through
            // x:Bind, which is one-time by default, so a change after load does not reach the
            // border or text box.
            get;
            set;
        } = global::Microsoft.UI.Xaml.Application.Current.Resources["White"] as global::Microsoft.UI.Xaml.Media.SolidColorBrush;

        /// <summary>
        /// Gets or sets the watermark color of the control.
        /// </summary>
        public global::Microsoft.UI.Xaml.Media.Brush WaterMarkColor
        {
            // Also a plain property read once through x:Bind, like BackgroundColor.
            get;
            set;
        } = global::Microsoft.UI.Xaml.Application.Current.Resources["TextGrey"] as global::Microsoft.UI.Xaml.Media.SolidColorBrush;

        /// <summary>
        /// initialized class
        /// </summary>
        public AltSearchCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the watermark displayed over the control.
        /// </summary>
        public string WaterMark
        {
            get
            {
                return (string)GetValue(WaterMarkProperty);
            }
            set
            {
                SetValue(WaterMarkProperty, value);
            }
        }

        /// <summary>
        /// Invoked when the controls property.
        /// </summary>
        private void UpdateOnWaterMark()
        {
            // Runs only when WaterMark changes. With the empty default and no assignment, the text
            // box keeps its own placeholder.
            txtSearch.PlaceholderText = WaterMark;
        }

        /// <summary>
        /// Gets or sets controls text value.
        /// </summary>
        public string SearchText
        {
            get
            {
                return (string)GetValue(SearchTextProperty);
            }
            set
            {
                SetValue(SearchTextProperty, value);
            }
        }

        /// <summary>
        /// Invoked when the controls property.
        /// </summary>
        private void UpdateOnSearchText()
        {
            // Pushes the bound value into the text box, so a view-model change replaces what the
            // user typed.
            txtSearch.Text = SearchText;
        }

        /// <summary>
        /// Gets or sets UseDelayInput value.
        /// </summary>
        public bool UseDelayInput
        {
            get
            {
                return (bool)GetValue(UseDelayInputProperty);
            }
            set
            {
                SetValue(UseDelayInputProperty, value);
            }
        }

        /// <summary>
        /// Invoked when the controls property.
        /// </summary>
        private void UpdateOnUseDelayInput()
        {
            if (UseDelayInput)
            {
                // Turning the delay on clears any local text on the box. Turning it off leaves the
                // text as it is.
                txtSearch.ClearValue(global::Microsoft.UI.Xaml.Controls.TextBox.TextProperty);
            }
        }

        /// <summary>
        /// Searches the associated text as the user types.
        /// </summary>
        /// <param name="sender">The object where the handler is attached.</param>
        /// <param name="e">Event data for the event.</param>
        private void txtSearch_TextChanged(object sender, global::Microsoft.UI.Xaml.Controls.TextChangedEventArgs e)
        {
            // Any subscriber takes priority. While one is attached, the delayed path never runs
            // and typing never writes to SearchText.
            if(HubSearchTextChanged != null)
            {
                HubSearchTextChanged(this, new global::System.EventArgs());
            }
            else
            {
                if(UseDelayInput)
                {
                    //We are only observing the timer.
                    InitDelayedTextChangedEvent();
                }
            }
        }

        /// <summary>
        /// Initializes the delayed event control.
        /// </summary>
        private void InitDelayedTextChangedEvent()
        {
            // Each keystroke stops and restarts the same timer, so the deadline moves forward. For
            // example, keys typed at 0.0s, 0.4s and 0.9s lead to one update at 1.9s.
            if (delayedTextChangedTimer != null)
            {
                delayedTextChangedTimer.Stop();;
            }
            // The timer is created once and Tick is attached only here, so restarts never add
            // duplicate handlers.
            if (delayedTextChangedTimer == null)
            {
                delayedTextChangedTimer = new global::Microsoft.UI.Xaml.DispatcherTimer();
                delayedTextChangedTimer.Tick += DelayedTextChangedTimer_Tick;
                // TimeSpan(days, hours, minutes, seconds) here gives a one-second pause.
                delayedTextChangedTimer.Interval = new global::System.TimeSpan(0,0,0,1);
            }
            delayedTextChangedTimer.Start();
        }


        /// <summary>
        /// Stops the timer before copying, so a pause produces exactly one update rather than one
        /// every second.
        /// </summary>
        private void DelayedTextChangedTimer_Tick(object sender, object e)
        {
            (sender as global::Microsoft.UI.Xaml.DispatcherTimer).Stop();;
            OnDelayedTextChanged(global::System.EventArgs.Empty);
        }

        private void OnDelayedTextChanged(global::System.EventArgs e)
        {
            // Writes through the dependency property. Its change callback then copies the same
            // string back into txtSearch.
            SearchText = txtSearch.Text;
        }

        /// <summary>
        /// Identifies the Watermark dependency property.
        /// </summary>
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty WaterMarkProperty = global::Microsoft.UI.Xaml.DependencyProperty.Register(
            "WaterMark", typeof(string), typeof(global::SeltaVo.View.Controls.AltSearchCtrl),
            new global::Microsoft.UI.Xaml.PropertyMetadata(string.Empty,
(d, a) => {
 ((global::SeltaVo.View.Controls.AltSearchCtrl)d).UpdateOnWaterMark(); 
})
        );

        /// <summary>
        /// Identifies the SearchText dependency property.
        /// </summary>
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty SearchTextProperty = global::Microsoft.UI.Xaml.DependencyProperty.Register(
            "SearchText", typeof(string), typeof(global::SeltaVo.View.Controls.AltSearchCtrl),
            new global::Microsoft.UI.Xaml.PropertyMetadata(string.Empty,
(d, a) => {
 ((global::SeltaVo.View.Controls.AltSearchCtrl)d).UpdateOnSearchText(); 
})
        );

        /// <summary>
        /// Identifies the UseDelayInput dependency property.
        /// </summary>
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty UseDelayInputProperty = global::Microsoft.UI.Xaml.DependencyProperty.Register(
            "UseDelayInput", typeof(bool), typeof(global::SeltaVo.View.Controls.AltSearchCtrl),
            new global::Microsoft.UI.Xaml.PropertyMetadata(false,
(d, a) => {
 ((global::SeltaVo.View.Controls.AltSearchCtrl)d).UpdateOnUseDelayInput(); 
})
        );
    };
}
