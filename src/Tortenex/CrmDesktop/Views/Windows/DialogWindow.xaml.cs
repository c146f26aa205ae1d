/*
 * Borderless, fixed-size dialog window that hosts a ContentDialog on a transparent surface.
 * LoadingIsComplete gates ShowContentDialog: it becomes true when MainGrid loads and false once
 * the window has closed, so a dialog is shown only after the XAML root exists. While a dialog is
 * awaited, requests to close the window are cancelled. The dialog's backdrop is made transparent,
 * its Border and Grid descendants are sized to match it, and pressing on it drags the window.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Utils;
using Windows.Graphics;
using WinUIEx;

namespace Tortenex.CrmDesktop.Views.Windows;

/// <summary>
/// DialogWindow represents the base class for dialog windows
/// These windows may contain a ContentDialog, but extra work is needed due to a known limitation of MCWV
/// 
/// To use the dialog:
///     await ShowContentDialog(contentDialog)
///     
/// </summary>
public partial class DialogWindow : WindowBase
{
    /// <summary>
    /// MainGrid_Loaded or AfterClosed sets this, whichever runs first. True lets ShowContentDialog
    /// show its dialog, and false makes it return 0 without showing anything.
    /// </summary>
    public TaskCompletionSource<bool> LoadingIsComplete { get; } = new TaskCompletionSource<bool>();

    private readonly DialogSizeCalculator _dialogSizeCalculator =
        new DialogSizeCalculator();

    private const double _defaultWidth = 400;

    private const double _defaultHeight = 230;

    /// <summary>
    /// This is false only while ShowContentDialog is running, and WindowClosing reads it to refuse
    /// close requests.
    /// </summary>
    private bool _isAllowingClose = true;

    public DialogWindow(WindowBase ownerWindow = null) : base()
    {
        InitializeComponent();
        Title = global::Tortenex.CrmDesktop.Common.Features.Universal.AppTitle;

        ResizeMode = ResizeMode.NoResize;
        SetExactSize(_defaultWidth, _defaultHeight);
        ChangePresenter(AppWindowPresenterKind.Overlapped);
        if (ownerWindow != null)
        {
            SetOwner(ownerWindow, true, true);
        }
        else
        {
            this.CenterOnScreen();
        }

        SetWindowBackgroundTransparent();
        WindowStyle = WindowStyle.None;

        // Every close request passes through WindowClosing, so the window stays open while a
        // dialog is awaited.
        AppWindow.Closing += (sender, args) => WindowClosing(args);
    }


    public void CenterOwner(WindowBase ownerWindow)
    {
        if (ownerWindow == null)
        {
            return;
        }
        // Position and Size are both in pixels. Example: owner at X 100, width 800 gives center
        // 500; this 400-wide window moves to X 300.
        var ownerCenterX = ownerWindow.Position.X + ownerWindow.Size.Width / 2;
        var ownerCenterY = ownerWindow.Position.Y + ownerWindow.Size.Height / 2;

        var windowRect = new PointInt32(
            ownerCenterX - this.Size.Width / 2,
            ownerCenterY - this.Size.Height / 2);

        this.Move(windowRect);
    }

    public void SetSize(DialogSize dialogSize)
    {
        var size = _dialogSizeCalculator.GetSize(dialogSize);
        SetExactSize(size.Width, size.Height);
    }

    /// <summary>
    /// With equal minimum, maximum and current values, the window stays at exactly this size until
    /// the next call.
    /// </summary>
    private void SetExactSize(double width, double height)
    {
        this.MaxWidth = width;
        this.MaxHeight = height;
        this.MinWidth = width;
        this.MinHeight = height;
        this.Width = width;
        this.Height = height;
    }

    protected override void AfterFirstActivation()
    {
        base.AfterFirstActivation();

        Focus();
        BringToFront();
    }

    public async Task<ContentDialogResult> ShowContentDialog(ContentDialog contentDialog)
    {
        _isAllowingClose = false;
        try
        {
            // This waits until MainGrid has loaded or the window has closed. If the window closed
            // first, the result is false and the method falls through to return 0.
            if (await LoadingIsComplete.Task)
            {
                contentDialog.PointerPressed += ContentDialog_PointerPressed;
                contentDialog.Loaded += (x, y) =>
                {
                    // set the background rectangle to transparent
                    var border = VisualTreeHelper.GetChild(VisualTreeHelper.GetParent(contentDialog), 0) as Rectangle;
                    if (border != null)
                    {
                        border.Fill = new SolidColorBrush(Colors.Transparent);
                    }

                    // set child border sizes as per contentDialog sizes
                    SetChildSize(contentDialog.Width, contentDialog.Height, contentDialog);
                };
                // Giving the dialog MainGrid's XamlRoot shows it in this window's visual tree.
                contentDialog.XamlRoot = MainGrid.XamlRoot;
                var result = await contentDialog.ShowAsync();
                contentDialog.PointerPressed -= ContentDialog_PointerPressed;
                return result;
            }
        }
        finally
        {
            // Closing is re-enabled even if ShowAsync throws or no dialog was shown.
            _isAllowingClose = true;
        }

        // A value of 0 is ContentDialogResult.None and is returned only when loading completed
        // with false.
        return 0;
    }

    private void SetChildSize(double width, double height, FrameworkElement frameworkElement)
    {
        // This recurses down the chain of first children, sizing each Border or Grid and stopping
        // at the first element of another type or at a missing child. Example: Border, then Grid,
        // then ContentPresenter sizes the Border and the Grid and stops at the ContentPresenter.
        var child = VisualTreeHelper.GetChild(frameworkElement, 0) as FrameworkElement;
        if (child != null)
        {
            if (child is Border || child is Grid)
            {
                child.Width = width;
                child.Height = height;
                SetChildSize(width, height, child);
            }
        }
    }

    private void ContentDialog_PointerPressed(object sender, PointerRoutedEventArgs args)
    {
        if (sender is FrameworkElement frameworkElement)
        {
            // The window has no title bar (WindowStyle.None), so pressing on the dialog is what
            // lets the user move it.
            DragMove(frameworkElement, args.Pointer);
        }
    }

    protected override void AfterClosed()
    {
        base.AfterClosed();
        // Releasing the wait with false means a ShowContentDialog call still awaiting MainGrid's
        // load returns 0 rather than waiting forever.
        LoadingIsComplete.TrySetResult(false);
    }


    //HACK: WinUI 3 dialogs/ pop-ups do not load on initial display of window, so this corrects the problem
    private void MainGrid_Loaded(object sender, RoutedEventArgs e)
    {
        LoadingIsComplete.TrySetResult(true);
    }

    private void WindowClosing(AppWindowClosingEventArgs args)
    {
        // Any close request, including one from the system, is refused while a dialog is showing.
        args.Cancel = !_isAllowingClose;
    }
}
