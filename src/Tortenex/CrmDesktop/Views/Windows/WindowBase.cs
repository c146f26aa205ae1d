/*
 * Extends the WinUI Window with window management driven through AppWindow presenters and raw
 * Win32 style bits, exposing state, style, owner, topmost, taskbar and size limits in
 * device-independent units. The constructor builds a SwapChainPanel that hosts a ContentControl,
 * so XAML content lands in WindowBaseContent. It also hooks AppWindow and native message events
 * that keep the cached state in sync, enforce min/max track sizes and veto closing while modal
 * children are registered. SetOwner links modal windows to their owner, which turns off hit
 * testing until its last modal leaves. AfterClosed undoes every subscription and releases the
 * native resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CommunityToolkit.WinUI;
using Direct2D;
using DXGI;
using GlobalStructures;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Wrappers;
using Vanara.InteropServices;
using Vanara.PInvoke;
using Tortenex.CrmDesktop.DisplayFunctions;
using Tortenex.CrmDesktop.Views.Features;
using WinUIEx;
using WinUIEx.Messaging;
using WinRT;
using HRESULT = GlobalStructures.HRESULT;
using DispatcherUtils = Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.DispatcherUtils;

namespace Tortenex.CrmDesktop.Views.Windows;

/// <summary>
/// Markes WindowBaseContent as the XAML content property, so child elements written inside a
/// derived window's markup go into the inner ContentControl rather than replacing the panel tree.
/// </summary>
[ContentProperty(Name = "WindowBaseContent")]
public class WindowBase : Window, IWindowBase {
	#region WindowBase Constructor
	/// <summary>
	/// The handlers hooked here must be unhooked in AfterClosed; adding a subscription without its
	/// matching removal there leaves the window referenced after it closes.
	/// </summary>
	public WindowBase(ElementTheme overrideTheme = ElementTheme.Default) : base() {
		_monitor = new WindowMessageMonitor(this);
		_monitor.WindowMessageReceived += WindowMessageReceived;
		Activated += WindowBase_Activated;
		Closed += WindowBase_Closed;
		AppWindow.Changed += AppWindowOnChanged;
		AppWindow.Destroying += AppWindow_Destroying;
		AppWindow.Closing += AppWindowOnClosing;
			
		// The panel must exist before SetTheme runs, because SetTheme does nothing while
		// _basePanel is null.
		_basePanel = new SwapChainPanel();
		SetTheme(overrideTheme);
		ContentControl mainContentControl = new();
		mainContentControl.HorizontalContentAlignment = HorizontalAlignment.Stretch;
		mainContentControl.VerticalContentAlignment = VerticalAlignment.Stretch;
		mainContentControl.Background = new SolidColorBrush(Colors.Transparent);
		_mainContent = mainContentControl;
		_basePanel.Children.Add(_mainContent);
		// The window's real Content is always the SwapChainPanel; callers reach their own content
		// only through WindowBaseContent.
		base.Content = _basePanel;

		// SetTheme above already applied any override. Without one, the queued call applies the
		// application theme once the constructor is done and bound objects can dispatch.
		if (overrideTheme == ElementTheme.Default) {
			// DestinationBaseWindows have some bound objects which require dispatch calls, so we want to change the theme after the window is fully constructed.

			ForceOnUILow(() =>
			{
				// The application theme is mapped to an element theme here: Light stays Light and
				// any other value becomes Dark.
				SetTheme(Application.Current.RequestedTheme == ApplicationTheme.Light ? ElementTheme.Light : ElementTheme.Dark);
			});
		}

		Title = Tortenex.CrmDesktop.Common.Features.Universal.AppTitle;
	}

	/// <summary>
	/// Runs when the user or system asks to close; setting Cancel keeps the window open while
	/// CanClose says no, which by default means a modal child is still registered.
	/// </summary>
	private void AppWindowOnClosing(AppWindow sender, AppWindowClosingEventArgs args)
	{
		if (!CanClose())
		{
			args.Cancel = true;
		}
	}

	/// <summary>
	/// ElementTheme.Default is ignored, so passing it never resets a theme that was already set on
	/// the panel.
	/// </summary>
	private void SetTheme(ElementTheme overrideTheme)
	{
		if (_basePanel != null && overrideTheme != ElementTheme.Default)
		{
			_basePanel.RequestedTheme = overrideTheme;
		}
	}

  #endregion 

  #region Public properties and Main window handler
  public delegate void WindowStateChangedEventHandler(object sender, WindowStateChangedEventArgs args);
  public delegate void WindowStyleChangedEventHander(object sender, WindowStyleChangedEventArgs args);

  public event WindowStyleChangedEventHander StyleChanged;
  public event WindowStateChangedEventHandler StateChanged;
  public event EventHandler<global::Windows.Graphics.PointInt32> PositionChanged;

  /// <summary>
  /// Falls back to a zero size when no AppWindow is available, instead of throwing.
  /// </summary>
  public global::Windows.Graphics.SizeInt32 Size => this.AppWindow?.Size ?? new();

  public global::Windows.Graphics.PointInt32 Position => this.AppWindow?.Position ?? new();

  Microsoft.UI.Windowing.AppWindow IWindowBase.AppWindow => base.AppWindow;

  /// <summary>
  /// Lazily read from the live Win32 style bits on first get, then cached; the cache only changes
  /// when SetWindowsStyle succeeds.
  /// </summary>
  private WindowStyle? _windowStyle;
  public WindowStyle WindowStyle {
	  get {
		  // On the first read, nothing has been cached yet, so the style is derived from the
		  // current GWL_STYLE and GWL_EXSTYLE bits.
		  _windowStyle ??= DetermineWindowStyle();
		  return _windowStyle.Value;
	  }

	  set {
		  if (_windowStyle != value) {
			  // If applying the style throws, SetWindowsStyle returns false, so the cached value
			  // and the StyleChanged event are both skipped.
			  if (SetWindowsStyle(value)) {
				  _windowStyle = value;
				  StyleChanged?.Invoke(this, new WindowStyleChangedEventArgs(_windowStyle.Value));
			  }
		  }
	  }
  }

  /// <summary>
  /// Cached like WindowStyle; AppWindowOnChanged also writes it whenever the overlapped presenter's
  /// state changes, which keeps the cache in step with changes the user makes.
  /// </summary>
  private WindowState? _windowState;
  public WindowState WindowState {
	  get {
		  _windowState ??= DetermineWindowState();
		  return _windowState.Value;
	  }

	  set {
		  if (_windowState != value) {
			  if (ChangeWindowState(value)) {
				  // When the state was never read or set, the old value reported is the enum's
				  // zero value.
				  WindowState oldState = _windowState.HasValue ? _windowState.Value : 0;
				  _windowState = value;
				  // StateChanged fires only after ChangeWindowState reports success, and never
				  // when the new value equals the cached one.
				  StateChanged?.Invoke(this, new WindowStateChangedEventArgs(oldState, _windowState.Value));
			  }
		  }
	  }
  }

  /// <summary>
  /// Gets or sets the DataContext for a window derived from BaseWindow.
  /// Setting this property calls the virtual method ProcessDataContextChanged.
  /// Any window overriding ProcessDataContextChanged can find out if the DataContext has changed.
  /// </summary>
  private object _dataContext;
  public object DataContext {
	  get { return _dataContext; }
	  set {
		  // The comparison on object is by reference, so assigning an equal but distinct object
		  // still triggers ProcessDataContextChanged.
		  if (_dataContext != value) {
			  _dataContext = value;
			  ProcessDataContextChanged(_dataContext);
		  }
	  }
  }

  /// <summary>
  /// True if the window will pass clicks through to underlying apps.
  /// </summary>
  private bool _allowClickThrough;
  public bool AllowClickThrough {
	  get { return _allowClickThrough; }
	  set {
		  if (_allowClickThrough != value) {
			  _allowClickThrough = value;
			  // WS_EX_TRANSPARENT lets mouse input fall through to windows underneath; hit testing
			  // on the panel is turned off too, so XAML elements stop reacting as well.
			  var windowStyleEx = (User32.WindowStylesEx)User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE);
			  if (this._allowClickThrough) {
				  windowStyleEx |= User32.WindowStylesEx.WS_EX_TRANSPARENT;
				  _basePanel.IsHitTestVisible = false;
			  } else {
				  windowStyleEx &= ~User32.WindowStylesEx.WS_EX_TRANSPARENT;
				  _basePanel.IsHitTestVisible = true;
			  }
			  // The field and the panel are updated even when no native handle exists yet; only
			  // the style write is skipped.
			  if (this.WindowHandle != IntPtr.Zero) {
				  User32.SetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE, (int)windowStyleEx);
			  }
		  }
	  }
  }

  private ResizeMode? _resizeMode;
  public ResizeMode ResizeMode {
	  get {
		  // Derived from the current style bits on the first read, then cached until a successful
		  // set.
		  _resizeMode ??= DetermineResizeMode();
		  return _resizeMode.Value;
	  }

	  set {
		  if (_resizeMode != value) {
			  if (SetWindowResizeMode(value)) {
				  _resizeMode = value;
			  }
		  }
	  }
  }

  /// <summary>
  /// Holds the native owner handle last applied; IntPtr.Zero means no owner has been set through
  /// this property.
  /// </summary>
  private nint _owner = IntPtr.Zero;
  public nint Owner {
	  get {
		  return _owner;
	  }
	  set {
		  if (_owner != value) {
			  // Index -8 is GWL_HWNDPARENT, which for a top-level window sets its owner window.
			  Tortenex.CrmDesktop.WindowsFunctions.User32.SetWindowLongPtr(this.WindowHandle, -8, value);
			  _owner = value;
		  }
	  }
  }

  /// <summary>
  /// Read fresh on every access rather than cached, so it always reflects the window's current
  /// native handle.
  /// </summary>
  public nint WindowHandle {
	  get {
		  return WinRT.Interop.WindowNative.GetWindowHandle(this);
	  }
  }

  public WindowId WindowId {
	  get {
		  // Recomputed from the handle on each call; AppWindowOnChanged compares this against the
		  // event sender.
		  return Win32Interop.GetWindowIdFromWindow(WindowHandle);
	  }
  }

  public Microsoft.UI.Windowing.AppWindow AppWindowEx {
	  get {
		  // Looks the AppWindow up again by id each time instead of using the cached
		  // base.AppWindow.
		  return AppWindow.GetFromWindowId(WindowId);
	  }
  }

  public bool IsFullScreen {
	  get {
		  return AppWindow.Presenter.Kind == AppWindowPresenterKind.FullScreen;
	  }
  }

  public XamlRoot XamlRoot {
	  get {
		  // Throws if Content is null; normally it is the SwapChainPanel set in the constructor.
		  return this.Content.XamlRoot;
	  }
  }

  private bool _showInTaskBar = true;
  /// <summary>
  /// Gets or sets whether window is Topmost
  /// </summary>
  public bool TopMost {
	  set {
		  if (value) {
			  // Reads WS_EX_TOPMOST first so SetWindowPos is called only when the z-order band
			  // actually has to change; NOSIZE and NOMOVE keep the current geometry.
			  if (((User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE) & (int)User32.WindowStylesEx.WS_EX_TOPMOST) == (int)User32.WindowStylesEx.WS_EX_TOPMOST) == false) {
				  User32.SetWindowPos(WindowHandle, (HWND)new IntPtr(HWND_TOPMOST), 0, 0, 0, 0, (User32.SetWindowPosFlags.SWP_NOSIZE | User32.SetWindowPosFlags.SWP_NOMOVE));
			  }
		  } else {
			  if (((User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE) & (int)User32.WindowStylesEx.WS_EX_TOPMOST) == (int)User32.WindowStylesEx.WS_EX_TOPMOST) == true) {
				  User32.SetWindowPos(WindowHandle, (HWND)new IntPtr(HWND_NOTOPMOST), 0, 0, 0, 0, (User32.SetWindowPosFlags.SWP_NOSIZE | User32.SetWindowPosFlags.SWP_NOMOVE));
			  }
		  }
	  }
	  get {
		  // Topmost state is read from the extended style bit rather than cached, so changes made
		  // elsewhere are seen.
		  return ((User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE) & (int)User32.WindowStylesEx.WS_EX_TOPMOST) == (int)User32.WindowStylesEx.WS_EX_TOPMOST) == true;
	  }
  }

  /// <summary>
  /// Gets or sets whether window appears in the taskbar
  /// </summary>
  public bool ShowInTaskBar {
	  get {
		  // Returns the last value set through this property, not a reading of WS_EX_TOOLWINDOW.
		  return _showInTaskBar;
	  }

	  set {
		  if (_showInTaskBar != value) {
			  _showInTaskBar = value;
			  SetShowInTaskBar(value);
		  }
	  }
  }

  /// <summary>
  /// Gets whether the window is currently visible
  /// </summary>
  public bool IsVisible {
	  get {
		  return this.AppWindow.IsVisible;
	  }
  }

  public double Width {
	  get {
		  // Converts physical pixels to device-independent units at 96 DPI per unit; for example,
		  // 1500 pixels at 144 DPI gives 1500 / 1.5 = 1000.
		  return this.AppWindow.Size.Width / (this.GetDpiForWindow() / 96.0);
	  }
	  set {
		  // Passes the current Height along so only the width changes.
		  this.SetWindowSize(value, this.Height);
	  }
  }

  public double Height {
	  get {
		  return this.AppWindow.Size.Height / (this.GetDpiForWindow() / 96.0);
	  }
	  set {
		  this.SetWindowSize(this.Width, value);
	  }
  }

  /// <summary>
  /// Minimum size in device-independent units, enforced on every user resize by the
  /// WM_GETMINMAXINFO handler.
  /// </summary>
  private double _minWidth = 136;
  public double MinWidth {
	  get {
		  return _minWidth;
	  }
	  set {
		  _minWidth = value;
		  // Shrinking the minimum never resizes; raising it above the current width grows the
		  // window to match.
		  if (this.Width < value) {
			  this.Width = value;
		  }
	  }
  }

  private double _minHeight = 39;
  public double MinHeight {
	  get {
		  return _minHeight;
	  }
	  set {
		  _minHeight = value;
		  if (Height < value) {
			  Height = value;
		  }
	  }
  }

  /// <summary>
  /// Zero means no maximum: the message handler only applies a cap when the value is positive, and
  /// the setter refuses values of zero or less, so the limit cannot be cleared again once set.
  /// </summary>
  private double _maxWidth = 0;
  public double MaxWidth {
	  get {
		  return _maxWidth;
	  }
	  set {
		  if (value <= 0) {
			  throw new System.ArgumentOutOfRangeException(nameof(value));
		  }
		  _maxWidth = value;
		  // Lowering the maximum below the current width shrinks the window right away.
		  if (this.Width > value) {
			  this.Width = value;
		  }
	  }
  }

  private double _maxHeight = 0;
  public double MaxHeight {
	  get {
		  return _maxHeight;
	  }
	  set {
		  if (value <= 0) {
			  throw new System.ArgumentOutOfRangeException(nameof(value));
		  }
		  _maxHeight = value;
		  if (this.Height > value) {
			  this.Height = value;
		  }
	  }
  }

  /// <summary>
  /// Null whenever the window uses a full-screen or compact-overlay presenter, which makes the Is*
  /// properties below read false and ignore sets.
  /// </summary>
  private OverlappedPresenter OverlappedPresenter {
	  get {
		  return AppWindow.Presenter is OverlappedPresenter p ? p : null;
	  }
  }

  public bool IsMinimizable {
	  get => OverlappedPresenter?.IsMinimizable ?? false;
	  set {
		  if (OverlappedPresenter != null) {
			  OverlappedPresenter.IsMinimizable = value;
		  }
	  }
  }

  public bool IsMaximizable {
	  get => OverlappedPresenter?.IsMaximizable ?? false;
	  set {
		  if (OverlappedPresenter != null) {
			  OverlappedPresenter.IsMaximizable = value;
		  }
	  }
  }

  public bool IsResizable {
	  get => OverlappedPresenter?.IsResizable ?? false;
	  set {
		  if (OverlappedPresenter != null) {
			  OverlappedPresenter.IsResizable = value;
		  }
	  }
  }

  public bool IsAlwaysOnTop {
	  get => OverlappedPresenter?.IsAlwaysOnTop ?? false;
	  set {
		  if (OverlappedPresenter != null) {
			  OverlappedPresenter.IsAlwaysOnTop = value;
		  }
	  }
  }


  /// <summary>
  /// Mirrors presenter state changes into WindowState, so the cached value and StateChanged follow
  /// minimize, maximize and restore done from the title bar or the taskbar.
  /// </summary>
  private void AppWindowOnChanged(AppWindow sender, AppWindowChangedEventArgs args)
  {
	  // Only state changes of this window are mirrored; the position event and the
	  // AfterWindowChanged hook below run for every Changed event received.
	  if (sender.Id.Value == this.WindowId.Value)
	  {
		  if (this.AppWindow.Presenter is OverlappedPresenter presenter) {
			  switch (presenter.State) {
				  case OverlappedPresenterState.Maximized:
					  this.WindowState = WindowState.Maximized;
					  break;
				  case OverlappedPresenterState.Minimized:
					  this.WindowState = WindowState.Minimized;
					  break;
				  case OverlappedPresenterState.Restored:
					  this.WindowState = WindowState.Restored;
					  break;
				  default:
					  break;
			  }
		  }
	  }

	  // Reports the new position in physical pixels taken from the AppWindow.
	  if (args.DidPositionChange) {
		  PositionChanged?.Invoke(this, sender.Position);
	  }
	  AfterWindowChanged(args);
  }

  /// <summary>
  /// Called when the value of DataContext changes.
  /// If a window needs it's DataContext, that window should override this method.
  /// </summary>
  /// <param name="newDataContext"></param>
  public virtual void ProcessDataContextChanged(object newDataContext) {

  }

  #endregion

  #region Window Backdrop
  /// <summary>
  /// Mica is preferred; acrylic is used only where Mica is unsupported, and if neither is supported
  /// the current backdrop is left as is.
  /// </summary>
  public void SetMicaOrAcrylicBackdrop(bool isSet = true) {
	  if (isSet)
	  {
		  if (MicaController.IsSupported())
		  {
			  SystemBackdrop = new MicaBackdrop { Kind = Microsoft.UI.Composition.SystemBackdrops.MicaKind.Base };
		  }
		  else if (DesktopAcrylicController.IsSupported())
		  {
			  SystemBackdrop = new DesktopAcrylicBackdrop();
		  }
	  }
	  else {
		  SystemBackdrop = null;
      }
  }
  #endregion

  #region Themes 
  public void UpdateTitleBarButtonTheme() {
  }

  #endregion 
  
  #region WindowBaseContent Dependency Property
  private readonly SwapChainPanel _basePanel;
  private readonly ContentControl _mainContent;

  /// <summary>
  /// Reads and writes the inner ContentControl's content; the setter also moves a RequestedTheme
  /// listener from the old element to the new one.
  /// </summary>
  public object WindowBaseContent {
	  get { return _mainContent.Content; }
	  set {
		  // The previous callback token is dropped before the content changes, so at most one
		  // element is watched at a time.
		  if (_mainContent.Content is FrameworkElement oldFrameworkElement && _propChangedCallbackId != 0) {
			  oldFrameworkElement.UnregisterPropertyChangedCallback(FrameworkElement.RequestedThemeProperty, _propChangedCallbackId);
			  _propChangedCallbackId = 0;
		  }
		  _mainContent.Content = value;
		  if (_mainContent.Content is FrameworkElement frameworkElement) {
			  // The token is kept so AfterClosed or the next set can unregister this exact
			  // callback.
			  _propChangedCallbackId = frameworkElement.RegisterPropertyChangedCallback(FrameworkElement.RequestedThemeProperty, RequestedThemePropertyChanged);
		  }
	  }
  }

  /// <summary>
  /// Zero means no callback is registered; both unregistration sites check it before calling.
  /// </summary>
  private long _propChangedCallbackId = 0;
  /// <summary>
  /// Copies the content element's RequestedTheme onto the SwapChainPanel, so a theme set on the
  /// content also applies to the outer panel and its background.
  /// </summary>
  private void RequestedThemePropertyChanged(DependencyObject sender, DependencyProperty dp) {
	  if (base.Content is FrameworkElement element) {
		  if (_mainContent.Content is FrameworkElement mainContentElement) {
			  element.RequestedTheme = mainContentElement.RequestedTheme;
		  }
	  }
  }
  #endregion

  #region ShowInTaskBar Dependency Property

  private void SetShowInTaskBar(bool value) {
	  // WS_EX_TOOLWINDOW keeps a window off the taskbar, so showing in the taskbar means clearing
	  // that bit and hiding means setting it.
	  var windowStyleEx = (User32.WindowStylesEx)User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE);
	  if (value) {
		  windowStyleEx &= ~User32.WindowStylesEx.WS_EX_TOOLWINDOW;
	  } else {
		  windowStyleEx |= User32.WindowStylesEx.WS_EX_TOOLWINDOW;
	  }

	  User32.SetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE, (int)windowStyleEx);
	  if (value) {
		  // If value is true and the window is visible, we have to toggle visible to make the window show in taskbar
		  if (User32.IsWindowVisible(WindowHandle)) {
			  User32.ShowWindow(WindowHandle, ShowWindowCommand.SW_HIDE);
			  User32.ShowWindow(WindowHandle, ShowWindowCommand.SW_SHOW);
		  }
	  }
  }

  /// <summary>
  /// Looks the AppWindow up by handle; resizing is allowed only when a border is shown, so
  /// hasBorder false forces IsResizable false whatever isResizable says.
  /// </summary>
  public void SetBorderAndTitleBarEx(bool hasBorder, bool hasTitleBar, bool isResizable = true) {
	  if (AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(this))).Presenter is OverlappedPresenter presenter) {
		  presenter.IsResizable = hasBorder && isResizable;
		  presenter.SetBorderAndTitleBar(hasBorder, hasTitleBar);
	  }
  }

  #endregion 


  #region Virtual Methods
  /// <summary>
  /// Hook for derived windows, called at the end of every AppWindow Changed event with the original
  /// arguments.
  /// </summary>
  protected virtual void AfterWindowChanged(AppWindowChangedEventArgs appWindowChangedEventArgs) { }
  #endregion

  #region Window Events
  /// <summary>
  /// Guards AfterFirstActivation so it runs on the first Activated event only, not on every focus
  /// change.
  /// </summary>
  private bool _HasFirstActivationOccurred;

  private void WindowBase_Activated(object sender, WindowActivatedEventArgs args) {
	  if (_HasFirstActivationOccurred == false) {
		  _HasFirstActivationOccurred = true;
		  AfterFirstActivation();
	  }
  }

  private void WindowBase_Closed(object sender, WindowEventArgs args) {
	  AfterClosed();
  }

  /// <summary>
  /// Derived overrides that skip this base call leave event subscriptions, the message monitor, the
  /// swap chain and the owner's modal registration in place.
  /// </summary>
  protected virtual void AfterClosed() {
	  Activated -= WindowBase_Activated;
	  Closed -= WindowBase_Closed;
	  if (AppWindow != null) {
		  AppWindow.Changed -= AppWindowOnChanged;
		  AppWindow.Destroying -= AppWindow_Destroying;
		  AppWindow.Closing -= AppWindowOnClosing;
	  }

	  _monitor.WindowMessageReceived -= WindowMessageReceived;
	  _monitor.Dispose();
		
		
	  if (_mainContent.Content is FrameworkElement element && _propChangedCallbackId != 0) {
		  element.UnregisterPropertyChangedCallback(FrameworkElement.RequestedThemeProperty, _propChangedCallbackId);
		  _propChangedCallbackId = 0;
	  }
	  // Only this window's swap chain is released; the Direct3D device is static and shared with
	  // every other WindowBase.
	  GlobalTools.SafeRelease(ref _pDXGISwapChain1);

	  if (_owningWindow != null) {
		  // Removing itself from the owner may re-enable the owner's hit testing when this was the
		  // owner's last modal.
		  _owningWindow.RemoveModal(this);
	  }
  }

  /// <summary>
  /// Unhooks from the AppWindow being destroyed, in case AfterClosed has not run yet or no longer
  /// has an AppWindow to unhook from.
  /// </summary>
  private void AppWindow_Destroying(AppWindow sender, object args)
  {
	  sender.Destroying -= AppWindow_Destroying;
	  sender.Changed -= AppWindowOnChanged;
  }

  /// <summary>
  /// Stays an all-zero rectangle until the first activation records the window's bounds, which
  /// RestoreOriginalWindowRect treats as nothing recorded.
  /// </summary>
  private Vanara.PInvoke.RECT _originalWindowRect = new(0, 0, 0, 0);
  protected virtual void AfterFirstActivation() {
	  if (this.AppWindow != null) {
		  // Stored as left, top, right, bottom in pixels; for a window at (100, 50) sized 800 by
		  // 600 this gives (100, 50, 900, 650).
		  _originalWindowRect = new Vanara.PInvoke.RECT(this.AppWindow.Position.X, this.AppWindow.Position.Y, this.AppWindow.Size.Width + this.AppWindow.Position.X, this.AppWindow.Size.Height + this.AppWindow.Position.Y);
	  }
  }

  public bool RestoreOriginalWindowRect() {
	  // Returns false without moving when no positive-size rectangle was recorded; otherwise flags
	  // 0 both moves and sizes the window and removes it from the topmost band.
	  if (_originalWindowRect.Width > 0 && _originalWindowRect.Height > 0)
			return User32.SetWindowPos(WindowHandle, new IntPtr(HWND_NOTOPMOST), _originalWindowRect.X, _originalWindowRect.Y, _originalWindowRect.Width, _originalWindowRect.Height, 0);
		return false;
	}

  #endregion 

  #region Show/Hide Window
  public void Focus() {
	  // Marshals to the UI thread, because SetFocus only works for windows on the calling thread.
	  this.RunOnUI(() => User32.SetFocus(this.WindowHandle));
  }

  public void Hide() {
	  RunOnUI(() => {
		  // Iterates a copy, because closing a modal can lead to RemoveModal on this same list
		  // while it is being walked.
		  foreach (WindowBase modal in this._ownedModals.ToList())
		  {
			  modal.Close();
		  }
		  // Clear empties the list even if some modals did not remove themselves during Close.
		  this._ownedModals.Clear();
		  this.AppWindow?.Hide(); 

	  });
  }

  public void Show() {
	  RunOnUI(() => {
		  this.AppWindow?.Show(); });
  }
  #endregion

  #region Window Drag
  /// <summary>
  /// The element that currently holds pointer capture for a drag; null when no drag is in progress.
  /// </summary>
  private FrameworkElement _dragElement;
  private global::Windows.Foundation.Point _initMousePoint;
  private global::Windows.Graphics.PointInt32 _initWindowPosition;

  /// <summary>
  /// Starts a drag that follows the mouse until the element's pointer is released or capture is
  /// lost; a drag already in progress is ended first, so only one element is ever subscribed.
  /// </summary>
  public void DragMove(FrameworkElement element, Pointer pointer) {
	  if (element == null || pointer == null) {
		  return;
	  }

	  if (_dragElement != null) {
		  ReleaseDragElement();
	  }

	  _dragElement = element;

	  _dragElement.PointerMoved += DragElement_PointerMoved;
	  _dragElement.PointerReleased += DragElement_PointerReleased;
	  _dragElement.PointerCaptureLost += DragElement_PointerCaptureLost;

	  // Mouse and window start positions are captured together, because each move is computed as
	  // an offset from these two fixed points rather than step by step.
	  _initMousePoint = Mouse.GetMousePosition();
	  _initWindowPosition = AppWindow.Position;

	  _dragElement.CapturePointer(pointer);
  }

  private void ReleaseDragElement() {
	  // The field is cleared before capture is released, so a PointerCaptureLost raised by the
	  // release finds no drag and does nothing more.
	  var element = _dragElement;
	  _dragElement = null;

	  if (element != null) {
		  element.ReleasePointerCaptures();
		  element.PointerMoved -= DragElement_PointerMoved;
		  element.PointerReleased -= DragElement_PointerReleased;
		  element.PointerCaptureLost -= DragElement_PointerCaptureLost;
	  }
  }

  private void DragElement_PointerCaptureLost(object sender, PointerRoutedEventArgs e) {
	  ReleaseDragElement();
  }

  private void DragElement_PointerReleased(object sender, PointerRoutedEventArgs e) {
	  ReleaseDragElement();
  }

  private void DragElement_PointerMoved(object sender, PointerRoutedEventArgs e) {
	  if (_dragElement == null) {
		  return;
	  }

	  global::Windows.Foundation.Point mousePoint = Mouse.GetMousePosition();

	  // Applies the total mouse offset since the drag began; for example, mouse from (500, 300) to
	  // (520, 310) with the window starting at (100, 100) moves it to (120, 110).
	  global::Windows.Graphics.PointInt32 windowPt = new(
		  _initWindowPosition.X + (int)(mousePoint.X - _initMousePoint.X),
		  _initWindowPosition.Y + (int)(mousePoint.Y - _initMousePoint.Y)
	  );

	  AppWindow.Move(windowPt);
  }
  #endregion

  #region Private data members
  /// <summary>
  /// Special insert-after handles for SetWindowPos, cast to HWND: -1 places the window in the
  /// topmost band and -2 just below it.
  /// </summary>
  private const int HWND_TOPMOST = -1;
  private const int HWND_NOTOPMOST = -2;
  private WindowMessageMonitor _monitor;
  /// <summary>
  /// True only while SetWindowBackgroundTransparent runs; ChangeWindowState treats any request made
  /// meanwhile as done without touching the presenter.
  /// </summary>
  private bool _inSetWindowBackgroundTransparent;
  #endregion

  #region Bring Window To Front
  public void BringToFront() {
	  RunOnUI(() => {
		  try {
			  if (this.AppWindow.IsVisible) {
				  if (this.AppWindow.Presenter is OverlappedPresenter presenter) {
					  // A visible window that is neither maximized nor restored is minimized, so
					  // it is restored first and the cached WindowState is synced from the
					  // presenter.
					  if (presenter.State != OverlappedPresenterState.Maximized && presenter.State != OverlappedPresenterState.Restored) {
						  this.Restore();
						  this.WindowState = ((Microsoft.UI.Windowing.OverlappedPresenter)AppWindow.Presenter).State.ToWindowState();
					  }
				  }
			  }
			  // Entering and then leaving the topmost band raises the window above its normal
			  // peers without leaving it topmost; the second call uses NOACTIVATE so it does not
			  // take activation again.
			  User32.SetWindowPos(this.WindowHandle, new IntPtr(HWND_TOPMOST), 0, 0, 0, 0, User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOSIZE);
			  User32.SetWindowPos(this.WindowHandle, new IntPtr(HWND_NOTOPMOST), 0, 0, 0, 0, User32.SetWindowPosFlags.SWP_NOACTIVATE | User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOSIZE);
		  } catch {
		  }
	  });
  }

  #endregion


  /// <summary>
  /// Derived windows can override this to add their own veto; AppWindowOnClosing cancels the close
  /// whenever it returns false.
  /// </summary>
  public virtual bool CanClose() {
	  return _ownedModals.Count == 0;
  }

  public void Move(global::Windows.Graphics.PointInt32 point) {
	  this.AppWindow.Move(point);
  }

  /// <summary>
  /// Change the presenter of the current window
  /// </summary>
  /// <param name="appWindowPresenterKind"></param>
  public void ChangePresenter(AppWindowPresenterKind appWindowPresenterKind) {
	  // Replaces the presenter outright; the cached WindowState is not updated here, but later
	  // Changed events resync it when the result is an overlapped presenter.
	  this.AppWindow.SetPresenter(appWindowPresenterKind);
  }

  /// <summary>
  /// Modifies the topmost window to be completely transparent, allowing rendering from some WebView2 applications, Direct3D, or a VideoPlayerElement.
  /// </summary>
  public void SetWindowBackgroundTransparent() {
	  _inSetWindowBackgroundTransparent = true;
	  // Removing the border and title bar while the flag is set keeps any resulting state change
	  // from reaching the presenter.
	  Microsoft.UI.Windowing.AppWindow appWin = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(this)));
	  if (appWin.Presenter is OverlappedPresenter opresenter) {
		  opresenter.IsResizable = false;
		  opresenter.SetBorderAndTitleBar(false, false);
	  }
	  DwmApi.DwmSetWindowAttribute(this.WindowHandle, DwmApi.DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE, DwmApi.DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_DEFAULT);
	  // The device must exist before CreateSwapChain, which reads the shared device; passing
	  // IntPtr.Zero there asks for a composition swap chain suited to the SwapChainPanel.
	  CreateDeviceContext();
	  if (CreateSwapChain(IntPtr.Zero) == HRESULT.S_OK) {
		  var nativePanel = _basePanel.As<ISwapChainPanelNative>();
		  nativePanel.SetSwapChain(_pDXGISwapChain1);
	  }

	  var exStyle = (User32.WindowStylesEx)User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE);
	  // The layered bit and color key are applied only once; if the window is already layered, its
	  // existing layered attributes are left unchanged.
	  if ((exStyle & User32.WindowStylesEx.WS_EX_LAYERED) != User32.WindowStylesEx.WS_EX_LAYERED) {
		  exStyle |= User32.WindowStylesEx.WS_EX_LAYERED;
		  User32.SetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE, (int)exStyle);
		  var colorKey = new Vanara.PInvoke.COLORREF((uint)System.Drawing.ColorTranslator.ToWin32(System.Drawing.Color.White));
		  // With LWA_COLORKEY, pixels that exactly match white become transparent, and the alpha
		  // argument is not used.
		  User32.SetLayeredWindowAttributes(WindowHandle, colorKey, 255, User32.LayeredWindowAttributes.LWA_COLORKEY);
	  }
	  _inSetWindowBackgroundTransparent = false;
  }

  public bool HasModalOpen { get; set; }

  /// <summary>
  /// Set only for modal windows, so AfterClosed knows which owner to deregister from.
  /// </summary>
  private WindowBase _owningWindow;
  /// <summary>
  /// Modal children currently blocking this window; CanClose and the hit-test toggle both depend on
  /// its count.
  /// </summary>
  private readonly List<WindowBase> _ownedModals = new();

  /// <summary>
  /// Sets the window owner to another window. Should be used when the owner is represented as a WindowBase
  /// </summary>
  /// <param name="ownerWindow"></param>
  /// <param name="centerOnOwner"></param>
  public void SetOwner(WindowBase ownerWindow, bool centerOnOwner = true, bool isModal = false) {
	  if (ownerWindow != null) {
		  // The owner's center comes from its position in pixels plus half its size, also in
		  // pixels.
		  int centerX = ownerWindow.Position.X + ownerWindow.Size.Width / 2;
		  // The owner's center in pixels is its position plus half its size; an owner at (100,
		  // 200) sized 1200 by 800 is centered at (700, 600).
		  int centerY = ownerWindow.Position.Y + ownerWindow.Size.Height / 2;
		  this.SetOwner(WinRT.Interop.WindowNative.GetWindowHandle(ownerWindow), centerOnOwner, centerX, centerY);
		  if (isModal) {
			  _owningWindow = ownerWindow;
			  // Registration happens after the native owner is set and the window centered;
			  // without isModal the owner stays usable and closable.
			  _owningWindow.AddModal(this);
		  }
	  }
  }

  protected void AddModal(WindowBase modalWindow) {
	  // Records whether the list was empty, so the owner is disabled only on the transition from
	  // zero modals to one.
	  bool wasOwnerCount = _ownedModals.Count == 0;

	  // Adding the same window twice stores it twice, and one RemoveModal then leaves the count
	  // above zero.
	  this._ownedModals.Add(modalWindow);

	  if (wasOwnerCount)
	  {
		  ChangeStateForModal(true);
	  }
  }
  
  protected void RemoveModal(WindowBase modalWindow) {
	  this._ownedModals.Remove(modalWindow);

	  // Input is re-enabled only when the last modal leaves.
	  if (_ownedModals.Count == 0)
	  {
		  ChangeStateForModal(false);
	  }
  }

  /// <summary>
  /// Blocks or restores input by toggling hit testing on the outer SwapChainPanel, so everything
  /// inside it stops receiving pointer input while a modal is open.
  /// </summary>
  protected virtual void ChangeStateForModal(bool inModalMode)
	{
		if (Content != null) {
			Content.IsHitTestVisible = !inModalMode;
		}
	}

  /// <summary>
  /// Sets the owner of the window by IntPtr.
  /// </summary>
  /// <param name="ownerHandle"></param>
  /// <param name="centerOnOwner"></param>
  /// <param name="centerX"></param>
  /// <param name="centerY"></param>
  public void SetOwner(IntPtr ownerHandle, bool centerOnOwner = true, int centerX = 0, int centerY = 0) {
	  // A zero handle is ignored entirely: no owner is set and no move happens.
	  if (ownerHandle != IntPtr.Zero) {
		  this.Owner = ownerHandle;
		  if (centerOnOwner) {
			  // Places this window's center on the given point; with center (1000, 600) and a 400
			  // by 300 window, the top-left becomes (800, 450).
			  this.Move(new global::Windows.Graphics.PointInt32(centerX - (this.Size.Width / 2), centerY - (this.Size.Height / 2)));
		  }
	  }
  }

  #region Direct2D Support

  /// <summary>
  /// Per-window swap chain created by SetWindowBackgroundTransparent and released in AfterClosed.
  /// </summary>
  private IDXGISwapChain1 _pDXGISwapChain1;

  public GlobalStructures.HRESULT CreateDeviceContext() {
	  HRESULT hr = HRESULT.S_OK;

	  // The device is static, so after the first successful creation every window reuses it and
	  // later calls return S_OK at once.
	  if (_pDXGIDevice != null) {
		  // No need to create the context
		  return hr;
	  }

	  // This flag adds support for surfaces with a different color channel ordering
	  // than the API default. It is required for compatibility with Direct2D.
	  uint creationFlags = (uint)D3D11_CREATE_DEVICE_FLAG.D3D11_CREATE_DEVICE_BGRA_SUPPORT;

	  // This array defines the set of DirectX hardware feature levels this app will support.
	  // Note the ordering should be preserved.
	  // Don't forget to declare your application's minimum required feature level in its
	  // description.  All applications are assumed to support 9.1 unless otherwise stated.
	  int[] featureLevels = {
	  (int)DXGI.DXGITools.D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_11_1,
	  (int)DXGI.DXGITools.D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_11_0,
	  (int)DXGI.DXGITools.D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_10_1,
	  (int)DXGI.DXGITools.D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_10_0,
	  (int)DXGI.DXGITools.D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_9_3,
	  (int)DXGI.DXGITools.D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_9_2,
	  (int)DXGI.DXGITools.D3D_FEATURE_LEVEL.D3D_FEATURE_LEVEL_9_1,
	};

	  // Create the Direct3D 11 API device object and a corresponding context.
	  hr = Direct2D.D2DTools.D3D11CreateDevice(
		null,
		  DXGI.DXGITools.D3D_DRIVER_TYPE.D3D_DRIVER_TYPE_HARDWARE,
		  IntPtr.Zero,
		  creationFlags,
		  featureLevels,
		  (uint)featureLevels.Length,
		  (uint)D3D11_SDK_VERSION.D3D11_SDK_VERSION,
		  out m_pD3D11DevicePtr,
		  out DXGI.DXGITools.D3D_FEATURE_LEVEL _,
		  out Direct2D.ID3D11DeviceContext unused);
	  // On success the immediate context is not used and is released straight away; only the
	  // device is wrapped for DXGI.
	  if (hr == HRESULT.S_OK) {
		  GlobalTools.SafeRelease(ref unused);
		  _pDXGIDevice = Marshal.GetObjectForIUnknown(m_pD3D11DevicePtr) as IDXGIDevice1;
	  }
	  return hr;
  }

  /// <summary>
  /// Requires CreateDeviceContext to have succeeded, since it uses the shared device; a zero hWnd
  /// chooses a composition swap chain, and any other value chooses a swap chain bound to that
  /// window.
  /// </summary>
  private HRESULT CreateSwapChain(IntPtr hWnd) {
	  HRESULT hr = HRESULT.S_OK;
	  // A 1 by 1 buffer is enough here because nothing is drawn into it; it exists so the panel
	  // has a transparent surface to present.
	  var swapChainDesc = new DXGI_SWAP_CHAIN_DESC1() {
		  Width = 1,
		  Height = 1,
		  Format = DXGI_FORMAT.DXGI_FORMAT_B8G8R8A8_UNORM,
		  Stereo = false,
		  SampleDesc = new() {
			  Count = 1,
			  Quality = 0,
		  },
		  BufferUsage = DXGI_USAGE.DXGI_USAGE_RENDER_TARGET_OUTPUT,
		  BufferCount = 2, /* Use double buffering to minimize latency*/
		  Scaling = hWnd == IntPtr.Zero ? DXGI_SCALING.DXGI_SCALING_STRETCH : DXGI_SCALING.DXGI_SCALING_NONE,
		  SwapEffect = DXGI_SWAP_EFFECT.DXGI_SWAP_EFFECT_FLIP_SEQUENTIAL,
		  Flags = 0
	  };

	  // The factory is reached through the device's adapter so the swap chain is created by the
	  // same DXGI factory that owns the device.
	  hr = _pDXGIDevice.GetAdapter(out IDXGIAdapter adapter);
	  if (hr == HRESULT.S_OK) {
		  Guid factoryGuid = typeof(IDXGIFactory2).GUID;
		  hr = adapter.GetParent(ref factoryGuid, out nint swapChainFactoryPtr);
		  if (hr == HRESULT.S_OK) {
			  IDXGIFactory2 dxgiFactory = Marshal.GetObjectForIUnknown(swapChainFactoryPtr) as IDXGIFactory2;
			  if (hWnd != IntPtr.Zero)
				  hr = dxgiFactory.CreateSwapChainForHwnd(m_pD3D11DevicePtr, hWnd, ref swapChainDesc, IntPtr.Zero, null, out _pDXGISwapChain1);
			  else
				  hr = dxgiFactory.CreateSwapChainForComposition(m_pD3D11DevicePtr, ref swapChainDesc, null, out _pDXGISwapChain1);

			  hr = _pDXGIDevice.SetMaximumFrameLatency(1);

			  // The factory wrapper and the raw pointer from GetParent are released separately, as
			  // each holds its own reference.
			  GlobalTools.SafeRelease(ref dxgiFactory);
			  Marshal.Release(swapChainFactoryPtr);
		  }
		  GlobalTools.SafeRelease(ref adapter);
	  }
	  return hr;
  }

  /// <summary>
  /// Static fields: shared by every WindowBase and never released by AfterClosed.
  /// </summary>
  private static IntPtr m_pD3D11DevicePtr = IntPtr.Zero;
  private static IDXGIDevice1 _pDXGIDevice = null;
  #endregion

  #region Coding Resources

  private bool SetWindowResizeMode(ResizeMode mode) {
	  try {
		  // The minimize box, maximize box and thick frame bits are cleared first, so each mode
		  // starts from none of them; any mode other than the two handled keeps all three cleared.
		  var winStyle = (User32.WindowStyles)User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_STYLE);
		  winStyle &= ~(
		  User32.WindowStyles.WS_MINIMIZEBOX | User32.WindowStyles.WS_MAXIMIZEBOX | User32.WindowStyles.WS_THICKFRAME);
		  switch (mode) {
			  case ResizeMode.CanMinimize:
				  winStyle |= User32.WindowStyles.WS_MINIMIZEBOX;
				  break;
			  case ResizeMode.CanResize:
				  winStyle |= User32.WindowStyles.WS_MINIMIZEBOX | User32.WindowStyles.WS_MAXIMIZEBOX | User32.WindowStyles.WS_THICKFRAME;
				  break;
		  }
		  // Any exception from reading or writing the style makes the method return false, so
		  // ResizeMode keeps its previous cached value.
		  User32.SetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_STYLE, (int)winStyle);

		  return true;
	  } catch {
	  }
	  return false;
  }

  private bool SetWindowsStyle(WindowStyle value) {
	  try {
		  // Both style words are read before either is written, so each case can combine bits from
		  // both.
		  var winStyleEx = (User32.WindowStylesEx)User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE);
		  var winStyle = (User32.WindowStyles)User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_STYLE);
		  // Caption, border, client edge and tool-window bits are cleared up front, so switching
		  // styles never leaves bits from the previous style behind.
		  winStyle &= ~(User32.WindowStyles.WS_CAPTION | User32.WindowStyles.WS_BORDER);	// Turn off both bits
		  winStyleEx &= ~(User32.WindowStylesEx.WS_EX_CLIENTEDGE | User32.WindowStylesEx.WS_EX_TOOLWINDOW);
		  switch (value) {
			  case WindowStyle.None:
				  winStyle &= ~(User32.WindowStyles.WS_CAPTION | User32.WindowStyles.WS_BORDER);
				  break;
			  case WindowStyle.SingleBorderWindow:
				  winStyle |= User32.WindowStyles.WS_CAPTION | User32.WindowStyles.WS_BORDER;
				  break;
			  case WindowStyle.ThreeDBorderWindow:
				  winStyle |= User32.WindowStyles.WS_CAPTION | User32.WindowStyles.WS_BORDER;
				  winStyleEx |= User32.WindowStylesEx.WS_EX_CLIENTEDGE;
				  break;
			  case WindowStyle.ToolWindow:
				  winStyle |= User32.WindowStyles.WS_CAPTION | User32.WindowStyles.WS_BORDER;
				  winStyleEx |= User32.WindowStylesEx.WS_EX_TOOLWINDOW;
				  break;
		  }
		  User32.SetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_STYLE, (int)winStyle);
		  User32.SetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE, (int)winStyleEx);
		  return true;
	  } catch { }
	  return false;
  }

  private bool ChangeWindowState(WindowState value) {
	  // While the background is being made transparent, every request is reported as done so the
	  // property records it without touching the presenter.
	  if (_inSetWindowBackgroundTransparent)
	  {
		  return true;
	  }
	  try {
		  switch (value) {
			  case WindowState.Restored:
			  case WindowState.Minimized:
			  case WindowState.Maximized:
				  // Minimize, maximize and restore exist only on the overlapped presenter, so
				  // full-screen and compact-overlay are swapped back first; the cast below relies
				  // on this.
				  if (AppWindow.Presenter.Kind != AppWindowPresenterKind.Default && AppWindow.Presenter.Kind != AppWindowPresenterKind.Overlapped) {
					  AppWindow.SetPresenter(AppWindowPresenterKind.Overlapped);
				  }
				  OverlappedPresenter op = (OverlappedPresenter)AppWindow.Presenter;
				  switch (value) {
					  case WindowState.Minimized:
							// Minimize and maximize are called only when the presenter allows
							// them; otherwise the presenter is left as it is.
							if(op.IsMinimizable)
								op.Minimize();
						  break;
					  case WindowState.Maximized:
							if(op.IsMaximizable)
								op.Maximize();
						  break;
					  case WindowState.Restored:
					  default:
						  op.Restore();
						  break;
				  }
				  break;
			  case WindowState.FullScreen:

				  // Full screen and compact overlay are entered by switching presenter; the switch
				  // is skipped if already in that mode.
				  if (AppWindow.Presenter.Kind != AppWindowPresenterKind.FullScreen) {
					  AppWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
				  }
				  break;
			  case WindowState.Compact:
				  if (AppWindow.Presenter.Kind != AppWindowPresenterKind.CompactOverlay) {
					  AppWindow.SetPresenter(AppWindowPresenterKind.CompactOverlay);
				  }
				  break;
		  }

		  // Any exception makes the method return false, so the WindowState setter neither caches
		  // the value nor raises StateChanged.
		  return true;
	  } catch { }
	  return false;
  }

  private WindowState DetermineWindowState() {
	  // Maps the presenter kind first; only default and overlapped presenters are asked for a min,
	  // max or restored state, and anything unrecognised reads as Restored.
	  switch (this.AppWindow.Presenter.Kind) {
		  case AppWindowPresenterKind.CompactOverlay:
			  return WindowState.Compact;
		  case AppWindowPresenterKind.FullScreen:
			  return WindowState.FullScreen;
		  case AppWindowPresenterKind.Default:
		  case AppWindowPresenterKind.Overlapped:
		  default:
			  if (AppWindow.Presenter is OverlappedPresenter presenter) {
				  switch (presenter.State) {
					  case OverlappedPresenterState.Maximized:
						  return WindowState.Maximized;
					  case OverlappedPresenterState.Minimized:
						  return WindowState.Minimized;
					  case OverlappedPresenterState.Restored:
					  default:
						  return WindowState.Restored;
				  }
			  }
			  return WindowState.Restored;
	  }
  }

  private WindowStyle DetermineWindowStyle() {
	  var winStyleEx = (User32.WindowStylesEx)User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_EXSTYLE);
	  var winStyle = (User32.WindowStyles)User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_STYLE);

	  // Either the caption or the border bit counts as bordered; the client-edge bit is checked
	  // before tool-window, so a window with both reads as ThreeDBorderWindow.
	  if ((winStyle & (User32.WindowStyles.WS_CAPTION | User32.WindowStyles.WS_BORDER)) > 0) {
		  if ((winStyleEx & User32.WindowStylesEx.WS_EX_CLIENTEDGE) > 0) {
			  return WindowStyle.ThreeDBorderWindow;
		  }
		  if ((winStyleEx & User32.WindowStylesEx.WS_EX_TOOLWINDOW) > 0) {
			  return WindowStyle.ToolWindow;
		  }
		  return WindowStyle.SingleBorderWindow;
	  }
	  return WindowStyle.None;
  }

  private ResizeMode DetermineResizeMode() {
	  var winStyle = (User32.WindowStyles)User32.GetWindowLong(WindowHandle, User32.WindowLongFlags.GWL_STYLE);
	  // Any of the thick frame, minimize box or maximize box bits reads as CanResize.
	  if ((winStyle &(User32.WindowStyles.WS_THICKFRAME | User32.WindowStyles.WS_MINIMIZEBOX | User32.WindowStyles.WS_MAXIMIZEBOX)) > 0) {
		  return ResizeMode.CanResize;
	  }
	  if ((winStyle & User32.WindowStyles.WS_MINIMIZEBOX) > 0) {
		  return ResizeMode.CanMinimize;
	  }
	  return ResizeMode.NoResize;
  }

  /// <summary>
  /// COM interface of the XAML SwapChainPanel that accepts a DXGI swap chain;
  /// SetWindowBackgroundTransparent gets it through WinRT's As cast on _basePanel.
  /// </summary>
  [ComImport]
  [Guid("63aad0b8-7c24-40ff-85a8-640d944cc325")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ISwapChainPanelNative {
	  [PreserveSig]
	  Vanara.PInvoke.HRESULT SetSwapChain(IDXGISwapChain swapChain);
  }

  #endregion

  #region Windows message handling
  private unsafe void WindowMessageReceived(object sender, WindowMessageEventArgs e) {
	  // 0x24 is WM_GETMINMAXINFO, whose LParam points to the MINMAXINFO structure the system uses
	  // to bound tracking sizes during a resize.
	  if (e.Message.MessageId == 0x24)  // Window Message Id
	  {
		  Vanara.PInvoke.User32.MINMAXINFO* mmi = (Vanara.PInvoke.User32.MINMAXINFO*)e.Message.LParam;

		  // The limits are stored in device-independent units and scaled by the window's DPI here,
		  // so the same MinWidth covers the same visual size on every monitor.
		  var dpi = Vanara.PInvoke.User32.GetDpiForWindow(WindowHandle);

		  // The system's own minimum is kept if it is larger; for example, MinWidth 136 at 144 DPI
		  // gives 136 × 1.5 = 204 pixels.
		  mmi->minTrackSize.cx = (int)Math.Max(MinWidth * (dpi / 96f), mmi->minTrackSize.cx);
		  mmi->minTrackSize.cy = (int)Math.Max(MinHeight * (dpi / 96f), mmi->minTrackSize.cy);

		  if (!double.IsNaN(MaxWidth) && MaxWidth > 0) {
			  // The maximum is never allowed below the minimum; with MaxWidth 100 and MinWidth
			  // 136, 136 is scaled and used, and the system maximum still wins if it is smaller.
			  mmi->maxTrackSize.cx = (int)Math.Min(Math.Max(MaxWidth, MinWidth) * (dpi / 96f), mmi->maxTrackSize.cx);
		  }
		  if (!double.IsNaN(MaxHeight) && MaxHeight > 0) {
			  mmi->maxTrackSize.cy = (int)Math.Min(Math.Max(MaxHeight, MinHeight) * (dpi / 96f), mmi->maxTrackSize.cy);
		  }
	  }
  }
  #endregion

  #region WindowBase Private Methods

  /// <summary>
  /// Thread-safe methods to perform window operations.
  /// These actions are pushed to the UI dispatch queue and use TryActions
  /// </summary>
  public void RunOnUI(Action action) {
	  // On the UI thread the action runs at once and its exceptions reach the caller; from other
	  // threads it is queued wrapped in TryAction, and the call returns before it runs.
	  if (!DispatcherQueue.HasThreadAccess) {
		  DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () => {
			  DispatcherUtils.TryAction(action);
		  });
	  } else {
		  action.Invoke();
	  }
  }

  /// <summary>
  /// Use this to push a high priority event to the UI dispatch queue
  /// </summary>
  /// <param name="action"></param>
  public void RunOnUIHigh(Action action) {
	  if (!DispatcherQueue.HasThreadAccess) {
		  DispatcherQueue.TryEnqueue(DispatcherQueuePriority.High, () => {
			  DispatcherUtils.TryAction(action);
		  });
	  } else {
		  action.Invoke();
	  }
  }

  /// <summary>
  /// Use this to push a low priority event to the UI dispatch queue
  /// </summary>
  /// <param name="action"></param>
  public void RunOnUILow(Action action) {
	  if (!DispatcherQueue.HasThreadAccess) {
		  DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => {
			  DispatcherUtils.TryAction(action);
		  });
	  } else {
		  action.Invoke();
	  }
  }

  public Task RunOnUIAsync(Action action) {
	  // Always queues, even from the UI thread; the task completes after the wrapped action has
	  // run at normal priority.
	  return DispatcherQueue.EnqueueAsync(() => {
		  DispatcherUtils.TryAction(action);
	  }, DispatcherQueuePriority.Normal);
  }

  /// <summary>
  /// Helper method to force normal priority event onto UI dispatch queue
  /// </summary>
  /// <param name="action"></param>
  public void ForceOnUI(Action action) {
	  // Unlike RunOnUI, this queues even when already on the UI thread, so the action runs after
	  // the current work finishes.
	  DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () => {
		  DispatcherUtils.TryAction(action);
	  });
  }

  /// <summary>
  /// Helper method to force low priority event onto UI dispatch queue
  /// </summary>
  public void ForceOnUILow(Action action) {
	  // The constructor relies on this to apply the application theme only after construction has
	  // finished.
	  DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => {
		  DispatcherUtils.TryAction(action);
	  });
  }

  /// <summary>
  /// Used to resize the window to specified coordinates and sizes (in pixels).
  /// For this version of Windows, this routine resizes windows twice in order
  /// to guarantee accurate results when spanning multiple screens that have
  /// different screen scaling factors. It first moves in resizes gets called, so
  /// the window is smallest during the move (in case it were to get bigger and
  /// fall off of the screen). Then it resizes twice. The first resize may not have
  /// the desired size if it moves the window on to a new screen when in one of the
  /// sizing events. We always wind up on the correct screen and get the size right
  /// on the second resize.
  /// </summary>
  /// <param name="x"></param>
  /// <param name="y"></param>
  /// <param name="width"></param>
  /// <param name="height"></param>
  public void MoveAndResizeMultipleScreens(double x, double y, double width, double height) {
	  // Both calls use the same arguments, so the second one corrects any size the first got wrong
	  // while crossing monitors.
	  this.MoveAndResize(x, y, width, height);
	  this.MoveAndResize(x, y, width, height);
  }
  #endregion
}
