/*
 * Hosts the presenter's view of a running presentation, bound to an IVMPresenterWindow, and
 * forwards a limited set of navigation keys to the slideshow's navigation controls. The
 * constructor wires the view model and chooses full screen with a fixed size for a single screen,
 * or a maximized, resizable window otherwise. It also subscribes to two view-model properties
 * whose changes show or hide a media-library browser and load a ClmPlayerPage into a frame.
 * Activation toggles a low-level keyboard hook and informs the view model. Closing asks the view
 * model for permission and, once closed, detaches handlers and clears _vm and _naviControls so
 * later callbacks return early.
 */
using ClmPlayer.Interfaces;
using ClmPlayer.ViewModel;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.DisplayFunctions;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Wrappers;
using WinUIEx;
using WindowState = Tortenex.CrmDesktop.Views.Windows.WindowState;
using Microsoft.UI.Xaml.Controls;
using ReactiveUI;
using System.Reactive.Disposables;
using ClmPlayer.Utils;
using Tortenex.CrmDesktop.Views.Interfaces;
using CommonServiceLocator;
using System.Reactive.Linq;

namespace ClmPlayer.View.Windows;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1513*:.*Use 'ObjectDisposedException'", Justification = "The use of ObjectDisposedException prevents close. It must be bypassed by setting e.Cancel = False.")]
public partial class PresenterWindow : WindowBase, IHostWindow
{
    private IVMPresenterWindow _vm;
    private IPresentModeNavigationControls _naviControls;
    private UserControl _mediaLibraryControl;
    /// <summary>
    /// Holds the Rx subscriptions made in the constructor; CleanupRxDisposables disposes them and
    /// sets the list to null, after which AddRxDisposable can no longer be used.
    /// </summary>
    private List<IDisposable> _rxDisposables = new();
        
    /// <summary>
    /// Id of the presentation last opened from the find view, used to put focus back on that item
    /// in the media library when its player closes.
    /// </summary>
    private string _lastOpenFindPresentationId;
        
    public PresenterWindow(IVMPresenterWindow vmPresenterWindow) : base(ElementTheme.Dark)
    {
        this.InitializeComponent();

        this.AppWindow.Closing += Window_Closing;
        // Gives the mirror control's view model a way back to this window through
        // IHostWindow.GetWindowBase.
        vmPresenterWindow.MirrorClmContentControlVM.HostWindow = this;
        this.MainGrid.DataContext = vmPresenterWindow;
        this.Title = vmPresenterWindow.WindowTitleLabel;
        this._vm = vmPresenterWindow;
        // If any link in this chain is null the field stays null, and MainGrid_OnKeyDown then
        // ignores all keys.
        this._naviControls = vmPresenterWindow?.MirrorClmContentControlVM?.SlideshowMirrorSource?.ClmPlayerVM?.NaviControls;

        this.ResizeMode = this._vm.PresenterView.IsSingleScreen
            ? Tortenex.CrmDesktop.Views.Windows.ResizeMode.NoResize
            : Tortenex.CrmDesktop.Views.Windows.ResizeMode.CanResize;
        var style = Win32Wrapper.GetWindowLong(this.WindowHandle, Win32Wrapper.GwlStyle);
        style &= ~0x80000; // removes the system menu and the caption buttons
        Win32Wrapper.SetWindowLong(this.WindowHandle, Win32Wrapper.GwlStyle, (uint)style);

        this.WindowState = this._vm.PresenterView.IsSingleScreen ? WindowState.FullScreen : WindowState.Maximized;

        this.SetIcon("VaultLogo.ico");

        // WhenAnyValue emits the current value on subscription, so both handlers run once here;
        // ObserveOn moves later notifications onto the UI thread before they touch controls.
        AddRxDisposable(_vm.WhenAnyValue(x => x.IsFindPresentationOpen).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
        {
            OnFindPresentationOpenChanged();
        }));
        AddRxDisposable(_vm.WhenAnyValue(x => x.FindPresentationClmPlayerVM).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
        {
            OnFindPresentationClmPlayerVMChanged();
        }));

        InitEditLabelControl();
    }

    #region IHostWindow
    public Tortenex.CrmDesktop.Views.Windows.WindowBase GetWindowBase()
    {
        return this;
    }
    #endregion

    #region WindowBase
    private void Window_Closing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (_vm != null)
        {
            // A false result from BeforeWindowClosing cancels the close; once AfterClosed has
            // cleared _vm, closing is never cancelled.
            args.Cancel = !_vm.BeforeWindowClosing();
        }
    }

    protected override void AfterClosed()
    {
        base.AfterClosed();
        
        LowLevelKeyboardHookHelper.StopHandlingWindowKey();
        this._vm?.OnPresenterWindowClose();

        if (AppWindow != null)
        {
            this.AppWindow.Closing -= Window_Closing;
        }
        this.Activated -= Window_Activated;
        this.MainGrid.KeyDown -= MainGrid_OnKeyDown;

            
            
        // With these cleared, the find-presentation handlers return early and the key handler
        // ignores input if they fire after closing.
        this._vm = null;
        this._naviControls = null;
    }
    private void Window_Activated(object sender, WindowActivatedEventArgs args)
    {
        // Any state other than Deactivated starts the hook, so it runs only while this window is
        // active.
        if (args.WindowActivationState != WindowActivationState.Deactivated)
        {
            LowLevelKeyboardHookHelper.StartHandlingWindowKey();
            this._vm?.OnPresenterWindowActivated();
        }
        else
        {
            LowLevelKeyboardHookHelper.StopHandlingWindowKey();
            this._vm?.OnPresenterWindowDeactivated();
        }
    }      
    #endregion
        
    private void MainGrid_OnKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Only the Exit, PreviousSlide and NextSlide actions are permitted here; any other key
        // falls through unhandled.
        if ((this._naviControls != null) && this._naviControls.ProcessNaviKey(e.Key, Keyboard.GetModifierKeys(), new[] { Actions.Exit, Actions.PreviousSlide, Actions.NextSlide }))
            e.Handled = true;
    }
        
    #region Find Presentation
    private void OnFindPresentationOpenChanged()
    {
        if (this._vm == null)
            return;

        if (this._vm.IsFindPresentationOpen)
        {
            if (this._vm.FindPresentationMediaLibraryRootVM != null)
            {
                // Created lazily and reused while it stays loaded; DataContext is reassigned on
                // every open so the control shows the current root view model.
                if (this._mediaLibraryControl == null)
                {
                    this._mediaLibraryControl = ServiceLocator.Current.GetInstance<IUserControlFactory>().CreateMediaLibraryControlInstance();
                    this._mediaLibraryControl.Loaded += FindPresentationMediaLibraryControl_Loaded;
                    this._mediaLibraryControl.Unloaded += FindPresentationMediaLibraryControl_OnUnloaded;
                }
                this._mediaLibraryControl.DataContext = this._vm.FindPresentationMediaLibraryRootVM;

                this.FindPresentationMediaLibraryContent.Content = this._mediaLibraryControl;
            }
        }
        else
        {
            // Clearing the content unloads the control, and its Unloaded handler drops the
            // reference, so the next open builds a new instance.
            this.FindPresentationMediaLibraryContent.Content = null;
        }
    }

    private void OnFindPresentationClmPlayerVMChanged()
    {
        if (this._vm == null)
            return;

        // Empties the frame's back stack so the new player page starts a fresh history; the
        // Navigated handler ignores these Back navigations because it acts only on New.
        while (this.FindPresentationClmPlayerFrame.CanGoBack)
        {
            this.FindPresentationClmPlayerFrame.GoBack();
        }
        if (this._vm.FindPresentationClmPlayerVM != null)
        {
            this._lastOpenFindPresentationId = this._vm.FindPresentationClmPlayerVM.Pres.Id;
            this.FindPresentationClmPlayerFrame.Navigate(typeof(ClmPlayerPage), this._vm.FindPresentationClmPlayerVM);
        }
        else
        {
            this.FindPresentationClmPlayerFrame.Content = null;
            // With the player gone, focus returns to the library entry of the last opened
            // presentation.
            FindPresentationMediaLibrarySetFocus();
        }
    }

    private void FindPresentationMediaLibrarySetFocus()
    {
        // Also called from the control's Loaded handler; a control that does not implement
        // IFocusableElement is skipped.
        ForceOnUILow(() => {
            (this._mediaLibraryControl as IFocusableElement)?.SetFocus(this._lastOpenFindPresentationId);
        });
    }
        
    private void FindPresentationMediaLibraryControl_Loaded(object sender, RoutedEventArgs e)
    {
        FindPresentationMediaLibrarySetFocus();
    }

    private void FindPresentationMediaLibraryControl_OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (this._mediaLibraryControl != null)
        {
            this._mediaLibraryControl.Loaded -= FindPresentationMediaLibraryControl_Loaded;
            this._mediaLibraryControl.Unloaded -= FindPresentationMediaLibraryControl_OnUnloaded;
            this._mediaLibraryControl = null;
        }
    }
        
    private void FindPresentationClmPlayerFrame_Navigated(object sender, NavigationEventArgs e)
    {
        if (e.NavigationMode == NavigationMode.New)
        {
            if (e.Content is ClmPlayerPage page)
            {
                // Focus moves to the slides only after a fresh navigation to a ClmPlayerPage,
                // queued through ForceOnUILow.
                ForceOnUILow(() => page?.FocusSlides());
            }
        }
    }
        
    #endregion

    private void InitEditLabelControl()
    {
        this.EditLabelControlContent.Content = ServiceLocator.Current.GetInstance<IUserControlFactory>().CreateEditLabelControlInstance();
    }

    #region Rx Disposable
    protected void AddRxDisposable(IDisposable disposable)
    {
        this._rxDisposables.Add(disposable);
    }

    protected void CleanupRxDisposables()
    {
        // Must run at most once: afterwards the list is null, and both this method and
        // AddRxDisposable would throw NullReferenceException.
        this._rxDisposables.ForEach(x =>
        {
            x.Dispose();
            x = null;
        });
        this._rxDisposables.Clear();
        this._rxDisposables = null;
    }
    #endregion
}
