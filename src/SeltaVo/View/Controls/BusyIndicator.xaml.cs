/*
 * Shows a popup holding a progress spinner while IsBusy is true and hides both when it is false.
 * Setting IsBusy writes a dependency property whose change callback calls UpdateOnIsBusy, which
 * opens or closes the popup and switches the spinner on or off together.
 */
namespace SeltaVo.View.Controls {
    /// <summary>
    /// BusyIndicator
    /// </summary>
    public sealed partial class BusyIndicator : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// initialized class
        /// </summary>
        public BusyIndicator()
        {
            InitializeComponent();
            // popupBusy exists only after InitializeComponent, so this assignment must follow it;
            // the popup is bound to the app-wide XamlRoot.
            popupBusy.XamlRoot = App.XamlRoot;
        }

        /// <summary>
        /// Gets or sets the busy indicator.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return (bool)GetValue(IsBusyProperty);
            }
            set
            {
                // The change callback fires only when the value actually changes, so setting false
                // while already false does nothing.
                SetValue(IsBusyProperty, value);
            }
        }

        /// <summary>
        /// Invoked when the IsBusy property.
        /// </summary>
        private void UpdateOnIsBusy()
        {
            // Each branch sets the same three members, keeping popup and spinner in step.
            if (IsBusy)
            {
                popupBusy.IsOpen = true;
                progressSpinner.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
                progressSpinner.IsActive = true;
            }
            else
            {
                popupBusy.IsOpen = false;
                progressSpinner.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
                progressSpinner.IsActive = false;
            }
        }

        /// <summary>
        /// Identifies the IsBusy dependency property.
        /// </summary>
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty IsBusyProperty = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                        "IsBusy", typeof(bool), typeof(global::SeltaVo.View.Controls.BusyIndicator),
            new global::Microsoft.UI.Xaml.PropertyMetadata(false,
(d, a) => {
 ((global::SeltaVo.View.Controls.BusyIndicator)d).UpdateOnIsBusy(); 
})
        );
    };
}
