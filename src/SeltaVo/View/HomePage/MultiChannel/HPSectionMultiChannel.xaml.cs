/*
 * Puts the multi-channel section on the home page and picks the item template for each entry in
 * it. The control builds its own HPDataMultiChannel, points it back at itself and wraps it in an
 * HPZoomTileMultiChannel. It then exposes the data, tile and itself through the IHomePageWidget
 * members. The selector class checks an HPMCDataHolder's data slots in a fixed order and returns
 * the template for the first one that is set.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using SeltaVo.ViewModel.HomePage;
using SeltaVo.Service;

namespace SeltaVo.View.HomePage.MultiChannel
{
    public sealed partial class HPSectionMultiChannel : UserControl, IHomePageWidget
    {
        private HPDataMultiChannel _hpData;
        private HPZoomTileMultiChannel _hpTile;
        private Microsoft.UI.Xaml.Controls.AppBar _bottomAppBar;

        public HPSectionMultiChannel()
        {
            this.InitializeComponent();

            _hpData = new HPDataMultiChannel();
            // The back-reference is required: AddNavigationParameter reads the section identifier
            // through _hpData.HomePageWidget, not from this directly.
            _hpData.HomePageWidget = this;
            _hpTile = new HPZoomTileMultiChannel(_hpData);
        }

        #region IHomePageWidget

        public String Identifier
        {
            // The runtime type name "HPSectionMultiChannel" is the identifier, so renaming the
            // class changes the value sent as a navigation parameter.
            get { return this.GetType().Name; }
        }

        public IHomePageVM RelatedVM 
        {
            get { return _hpData; }
        }

        public UserControl TileUI
        {
            get { return _hpTile; }
        }

        public UserControl SectionUI
        {
            get { return this; }
        }

        public void AddNavigationParameter(INavigationService service)
        {
            // A null service is ignored; otherwise the section identifier is stored under the
            // HomePageUtils.NavigateToHomePageSection key.
            if (service != null)
            {
                service.AddParameter(HomePageUtils.NavigateToHomePageSection, _hpData.HomePageWidget.Identifier);
            }
        }

        public Microsoft.UI.Xaml.Controls.AppBar SectionBottomAppBar
        {
            get { return _bottomAppBar; }
            // The control neither creates nor reads this app bar itself; it only holds whatever
            // the caller assigns.
            set { _bottomAppBar = value; }
        }

        #endregion
    }

    /// <summary>
    /// This class allows to select different(Unsubscribe/Bounce/Opened/Engage/CustomMC/Rejected) template for "Multi-Channel" section
    /// </summary>
    public class MultiChannelTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BounceAETemplate { get; set; } //Bounce AE
        public DataTemplate UnsubscribeAETemplate { get; set; } //Unsubscribe AE
        public DataTemplate OpenedAETemplate { get; set; } //Opened AE
        public DataTemplate RejectedAETemplate { get; set; } //Rejected Email AE
        public DataTemplate EngageMCTemplate { get; set; } //Multi-Channel AE
        public DataTemplate CustomMCTemplate { get; set; } //Multi-Channel Custom

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (item is HPMCDataHolder)
            {
                HPMCDataHolder data = item as HPMCDataHolder;
                // Order decides ties: a holder with both DataForBounce and DataForOpened set gets
                // BounceAETemplate, because Bounce is checked first.
                if (data.DataForUnsubscribe != null)
                    return UnsubscribeAETemplate;
                else if (data.DataForBounce != null)
                    return BounceAETemplate;
                else if (data.DataForOpened != null)
                    return OpenedAETemplate;
                else if (data.DataForEngage != null)
                    return EngageMCTemplate;
                else if (data.DataForCustom != null) 
                    return CustomMCTemplate;
                else if (data.DataForRejectedEmail != null)
                    return RejectedAETemplate;
            }
            // Reached for any item that is not an HPMCDataHolder, or for a holder whose six data
            // slots are all null.
            return null;
        }
    }
}
