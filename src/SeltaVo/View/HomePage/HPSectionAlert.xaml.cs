/*
 * Code-behind for the alert home-page section, bound to the shared HPDataAlert instance and
 * registered as its widget. The first Loaded event of the zoom tile triggers the data load,
 * showing a progress ring while it runs. Icon taps toggle priority filters on the view model. The
 * section exposes the tile and itself as the widget's UIs and keeps the list of
 * notification-capable widgets.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using SeltaVo.ViewModel.HomePage;

using Microsoft.UI.Xaml;


namespace SeltaVo.View.HomePage;

public sealed partial class HPSectionAlert : IHomePageWidgetWithNotification
{
    HPDataAlert _hpData;
    HPZoomTileAlert _hpTile;
    Microsoft.UI.Xaml.Controls.AppBar _bottomAppBar;

    public HPSectionAlert()
    {
        // Every section shares this one instance, so each new section replaces its HomePageWidget
        // back-reference.
        _hpData    = HPDataAlert.Instance;
        _hpData.HomePageWidget = this;
        _hpTile = new HPZoomTileAlert();
        _hpTile.Loaded += _hpTile_Loaded;
        InitializeComponent();
        DataContext = _hpData;
    }

    private async void _hpTile_Loaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribing first means the data loads only on the tile's first Loaded event, even if
        // the tile is loaded again later.
        _hpTile.Loaded -= _hpTile_Loaded;
        if (_hpData != null)
        {
            // The ring is shown only when the list is empty, so items that are already loaded stay
            // visible during the reload.
            if (_hpData.ListData.Count == 0)
            {
                _hpTile.StartProgressRing();
            }
            await _hpData?.LoadData();
            _hpTile.StopProgressRing();
        }
    }

    private void iconUrgent_Tapped(object sender, TappedRoutedEventArgs e)
    {
        // Each icon tap inverts the matching priority flag on the shared view model.
        _hpData.EnabledUrgent = !_hpData.EnabledUrgent;
    }

    private void iconImportant_Tapped(object sender, TappedRoutedEventArgs e)
    {
        _hpData.EnabledImportant = !_hpData.EnabledImportant;
    }

    private void iconNormal_Tapped(object sender, TappedRoutedEventArgs e)
    {
        _hpData.EnabledNormal = !_hpData.EnabledNormal;
    }

    private void iconUnassigned_Tapped(object sender, TappedRoutedEventArgs e)
    {
        _hpData.EnabledUnassigned = !_hpData.EnabledUnassigned;
    }

    #region IHomePageWidget Members

    public string Identifier => GetType().Name;

    public IHomePageVM RelatedVM{ get { return _hpData; }}
        
    public UserControl TileUI { get { return _hpTile; }}

    public UserControl SectionUI { get { return this; } }

    public void AddNavigationParameter(SeltaVo.Service.INavigationService service)
    {
    }

    #endregion

    public Microsoft.UI.Xaml.Controls.AppBar SectionBottomAppBar
    {
        get
        {       
            return _bottomAppBar;
        }
        set
        {
            _bottomAppBar = value;
        }
    }


    #region INotifiesListEdition


    public List<IHomePageWidgetWithNotification> WidgetsSupportNotification { get; private set; }

    public void WidgetsWithNotification(List<IHomePageWidgetWithNotification> allWidgetsThatSupportNotification)
    {
        // keep the list of all the widgets that support notifications.
        WidgetsSupportNotification = new();
        // A new list is built on each call, so the caller's list is not kept, and a null argument
        // leaves the list empty.
        if (allWidgetsThatSupportNotification != null)
        {
            WidgetsSupportNotification.Clear();
            WidgetsSupportNotification.AddRange(allWidgetsThatSupportNotification);
        }
    }

    public void BeingNotifiedAction(string callerIdentifier, object param1, object param2)
    {
    }

    #endregion

}
