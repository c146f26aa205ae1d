/*
 * Slide-to-confirm control: the user drags a thumb across a canvas, and letting go near the right
 * edge logs the action and runs the bound Command. The drag handlers keep the thumb inside the
 * control and hide the label while dragging. Afterward they move the thumb back to the start in
 * every case. The label text comes from the Binding given in TextBinding, which is applied when
 * the border loads. The visual state follows IsEnabled.
 */
using System.Windows.Input;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using SeltaVo.Common;
using SeltaVo.Resources;
using SeltaVo.Service;
using SeltaVo.ViewModel.ApprovedEmail;

namespace SeltaVo.View.Controls.Email
{
    public sealed partial class AcceptanceSlider : UserControl
    {
        public AcceptanceSlider()
        {
            this.InitializeComponent();
            
        }

        #region Xaml In Properties
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command",
            typeof(ICommand),
            typeof(AcceptanceSlider),
            new PropertyMetadata(null));
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// This is a plain CLR property that is read only once, in Border_Loaded, so assigning it
        /// after that has no effect.
        /// </summary>
        public Binding TextBinding { get; set; }
        #endregion

        private void Border_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer no binding is applied, so the label keeps whatever the markup gives
            // it.
            if (global::Windows.ApplicationModel.DesignMode.DesignModeEnabled)
            {
                return;
            }
            this.SliderText.SetBinding(TextBlock.TextProperty, this.TextBinding);
        }

        #region Enabled

        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.CheckEnabled();
        }

        /// <summary>
        /// This is called on load as well as on each IsEnabled change, so the first visual state
        /// already matches IsEnabled.
        /// </summary>
        private void CheckEnabled()
        {
            VisualStateManager.GoToState(this, this.IsEnabled ? "Normal" : "Disabled", true);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.CheckEnabled();
        }
        #endregion

        #region Drag Handling
        private void SliderThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var offset = e.HorizontalChange;
            var currentLocation = Canvas.GetLeft(this.SliderThumb);
            if (currentLocation + offset < 0)
            {
                Canvas.SetLeft(this.SliderThumb, 0);
            }
            else if (currentLocation + offset + this.SliderThumb.ActualWidth > this.ActualWidth + 4)
            {
                Canvas.SetLeft(this.SliderThumb, this.ActualWidth + 4 - this.SliderThumb.ActualWidth);
            }
            else
            {
                Canvas.SetLeft(this.SliderThumb, currentLocation + offset);
            }
        }

        /// <summary>
        /// Holds the label brush from drag start, so that DragCompleted can restore it after the
        /// text has been made transparent.
        /// </summary>
        private Brush _preDragBrush;
        private void SliderThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            this._preDragBrush = this.SliderText.Foreground;
            this.SliderText.Foreground = Application.Current.Resources["Transparent"] as Brush;
        }

        private void SliderThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.SliderText.Foreground = this._preDragBrush;
            // The slide counts as accepted when the thumb's right edge passes the point 10 pixels
            // before the control's right edge. With a width of 300 and a 50-wide thumb, the left
            // position must exceed 240.
            if (Canvas.GetLeft(this.SliderThumb) + this.SliderThumb.ActualWidth > this.ActualWidth - 10)
            {
                ActivityLog.updateActionLog("Send Email",
                    null, "Send Email slider DragCompleted");

                if (Command != null && Command.CanExecute(null))
                    Command.Execute(null);
            }

            // The thumb returns to the start whether or not the command ran or was allowed to run.
            Canvas.SetLeft(this.SliderThumb, 0);
        }
        #endregion
    }
}
