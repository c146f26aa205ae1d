/*
 * Hosts the call-mode page inside a borderless, transparent, topmost window that the constructor
 * creates and that stays out of the taskbar. When the page activates, ReactiveUI binds the labels
 * and the end button to CallModeVM, taking the view model from DataContext if none is set. The
 * window is sized to the measured content times the DPI scale. It is placed at the top center of
 * the work area on load and on each Show. A mouse press on the back grid arms drag mode; the
 * page-level press records the start points and captures the pointer. Moves then shift the window
 * sideways, and a release or a lost capture ends the drag.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.Views;
using DisplayFunctions;

namespace MelneDor.HostApp.Presentation.Views
{
    /// <summary>
    /// Gives the XAML partial class a base that is not generic while still deriving from
    /// ReactivePage&lt;CallModeVM&gt;.
    /// </summary>
    public class CallModeWindowBase : ReactivePage<CallModeVM> { }
    public partial class CallModeWindow : CallModeWindowBase, ICallModeView
    {
        /// <summary>
        /// The page's own window, created in the constructor; every show, hide, move and resize
        /// goes through it.
        /// </summary>
        private WindowBase _window;
        /// <summary>
        /// Set by a mouse press on the back grid; 201 becomes true once the press reaches the page
        /// and the start points are stored. Moves act only when both are set.
        /// </summary>
        private bool _InDragMode;
        private bool _grabbedDragPoint;
        /// <summary>
        /// Window left and mouse position at the start of the drag; each move is measured against
        /// these.
        /// </summary>
        private double _origScreenLeft;
        private Windows.Foundation.Point _initScreenPoint;

        public CallModeWindow()
        {
            InitializeComponent();
            Loaded += CallModeWindow_Loaded;

            this.WhenActivated(disposable =>
            {
                // Covers activation happening before Loaded has copied DataContext into ViewModel.
                if (ViewModel == null &&
                    DataContext != null) { ViewModel = (CallModeVM)this.DataContext; }

                this.Bind(ViewModel, vm => vm.StartLabel, w => w.StartRun.Text)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.AccountName, w => w.AccountRun.Text)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.EndLabel, w => w.EndRun.Text)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.ButtonLabel, w => w.ButtonEndText.Text)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.EndCallCommand, w => w.EndButton)
                    .DisposeWith(disposable);
            });

            _window = new WindowBase(Microsoft.UI.Xaml.ElementTheme.Default);
            // The page itself becomes the window's content, so the window's size follows the
            // page's layout.
            _window.WindowBaseContent = this;
            _window.SetWindowBackgroundTransparent();
            _window.WindowStyle = WindowStyle.None;
            _window.TopMost = true;
            _window.ShowInTaskBar = false;
            _window.MinHeight = 20;
        }

        public nint WindowHandle { get { return _window.WindowHandle; } }
        private void CallModeWindow_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            ViewModel = (CallModeVM)DataContext;
            ResetCoordinates();
        }

        public void ResetCoordinates()
        {
            DpiScale dpiScale = global::DisplayFunctions.Display.GetWindowDPIScale(this._window.WindowHandle);
            // Half the work-area width minus half the page width in pixels. Example: work area
            // 1920, ActualWidth 400 at scale 1.5 gives 960 - 300 = 660, with the top at 0.
            int left = (int)((global::DisplayFunctions.Display.WorkArea().Width / 2.0) - ((ActualWidth * dpiScale.DpiScaleX) / 2.0));

            _window.AppWindow.Move(new global::Windows.Graphics.PointInt32(left, 0));
        }

        private void backGrid_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            // Touch and pen presses never arm a drag.
            if (e.Pointer.PointerDeviceType != Microsoft.UI.Input.PointerDeviceType.Mouse) { return; }
            _InDragMode = true;
        }

        protected override void OnPointerReleased(PointerRoutedEventArgs e)
        {
            if (_InDragMode)
            {
                _InDragMode = false;
                _grabbedDragPoint = false;
                e.Handled = true;
                // Releasing capture ends this page's hold on the pointer; the flags are already
                // cleared.
                base.ReleasePointerCaptures();
            }
            else
            {
                base.OnPointerReleased(e);
            }
            base.OnPointerReleased(e);
        }

        protected override void OnPointerCaptureLost(PointerRoutedEventArgs e)
        {
            // Both flags are reset so a later move cannot continue a stale drag.
            _InDragMode = false;
            _grabbedDragPoint = false;
            base.OnPointerCaptureLost(e);
        }

        protected override void OnPointerPressed(PointerRoutedEventArgs e)
        {
            if (_InDragMode)
            {
                // Screen coordinates, so later moves compare against the same space whatever the
                // window's position.
                _initScreenPoint = Tortenex.CrmDesktop.DisplayFunctions.Mouse.GetMousePosition();
                // Get current window position
                _origScreenLeft = _window.AppWindow.Position.X;

                _grabbedDragPoint = true;

                //take control the drag away from the other elements
                base.CapturePointer(e.Pointer);
                // Marking it handled stops the press from reaching other elements while dragging.
                e.Handled = true;
            }
            else
            {
                base.OnPointerPressed(e);
            }
        }

        protected override void OnPointerMoved(PointerRoutedEventArgs e)
        {
            // If this page no longer holds the pointer capture during a drag, the drag is ended and
            // the capture released.
            if ((PointerCaptures == null || !PointerCaptures.Contains(e.Pointer)) && _InDragMode && _grabbedDragPoint)
            {
                // we lost the capture after the edge of the window (happens on x64)

                //end the drag
                _InDragMode = false;
                // Clearing both flags makes further moves fall through to the base handler.
                _grabbedDragPoint = false;
                e.Handled = true;
                base.ReleasePointerCaptures();

            }
            else if (_InDragMode && _grabbedDragPoint)
            {
                Windows.Foundation.Point mousePoint = Tortenex.CrmDesktop.DisplayFunctions.Mouse.GetMousePosition();
                DisplayInfo displayInfoFromWindow = global::DisplayFunctions.Display.FindFromPoint(mousePoint);
                // Only horizontal offset is applied. Example: window left 500, press at x 600,
                // mouse now at 650 gives newLeft 550.
                int newLeft = (int)(_origScreenLeft + mousePoint.X - _initScreenPoint.X);
                // Finds the display that holds the window's new left edge, at the mouse's height.
                DisplayInfo displayInfoFromLeft = global::DisplayFunctions.Display.FindFromPoint(new Windows.Foundation.Point(newLeft, (int)mousePoint.Y));
                
                // Set the new top if moving to a different display 
                int newTop = _window.AppWindow.Position.Y;
                // If the new left lies more than 25 pixels inside that display's right bound, the
                // top snaps to the top of the display under the mouse. Example: right 1920 and
                // newLeft 1800 gives 120, so it snaps; newLeft 1900 gives 20, so the current top
                // is kept.
                if (displayInfoFromLeft.Bounds.Right - newLeft > 25) 
                {
                    newTop = (int)displayInfoFromWindow.Bounds.Top;
                }

                // Move the window.
                _window.AppWindow.Move(new global::Windows.Graphics.PointInt32(newLeft, newTop));

                e.Handled = true;
            }
            else
            {
                base.OnPointerMoved(e);
            }
        }        

        public void Show()
        {
            // Sizing happens before the window appears; centering runs after it is shown.
            ResizeWindow();
            _window.Show();
            _window.ShowInTaskBar = false;
            _window.TopMost = true;
            ResetCoordinates();

        }

        public void Hide()
        {
            this._window.Hide();
        }

        private void ResizeWindow()
        {
            if (_window != null)
            {
                // Measuring with infinite space yields the content's natural size.
                MainBorder.Measure(new Windows.Foundation.Size(Double.PositiveInfinity, Double.PositiveInfinity));
                if (!MainBorder.DesiredSize.IsEmpty)
                {
                    DpiScale dpiScale = global::DisplayFunctions.Display.GetWindowDPIScale(this._window.WindowHandle);
                    // Client size is (desired size + margins) times DPI scale. Example: width 300
                    // with 10 + 10 margins at scale 1.25 gives 400 pixels.
                    this._window.AppWindow.ResizeClient(new global::Windows.Graphics.SizeInt32((int)((MainBorder.DesiredSize.Width + MainBorder.Margin.Left + MainBorder.Margin.Right) * dpiScale.DpiScaleX), (int)((MainBorder.DesiredSize.Height + MainBorder.Margin.Top + MainBorder.Margin.Bottom) * dpiScale.DpiScaleY)));
                }
            }
        }

        private void CallModeWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the window fitted to its content whenever the page's size changes.
            ResizeWindow();
        }
    }
}
