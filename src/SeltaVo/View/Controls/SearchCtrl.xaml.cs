/*
 * Wraps txtSearch and copies what the user types into the bindable SearchText property. It works
 * in one of two modes. When HubSearchTextChanged has subscribers, the text is copied at once and
 * they are raised. Otherwise, if UseDelayInput is on, a restartable DispatcherTimer copies it once
 * typing pauses. With neither, typing leaves SearchText unchanged. Setting SearchText or WaterMark
 * from outside writes into the box's text or placeholder.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;

namespace SeltaVo.View.Controls
{
    public sealed partial class SearchCtrl
    {
        /// <summary>
        /// Created on the first delayed keystroke and reused after that.
        /// </summary>
        private DispatcherTimer delayedTextChangedTimer;

        #region properties

        public static readonly DependencyProperty WaterMarkProperty = DependencyProperty.Register("WaterMark", typeof(String),
            typeof(SearchCtrl), new PropertyMetadata(String.Empty,
                    new PropertyChangedCallback((d, a) => { (d as SearchCtrl).UpdateOnWaterMark(); })));

        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(String),
            typeof(SearchCtrl), new PropertyMetadata(String.Empty,
                    new PropertyChangedCallback((d, a) => { (d as SearchCtrl).UpdateOnSearchText(); })));

        /// <summary>
        /// Takes effect only when HubSearchTextChanged has no subscribers, since
        /// txtSearch_TextChanged checks the event first.
        /// </summary>
        public static readonly DependencyProperty UseDelayInputProperty = DependencyProperty.Register("UseDelayInput", typeof(Boolean),
        typeof(SearchCtrl), new PropertyMetadata(false,
                new PropertyChangedCallback((d, a) => { (d as SearchCtrl).UpdateOnUseDelayInput(); })));

        public Brush BackgroundColor { get; set; } = Application.Current.Resources["Undefined_Grey"] as SolidColorBrush;

        public Brush WaterMarkColor { get; set; } = Application.Current.Resources["GRAY"] as SolidColorBrush;

        public String WaterMark
        {
            get
            {
                return (String)GetValue(WaterMarkProperty);
            }
            set
            {
                SetValue(WaterMarkProperty, value);
            }
        }
        private void UpdateOnWaterMark()
        {
            this.txtSearch.PlaceholderText = WaterMark;
        }

        public String SearchText
        {
            get
            {
                return (String)GetValue(SearchTextProperty);
            }
            set
            {
                SetValue(SearchTextProperty, value);
            }
        }
        private void UpdateOnSearchText()
        {
            txtSearch.Text = SearchText;
        }

        public Boolean UseDelayInput
        {
            get
            {
                return (Boolean)GetValue(UseDelayInputProperty);
            }
            set
            {
                SetValue(UseDelayInputProperty, value);
            }
        }
        private void UpdateOnUseDelayInput()
        {
            if (UseDelayInput)
            {
                // ClearValue drops the box's local Text value, including one written through
                // SearchText, so it falls back to its default.
                this.txtSearch.ClearValue(TextBox.TextProperty);
            }
        }
        #endregion properties

        public event EventHandler<EventArgs> HubSearchTextChanged;
        public SearchCtrl()
        {
            this.InitializeComponent();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A subscriber to HubSearchTextChanged takes over: delayed input is then skipped and
            // SearchText takes the typed text at once, before the subscriber reads it.
            if (HubSearchTextChanged != null)
            {
                SearchText = txtSearch.Text;
                HubSearchTextChanged(this, new EventArgs());
            }
            else if (UseDelayInput)
            {
                InitDelayedTextChangedEvent();
            }
        }
        /// <summary>
        /// Debounce: each keystroke stops and restarts the timer, so SearchText changes only after
        /// a full interval with no new text. For example, typing three letters 300 ms apart gives
        /// one update about a second after the last letter.
        /// </summary>
        private void InitDelayedTextChangedEvent()
        {
            if (delayedTextChangedTimer != null)
            {
                delayedTextChangedTimer.Stop();

            }
            if (delayedTextChangedTimer == null)
            {
                delayedTextChangedTimer = new DispatcherTimer();
                delayedTextChangedTimer.Tick += DelayedTextChangedTimer_Tick;
                // The constructor arguments are days, hours, minutes and seconds, giving a
                // one-second interval.
                delayedTextChangedTimer.Interval = new TimeSpan(0,0,0,1);
            }
            delayedTextChangedTimer.Start();

        }
        private void DelayedTextChangedTimer_Tick(object sender, object e)
        {
            (sender as DispatcherTimer).Stop();
            OnDelayedTextChanged(EventArgs.Empty);
        }
        void OnDelayedTextChanged(EventArgs e)
        {
            SearchText = txtSearch.Text;
        }
    }
}
