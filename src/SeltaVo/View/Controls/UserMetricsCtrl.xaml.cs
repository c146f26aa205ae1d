/*
 * Code-behind for a user metrics control whose data context is the login view model's
 * UserMetricsViewModel, taken from the service locator. When a combo box drop-down opens, it finds
 * the popup's canvas and the border named PopupBorder and hooks that border's ScrollViewer Loaded
 * event. On load, the canvas is shifted so the list's top lines up with the combo box, or its
 * margin is cleared when the list would run past the window bottom, and the list is scrolled to
 * the top. _comboBox and _canvas are filled by the drop-down handler and read by the alignment, so
 * alignment depends on that handler having run first.
 */
using CommonServiceLocator;
using System;
using System.CodeDom.Compiler;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.View.Controls;
using SeltaVo.View.EM;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using WinRT;

namespace SeltaVo.View.Controls
{
    [WinRT.GeneratedBindableCustomProperty()]
    public sealed partial class UserMetricsCtrl
      : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// Both fields hold the combo box and canvas from the most recent drop-down opening.
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.ComboBox? _comboBox;
        private global::Microsoft.UI.Xaml.Controls.Canvas? _canvas;

        public UserMetricsCtrl()
        {
            InitializeComponent();

            // Needs VMPageLogin to be registered with the service locator.
            VMPageLogin vm = ServiceLocator.Current.GetInstance<VMPageLogin>();
            // Set the data context for the UserMetricsCtrl to the UserMetric one
            this.DataContext = vm.UserMetricsViewModel;
        }

        private void ComboBox_DropDownOpened(object sender, object e)
        {
            FrameworkElement combobox = sender as FrameworkElement;
            if (combobox == null)
                return;

            _comboBox = sender as ComboBox;
            // Uses the first Popup found under the combo box; its Child is expected to be the
            // Canvas holding the border.
            var popup = combobox.GetFirstDescendantOfType<Popup>();
            if (popup != null)
            {
                var p = popup;
                var canvas = p.Child as Canvas;
                if (canvas != null)
                {
                    _canvas = canvas;
                    foreach (var child in canvas.Children)
                    {
                        var border = child as Border;
                        if (border != null && border.Name == "PopupBorder")
                        {
                            var sv = (FrameworkElement) border.GetFirstDescendantOfType<ScrollViewer>();
                            // Removing before adding means reopening the drop-down never attaches
                            // the handler twice.
                            sv.Loaded -= Scrollviewer_Loaded;
                            sv.Loaded += Scrollviewer_Loaded;
                            return;
                        }
                    }
                }
            }
        }

        private void Scrollviewer_Loaded(object? sender, RoutedEventArgs e)
        {
            var sv = sender as ScrollViewer;
            if (sv != null)
            {
                // Detaches itself so only the first Loaded after an opening aligns the list.
                sv.Loaded -= Scrollviewer_Loaded;
                AlignScrollViewSelectionCtrlWithCombobox(sv);
                // The final true disables animation, so the jump to offset 0 is immediate.
                sv.ChangeView(null, 0, null, true); //position scrollviewer at top
            }
        }

        private void AlignScrollViewSelectionCtrlWithCombobox(ScrollViewer sv)
        {
            const double tweak = 0;
            const double fudge = 15;
            Rect comboRect = _comboBox!.GetElementRect(); // since ComboBox has to exist or entire scrolview wouldn't exist
            Rect sizeRect = sv.GetElementRect();
            var maxTop = App.Window.Bounds.Height - fudge;
            // With a window 800 high, maxTop is 785; a combo top of 600 plus a list 300 high gives
            // 900 >= 785, so the margin is reset to zero.
            if (comboRect.Top + sizeRect.Height >= maxTop)
            {
                _canvas!.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                var canvasRect = _canvas!.GetElementRect();
                var margins = _canvas!.Margin;

                // With combo top 200, viewer top 240 and top margin 10, this gives 200 - 240 + 10
                // = -30, moving the canvas up by 40.
                var newMargin = comboRect.Top - sizeRect.Top + margins.Top + tweak;

                _canvas!.Margin = new Thickness(margins.Left, newMargin + tweak, margins.Right, margins.Bottom);
            }
        }
    }
}
