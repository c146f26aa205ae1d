/*
 * Shows a user control full-window inside a non-light-dismiss Popup and reports the control's
 * result to a callback when the popup closes. The constructor chain sizes the host to the window,
 * creates the Popup and, for IGenericPagePopup content, gives the control the Popup so it can
 * close itself. Show attaches this host as the Popup child and opens it. Closing reads EndResult
 * and passes it to the async callback if given, otherwise to the sync one. While loaded, the host
 * follows window size changes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace SeltaVo.View.EM.General;

public sealed partial class GenericPagePopup
{
    private Action<object> _closeAction;
    /// <summary>
    /// Default is 0.6 when no opacity constructor argument is given.
    /// </summary>
    public static readonly DependencyProperty CtrlOpacityProperty = DependencyProperty.Register(nameof(CtrlOpacity), typeof(double), typeof(GenericPagePopup), new PropertyMetadata(0.6));
    public GenericPagePopup()
    {
        InitializeComponent();
        Width = App.Window.Bounds.Width;
        Height = App.Window.Bounds.Height;
        CtrlPopup = new Popup
        {
            XamlRoot = App.XamlRoot,
            IsLightDismissEnabled = false
        };

        CtrlPopup.Closed += CtrlPopup_Closed;
        this.Loaded += GenericPagePopup_Loaded;
        this.Unloaded += GenericPagePopup_Unloaded;
    }


    /// <summary>
    /// Content that implements IGenericPagePopup receives the Popup handle, which is how it can
    /// close the popup and set the EndResult read on close.
    /// </summary>
    public GenericPagePopup(UserControl ctrl):this()
    {
        if (ctrl is IGenericPagePopup)
        {
            (ctrl as IGenericPagePopup).PopupHandle = CtrlPopup;
        }
        ContentPresenter.Content = ctrl;
    }

    public GenericPagePopup(UserControl ctrl, Action<object> closeAction, Func<object, Task> asyncCloseAction = null) : this(ctrl)
    {
        _closeAction = closeAction;
        _asyncCloseAction = asyncCloseAction;
    }

    private Func<object, Task> _asyncCloseAction;

    public GenericPagePopup(UserControl ctrl, Action<object> closeAction, Func<object, Task> asyncCloseAction, double opacity) : this(ctrl, closeAction, asyncCloseAction)
    {
        CtrlOpacity = opacity;
    }

    public Popup CtrlPopup { get; private set; }

    public void Show(bool headMargin = false)
    {
        // Without content nothing is attached or opened.
        if (ContentPresenter.Content is null) return;

        if (headMargin)
        {
            // With headMargin the border starts below the system title bar, leaving the title bar
            // uncovered.
            var titlebarHeight = View.Utility.ViewUtils.GetSystemTitleBarHeight(true);
            MainBorder.Margin = new Thickness(0,titlebarHeight,0,0);
        }
            
        CtrlPopup.Child = this;
        CtrlPopup.IsOpen = true;
    }

    public void Hide()
    {
        CtrlPopup.IsOpen = false;
    }

    /// <summary>
    /// Runs once per instance because it unsubscribes itself. Content that does not implement
    /// IGenericPagePopup yields a null result. When both callbacks are set, only the async one is
    /// called.
    /// </summary>
    private async void CtrlPopup_Closed(object sender, object e)
    {
        var result = ContentPresenter.Content is IGenericPagePopup ? (ContentPresenter.Content as IGenericPagePopup).EndResult : null;

        CtrlPopup.Closed -= CtrlPopup_Closed;
        CtrlPopup.IsOpen = false;
        if (_asyncCloseAction != null)
            await _asyncCloseAction(result);
        else
            _closeAction?.Invoke(result);
    }

    public double CtrlOpacity
    {
        get => (double)GetValue(CtrlOpacityProperty);
        set => SetValue(CtrlOpacityProperty, value);
    }

    private void GenericPagePopup_Loaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding keeps repeated Loaded events from stacking duplicate SizeChanged
        // handlers.
        App.Window.SizeChanged -= Current_SizeChanged;
        App.Window.SizeChanged += Current_SizeChanged;
    }

    private void GenericPagePopup_Unloaded(object sender, RoutedEventArgs e)
    {
        App.Window.SizeChanged -= Current_SizeChanged;
        this.Loaded -= GenericPagePopup_Loaded;
        this.Unloaded -= GenericPagePopup_Unloaded;
    }

    private void Current_SizeChanged(object sender, WindowSizeChangedEventArgs args)
    {
        Width = App.Window.Bounds.Width;
        Height = App.Window.Bounds.Height;
    }
}
