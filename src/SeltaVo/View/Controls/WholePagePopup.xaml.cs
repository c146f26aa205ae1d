using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;

// Name of the file has to match class name
namespace SeltaVo.View.Controls;

/// <summary>
/// A generic reusable window class to support arbitrary UI contents in popup
/// (forked from Universal Layer: Tortenex.CrmDesktop.Universal.Controls.WholePagePopup)
/// </summary>
public sealed partial class WholePagePopup : Microsoft.UI.Xaml.Controls.UserControl
{
    private const double defaultOpacity = 0.7;

    private Microsoft.UI.Xaml.Controls.Primitives.Popup _popup;
    private UserControl _content;
    private Action<object> _processDataAction = null;
    private double _shadowOpacity;

    /// <summary>
    /// The content supplies its own UserControl and is given a close action; processDataAction
    /// receives the result data only when the content closes with OK.
    /// </summary>
    public WholePagePopup(IWholePagePopupContentControl contentCtrl, Action<Object> processDataAction, double opacity)
    {
        _shadowOpacity = opacity;
        // DataContext is this control itself so the shadow grids can bind their Opacity to
        // ShadowOpacity.
        this.DataContext = this;
        this.InitializeComponent();

        // XAML loaded here, fetching for children widgets to config right now.
        // Widgets from ContentDialog are automatically loaded and had been referenced after InitializeComponent,
        // but since Popup instance had been initialized at InitializeComponent time,
        // parent window widgets were not loaded yet hence we need to config at Popup_Loaded event instead
        Width = App.Window.Bounds.Width;
        Height = App.Window.Bounds.Height;

        // fetch all elements inside XAML and clear and re-add the existing control loaded in XAML
        ContentMainGrid.Children.Clear();

        _content = contentCtrl.ContentUserControl();
        // With null content nothing is added, and Open and Close then do nothing.
        if (_content != null)
        {
            Microsoft.UI.Xaml.Controls.Grid.SetColumn(_content, 0);
            Microsoft.UI.Xaml.Controls.Grid.SetRow(_content, 0);
            ContentMainGrid.Children.Add(_content);
        }

        _processDataAction = processDataAction;
        contentCtrl.SetPopupCloseAction(CloseOperation);

        // Light dismiss is off, so the popup closes only through Close or the content's close
        // action.
        _popup = new Microsoft.UI.Xaml.Controls.Primitives.Popup() {
            XamlRoot = App.XamlRoot,
            IsLightDismissEnabled = false,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalOffset = 0,
            HorizontalOffset = 0
        };
        _popup.Loaded += Popup_Loaded;
        // The popup is made here but opened only by Open.
        _popup.Child = this;
    }

    private void Popup_Loaded(object sender, RoutedEventArgs e)
    {
        LeftRightWidth();
    }
    public WholePagePopup(IWholePagePopupContentControl contentCtrl, Action<Object> processDataAction)
        : this(contentCtrl, processDataAction, defaultOpacity)
    {
    }
    public void Open()
    {
        if (_content != null)
        {
            _popup.IsOpen = true;
        }
    }

    public void Close()
    {
        if (_content != null)
        {
            _popup.IsOpen = false;
        }
    }

    public bool IsOpening()
    {
        return _popup.IsOpen;
    }

    public double ShadowOpacity => _shadowOpacity;

    private double LeftRightWidth()
    {
        // Half the leftover width, e.g. a 1200-wide window and 800-wide content give 200 on each
        // side.
        return (App.Window.Bounds.Width - _content.ActualWidth) / 2;
    }

    private void CloseOperation(bool okClose, object data)
    {
        // The popup closes first; the data is passed on only on an OK close with non-null data and
        // a handler present.
        Close();
        if (okClose && data != null && _processDataAction != null)
        {
            _processDataAction(data);
        }
    }
}
