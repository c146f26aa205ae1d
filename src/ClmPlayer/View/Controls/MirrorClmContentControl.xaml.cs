using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ClmPlayer.View.Windows;
using ClmPlayer.ViewModel;
using CommonServiceLocator;
using MelneDor.Common.Wrappers;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using ReactiveUI;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.Views.Utils;
using Tortenex.CrmDesktop.Views.Windows;
using Windows.Foundation;
using Windows.Graphics;
using Rect = Windows.Foundation.Rect;

namespace ClmPlayer.View.Controls;

/// <summary>
/// Shows the slideshow window of the view model's mirror source inside the presenter window, as a
/// live DWM thumbnail drawn over MirrorArea with the slideshow's aspect ratio. Maps points between
/// the slideshow and the mirror, shows the slideshow's cursor over the mirror (virtual cursor) and
/// opens the slideshow's popups over the mirror.
/// </summary>
public partial class MirrorClmContentControl : MirrorClmContentControlBase, IMirrorClmContentControl
{
    // DwmWin32Wrapper marks "no thumbnail held" with -1.
    private static readonly IntPtr NoThumbnail = new IntPtr(-1);
    private static readonly TimeSpan RefreshInterval = TimeSpan.FromMilliseconds(30);

    private IDwmWin32Wrapper _dwmWin32Wrapper;
    private IntPtr _thumbId = NoThumbnail;
    private IntPtr _thumbSourceHwnd;
    private Rect _lastDrawRect;
    private DispatcherQueueTimer _refreshTimer;
    private CompositeDisposable _vmDisposables;
    private VirtualCursorWindow _virtualCursorWindow;
    private bool _isSingleScreenPopupOpen;
    private bool _isHooked;

    public MirrorClmContentControl()
    {
        this.InitializeComponent();
    }

    public WindowBase HostingWindow { get; set; }

    private ISlideshowMirrorSource SlideshowMirrorSource => ViewModel?.SlideshowMirrorSource;

    #region Load / unload

    private void MirrorClmContentControl_Loaded(object sender, RoutedEventArgs e)
    {
        ViewModel ??= DataContext as IVMMirrorClmContentControl;
        if (ViewModel == null || _isHooked)
            return;

        DataContext ??= ViewModel;
        ViewModel.MirrorClmContentControl = this;
        HostingWindow ??= ViewModel.HostWindow?.GetWindowBase();
        HookMirrorEvents();
    }

    private void MirrorClmContentControl_Unloaded(object sender, RoutedEventArgs e)
    {
        UnHookMirrorEvents();
    }

    private void HookMirrorEvents()
    {
        _isHooked = true;
        _dwmWin32Wrapper ??= ServiceLocator.Current.GetInstance<IDwmWin32Wrapper>();

        MirrorArea.SizeChanged += MirrorArea_SizeChanged;
        _vmDisposables = new CompositeDisposable(
            ViewModel.WhenAnyValue(x => x.IsMirroringActive).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdateMirror()),
            ViewModel.WhenAnyValue(x => x.IsPointerOpen).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdateVirtualCursor()));

        // The slideshow window can move, resize or be minimized at any time, and the cursor moves
        // over it, so thumbnail, minimized state and virtual cursor follow on a short timer.
        _refreshTimer = DispatcherQueue.CreateTimer();
        _refreshTimer.Interval = RefreshInterval;
        _refreshTimer.Tick += RefreshTimer_Tick;
        _refreshTimer.Start();
    }

    /// <summary>
    /// Stops following the slideshow, drops the thumbnail and closes the virtual cursor. Safe to
    /// call more than once.
    /// </summary>
    public void UnHookMirrorEvents()
    {
        if (_refreshTimer != null)
        {
            _refreshTimer.Stop();
            _refreshTimer.Tick -= RefreshTimer_Tick;
            _refreshTimer = null;
        }
        MirrorArea.SizeChanged -= MirrorArea_SizeChanged;

        _vmDisposables?.Dispose();
        _vmDisposables = null;

        _dwmWin32Wrapper?.RegisterSource(false, ref _thumbId, IntPtr.Zero, IntPtr.Zero);
        _lastDrawRect = Rect.Empty;

        _virtualCursorWindow?.Close();
        _virtualCursorWindow = null;

        _isHooked = false;
    }

    private void MirrorArea_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateMirror();
    }

    private void RefreshTimer_Tick(DispatcherQueueTimer sender, object args)
    {
        if (ViewModel == null)
            return;

        nint sourceHwnd = SlideshowMirrorSource?.SlideshowWindow?.WindowHandle ?? 0;
        bool isMinimized = sourceHwnd != 0 && Win32Wrapper.IsIconic(sourceHwnd);
        if (ViewModel.IsSlideshowWindowMinimized != isMinimized)
        {
            ViewModel.IsSlideshowWindowMinimized = isMinimized;
        }

        UpdateMirror();
        UpdateVirtualCursor();
    }

    #endregion

    #region Mirror

    /// <summary>
    /// Registers the thumbnail while mirroring is active and the slideshow is not minimized (the
    /// minimized label shows then), otherwise drops it; redraws it when its place changed.
    /// </summary>
    private void UpdateMirror()
    {
        if (_dwmWin32Wrapper == null)
            return;

        WindowBase host = HostingWindow;
        nint sourceHwnd = SlideshowMirrorSource?.SlideshowWindow?.WindowHandle ?? 0;
        bool isShown = ViewModel != null && ViewModel.IsMirroringActive && !ViewModel.IsSlideshowWindowMinimized
                       && host != null && host.WindowHandle != 0 && sourceHwnd != 0;

        // A thumbnail of a replaced slideshow window is dropped before the new one is registered.
        if (!isShown || _thumbSourceHwnd != sourceHwnd)
        {
            _dwmWin32Wrapper.RegisterSource(false, ref _thumbId, IntPtr.Zero, IntPtr.Zero);
            _lastDrawRect = Rect.Empty;
        }
        if (!isShown)
            return;

        _dwmWin32Wrapper.RegisterSource(true, ref _thumbId, host.WindowHandle, sourceHwnd);
        _thumbSourceHwnd = sourceHwnd;
        if (_thumbId == NoThumbnail)
            return;

        Rect target = GetTargetScreenRect(GetSourceScreenRect());
        if (target.IsEmpty)
            return;

        // DWM places the thumbnail relative to the destination window's top-left corner.
        Rect drawRect = new Rect(target.X - host.Position.X, target.Y - host.Position.Y, target.Width, target.Height);
        if (drawRect != _lastDrawRect)
        {
            _dwmWin32Wrapper.DrawClm(_thumbId, new MelneDor.Common.Wrappers.Rect(drawRect));
            _lastDrawRect = drawRect;
        }
    }

    /// <summary>
    /// The slideshow window's client area in screen pixels; empty without a slideshow window.
    /// </summary>
    private Rect GetSourceScreenRect()
    {
        WindowBase sourceWindow = SlideshowMirrorSource?.SlideshowWindow;
        if (sourceWindow == null || sourceWindow.WindowHandle == 0 || sourceWindow.AppWindow == null)
            return Rect.Empty;

        Win32Wrapper.Win32Point origin = new();
        Win32Wrapper.ClientToScreen(sourceWindow.WindowHandle, ref origin);
        SizeInt32 clientSize = sourceWindow.AppWindow.ClientSize;
        if (clientSize.Width <= 0 || clientSize.Height <= 0)
            return Rect.Empty;

        return new Rect(origin.X, origin.Y, clientSize.Width, clientSize.Height);
    }

    /// <summary>
    /// Where the source shows inside MirrorArea, in screen pixels.
    /// </summary>
    private Rect GetTargetScreenRect(Rect source)
    {
        if (source.IsEmpty)
            return Rect.Empty;

        return MirrorPlacement.Fit(new Size(source.Width, source.Height), MirrorArea.GetScreenRect());
    }

    private static Point GetCursorScreenPos()
    {
        Win32Wrapper.Win32Point cursor = new();
        Win32Wrapper.GetCursorPos(ref cursor);
        return new Point(cursor.X, cursor.Y);
    }

    /// <summary>
    /// Maps a point of the slideshow onto the mirror. In screen coordinates both points are screen
    /// pixels; otherwise the point is in the slideshow window's client pixels and the result in the
    /// hosting window's client pixels.
    /// </summary>
    public Point ConvertSource2Target(Point ptSource, bool useScreenCoordinates = true)
    {
        Rect source = GetSourceScreenRect();
        Rect target = GetTargetScreenRect(source);

        Point ptScreen = useScreenCoordinates || source.IsEmpty ? ptSource : new Point(ptSource.X + source.X, ptSource.Y + source.Y);
        Point ptTarget = MirrorPlacement.Map(ptScreen, source, target);

        if (!useScreenCoordinates && HostingWindow != null && HostingWindow.WindowHandle != 0)
        {
            Win32Wrapper.Win32Point ptClient = new() { X = (int)Math.Round(ptTarget.X), Y = (int)Math.Round(ptTarget.Y) };
            Win32Wrapper.ScreenToClient(HostingWindow.WindowHandle, ref ptClient);
            ptTarget = new Point(ptClient.X, ptClient.Y);
        }
        return ptTarget;
    }

    /// <summary>
    /// The cursor over the mirror, mapped back onto the slideshow, in the slideshow window's client
    /// pixels.
    /// </summary>
    public Point GetSourceCursorPos()
    {
        Rect source = GetSourceScreenRect();
        Point ptSource = MirrorPlacement.Map(GetCursorScreenPos(), GetTargetScreenRect(source), source);
        return source.IsEmpty ? ptSource : new Point(ptSource.X - source.X, ptSource.Y - source.Y);
    }

    #endregion

    #region Popups and virtual cursor

    /// <summary>
    /// Opens a popup of the slideshow in the hosting window. When the cursor is on the slideshow,
    /// the popup is placed at the cursor's mirrored spot, else at the cursor.
    /// </summary>
    public void OpenPopup(Popup contextMenu)
    {
        WindowBase host = HostingWindow;
        if (contextMenu == null || host == null)
            return;

        Win32Wrapper.Win32Point? ptVirtualCursor = null;
        Point ptCursor = GetCursorScreenPos();
        if (GetSourceScreenRect().Contains(ptCursor))
        {
            Point ptTarget = ConvertSource2Target(ptCursor);
            ptVirtualCursor = new Win32Wrapper.Win32Point { X = (int)Math.Round(ptTarget.X), Y = (int)Math.Round(ptTarget.Y) };
        }

        // The popup is placed once loaded, when its child has a size to keep it on the display.
        void OnPopupLoaded(object sender, RoutedEventArgs e)
        {
            contextMenu.Loaded -= OnPopupLoaded;
            VMClmPlayer.PositionPopup(contextMenu, host, ptVirtualCursor);
        }
        contextMenu.XamlRoot = this.XamlRoot;
        contextMenu.Loaded += OnPopupLoaded;
        contextMenu.IsOpen = true;
    }

    /// <summary>
    /// Opens the window that shows the slideshow's cursor over the mirror (the thumbnail does not
    /// show the cursor); it follows the cursor while the pointer is open.
    /// </summary>
    public void OpenVirtualCursor()
    {
        _virtualCursorWindow ??= new VirtualCursorWindow();
        UpdateVirtualCursor();
    }

    /// <summary>
    /// While a popup is open on a single screen the virtual cursor is hidden.
    /// </summary>
    public void OnSingleScreenPopupOpen(bool isOpen)
    {
        _isSingleScreenPopupOpen = isOpen;
        UpdateVirtualCursor();
    }

    private void UpdateVirtualCursor()
    {
        if (_virtualCursorWindow == null)
            return;

        Point ptCursor = GetCursorScreenPos();
        bool isShown = ViewModel != null && ViewModel.IsPointerOpen && ViewModel.IsMirroringActive
                       && !ViewModel.IsSlideshowWindowMinimized && !_isSingleScreenPopupOpen
                       && GetSourceScreenRect().Contains(ptCursor);
        if (isShown)
        {
            Point ptTarget = ConvertSource2Target(ptCursor);
            _virtualCursorWindow.Move(new PointInt32((int)Math.Round(ptTarget.X), (int)Math.Round(ptTarget.Y)));
            if (!_virtualCursorWindow.IsVisible)
                _virtualCursorWindow.Show();
        }
        else if (_virtualCursorWindow.IsVisible)
        {
            _virtualCursorWindow.Hide();
        }
    }

    /// <summary>
    /// The minimized label's link: brings the slideshow back in its present-mode state.
    /// </summary>
    private void ActivateSlideshow_Click(object sender, RoutedEventArgs e)
    {
        ISlideshowMirrorSource source = SlideshowMirrorSource;
        if (source?.SlideshowWindow == null)
            return;

        source.EnsureFullscreen(!IClmWindowingLayout.IsSingleWindow);
        source.SlideshowWindow.Activate();
    }

    #endregion
}

/// <summary>
/// Geometry of the mirror: where the source shows inside the mirror area and how points map
/// between the two.
/// </summary>
internal static class MirrorPlacement
{
    /// <summary>
    /// The largest rectangle with the source's aspect ratio that fits in the area, centred in it;
    /// empty when either has no size.
    /// </summary>
    public static Rect Fit(Size source, Rect area)
    {
        if (area.IsEmpty || source.Width <= 0 || source.Height <= 0 || area.Width <= 0 || area.Height <= 0)
            return Rect.Empty;

        double scale = Math.Min(area.Width / source.Width, area.Height / source.Height);
        double width = source.Width * scale;
        double height = source.Height * scale;
        return new Rect(area.X + (area.Width - width) / 2, area.Y + (area.Height - height) / 2, width, height);
    }

    /// <summary>
    /// Maps a point from one rectangle to the same relative spot of another; the point is returned
    /// unchanged when either rectangle is empty.
    /// </summary>
    public static Point Map(Point pt, Rect from, Rect to)
    {
        if (from.IsEmpty || to.IsEmpty || from.Width <= 0 || from.Height <= 0)
            return pt;

        return new Point(to.X + (pt.X - from.X) * to.Width / from.Width,
                         to.Y + (pt.Y - from.Y) * to.Height / from.Height);
    }
}
