/*
 * Provides a maximized window that passes its keyboard input and right mouse clicks to
 * presentation navigation controls. Key presses go straight to ProcessNaviKey. A right click is
 * tracked across a press on MainGrid and the next pointer release, then sent as the Application
 * key. The _rightMousePressed flag is the only state the pointer handlers share.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Wrappers;
using WindowState = Tortenex.CrmDesktop.Views.Windows.WindowState;

namespace ClmPlayer.View.Windows;

public partial class PresentBackgroundWindow : WindowBase
{
    /// <summary>
    /// Receives every key press and the right-click gesture; a true result from ProcessNaviKey
    /// marks the routed event handled.
    /// </summary>
    private readonly Utils.IPresentModeNavigationControls _naviControls;
    private readonly ViewModel.VMClmPlayer _vmClmPlayer;
    /// <summary>
    /// Set by a right-button mouse press on MainGrid and cleared on every pointer release, so a
    /// right click counts only when a press is followed by a release.
    /// </summary>
    private bool _rightMousePressed;
        
    public PresentBackgroundWindow(Utils.IPresentModeNavigationControls naviControls, ViewModel.VMClmPlayer vmClmPlayer) : base(ElementTheme.Default)
    {
        InitializeComponent();

        this._naviControls = naviControls;
        this._vmClmPlayer = vmClmPlayer;
        this.Title = this._vmClmPlayer.Title;
        this.ShowInTaskBar = true;
    }

    #region WindowBase

    void Window_Loaded(object sender, RoutedEventArgs routedEventArgs)
    {
        this.WindowState = WindowState.Maximized;
    }
    #endregion

    /// <summary>
    /// This method provides a way to hide the window from the taskbar and Alt+Tab list.
    /// </summary>
    private void HideFromTaskbarAndAltTab()
    {
        this.ShowInTaskBar = false;
        var exStyle = Win32Wrapper.GetWindowLong(this.WindowHandle, Win32Wrapper.GwlExstyle);
        // OR-ing keeps all existing extended style bits; the value is read as int and written back
        // as uint with the same bits.
        exStyle |= (int)Win32WindowStyle.ExtendedWindowStyles.WsExToolwindow;
        Win32Wrapper.SetWindowLong(this.WindowHandle, Win32Wrapper.GwlExstyle, (uint)exStyle);
    }      
        
    private void Window_KeyDown(object sender, KeyRoutedEventArgs keyRoutedEventArgs)
    {
        // The third argument is null here, whereas PresenterWindow passes an explicit action list;
        // a true result stops the key from routing further.
        if (this._naviControls.ProcessNaviKey(keyRoutedEventArgs.Key, Tortenex.CrmDesktop.DisplayFunctions.Keyboard.GetModifierKeys(), null))
            keyRoutedEventArgs.Handled = true;
    }
        
    private void UIElement_OnPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // The right click is forwarded as the Application (context-menu) key, but only if a
        // right-button press was seen first; touch and pen input never set the flag.
        if (this._rightMousePressed && this._naviControls.ProcessNaviKey(global::Windows.System.VirtualKey.Application, Tortenex.CrmDesktop.DisplayFunctions.Keyboard.GetModifierKeys(), null))
            e.Handled = true;

        // Reset whatever the result, so a later release without a right press is not taken as a
        // right click.
        this._rightMousePressed = false;
    }
        
    private void MainGrid_OnPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        if (e.Pointer.PointerDeviceType == PointerDeviceType.Mouse && e.GetCurrentPoint(this.MainGrid).Properties.IsRightButtonPressed)
            this._rightMousePressed = true;
    }
        
    private void MainGrid_OnUnloaded(object sender, RoutedEventArgs e)
    {            
        // remove our event handlers
        this.MainGrid.Loaded -= Window_Loaded;
        this.MainGrid.Unloaded -= MainGrid_OnUnloaded;
        this.MainGrid.KeyDown -= Window_KeyDown;
        this.MainGrid.PointerPressed -= MainGrid_OnPointerPressed;
        this.MainGrid.PointerReleased -= UIElement_OnPointerReleased;
    }
}
