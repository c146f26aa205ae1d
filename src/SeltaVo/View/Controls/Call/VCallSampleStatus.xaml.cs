/*
 * Shows a coloured status banner for a call sample. The Status dependency property holds the
 * state. Both the constructor and the property-change callback pass that state to ApplyStatus.
 * ApplyStatus sets the icon, background brush, icon colour and message text for Valid, Invalid and
 * Loading, and collapses the banner for anything else.
 */
using Windows.UI.Core;

using SeltaVo.ViewModel.Call;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Input;

using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Localization;

using Control = Microsoft.UI.Xaml.Controls.Control;
using Grid = Microsoft.UI.Xaml.Controls.Grid;
using TextBlock = Microsoft.UI.Xaml.Controls.TextBlock;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallSampleStatus
	{
		/// <summary>
		/// The registered default is None, so a new control starts in the collapsed branch of
		/// ApplyStatus.
		/// </summary>
		public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(
          "Status", typeof(StatusState), typeof(VCallSampleStatus),
          new PropertyMetadata(StatusState.None, OnStatusChanged));

        public VCallSampleStatus()
        {
            this.InitializeComponent();
            // The change callback does not run for the registered default value, so without this
            // call the initial state would never be applied. It must come after
            // InitializeComponent because ApplyStatus uses the named elements.
            this.ApplyStatus(this.Status);
        }

        public StatusState Status
        {
            get { return (StatusState)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        /// <summary>
        /// The static callback casts the sender back to this control and applies the new value. It
        /// runs only when the value actually changes.
        /// </summary>
        private static void OnStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VCallSampleStatus)d).ApplyStatus((StatusState)e.NewValue);
        }

        private void ApplyStatus(StatusState status)
        {
            // Both message strings are read from CoreMessageManager each time the status is
            // applied. The banner text therefore reflects the messages current at that moment and
            // is not refreshed later.
            var validForSamplingMessage = CoreMessageManager.ValidForSamplingMessage;
            var invalidForSamplingMessage = CoreMessageManager.InvalidForSamplingMessage;

            switch (status)
            {
                case StatusState.Valid:
                    StatusIcon.DSIconType = DSIconType.CTA_CheckMedium_16;
                    MainGrid.Background = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.VCallSampleStatusSuccessBackground);
                    StatusIcon.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.VCallSampleStatusSuccess);
                    StatusText.Text = validForSamplingMessage;
                    MainGrid.Visibility = Visibility.Visible;
                    break;

                case StatusState.Invalid:
                    StatusIcon.DSIconType = DSIconType.Icon_Alert_Critical_Medium_24;
                    MainGrid.Background = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.VCallSampleStatusErrorBackground);
                    StatusIcon.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.VCallSampleStatusError);
                    StatusText.Text = invalidForSamplingMessage;
                    MainGrid.Visibility = Visibility.Visible;
                    break;

                case StatusState.Loading:
                    StatusIcon.DSIconType = DSIconType.Syncfailed_15;
                    MainGrid.Background = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.VCallSampleStatusWarningBackground);
                    StatusIcon.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.VCallSampleStatusWarning);
                    StatusText.Text = invalidForSamplingMessage;
                    MainGrid.Visibility = Visibility.Visible;
                    break;

                // None and any enum value without its own case hide the banner and clear the icon
                // type and text. The brushes are left as they were, but every visible case sets
                // them again.
                default:
                    MainGrid.Visibility = Visibility.Collapsed;
                    StatusIcon.ClearValue(DSIcon.DSIconTypeProperty);
                    StatusText.ClearValue(TextBlock.TextProperty);
                    break;
            }
        }

    }
}
