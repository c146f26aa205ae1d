/*
 * Shows auto-sync status as a home page section and tile. The constructor takes the HPDataAutoSync
 * view model from the service locator, refreshes its status and links it back to this widget. Any
 * later notification from another widget refreshes that status again.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using SeltaVo.Service;
using SeltaVo.ViewModel.HomePage;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPSectionSyncStat : IHomePageWidgetWithNotification
    {
        private HPDataAutoSync _hpData;

        private HPTileAutoSync _hpTile;

        private readonly List<IHomePageWidgetWithNotification> _widgetsSupportNotification = new List<IHomePageWidgetWithNotification>();

        public HPSectionSyncStat()
        {
            // The view model comes from the locator rather than being constructed here, and its
            // status is refreshed before the XAML loads.
            _hpData = ServiceLocator.Current.GetInstance<HPDataAutoSync>();
            _hpData.RefreshStatus();
            _hpData.HomePageWidget = this;

            _hpTile = new HPTileAutoSync();
            InitializeComponent();
        }

        #region IHomePageWidget Members

        public String Identifier => GetType().Name;
        public IHomePageVM RelatedVM => _hpData;
        public Microsoft.UI.Xaml.Controls.UserControl TileUI => _hpTile;
        public Microsoft.UI.Xaml.Controls.UserControl SectionUI => this;
        public void AddNavigationParameter(INavigationService service)
        {
        }
        private Microsoft.UI.Xaml.Controls.AppBar _bottomAppBar;
        public Microsoft.UI.Xaml.Controls.AppBar SectionBottomAppBar
        {
            get => _bottomAppBar;
            set => _bottomAppBar = value;
        }

        #endregion

        #region IHomePageWidgetWithNotification Members

        /// <summary>
        /// A null argument keeps the previously stored list. A non-null list replaces the stored
        /// contents in full, duplicates included.
        /// </summary>
        public void WidgetsWithNotification(List<IHomePageWidgetWithNotification> allWidgetsThatSupportNotification)
        {
            if (allWidgetsThatSupportNotification != null)
            {
                _widgetsSupportNotification.Clear();
                _widgetsSupportNotification.AddRange(allWidgetsThatSupportNotification);
            }
        }

        /// <summary>
        /// The caller and both parameters are ignored, so every notification triggers the same
        /// refresh.
        /// </summary>
        public void BeingNotifiedAction(String callerIdentifier, Object param1, Object param2)
        {
            if (_hpData != null)
            {
                _hpData.RefreshStatus();
            }
        }

        #endregion
    }
}
