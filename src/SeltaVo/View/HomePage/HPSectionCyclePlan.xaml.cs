/*
 * Builds a cycle plan section for the home page and exposes it to the home page host through
 * IHomePageWidget. The constructor creates an HPDataCyclePlan view model that points back to this
 * control, creates a companion zoom tile control, and makes the view model the data context. The
 * host reads the identifier, view model, tile and section controls, and can store a bottom app bar
 * here. A hyperlink click asks IGoOnlineService to open the "cycle_plan__v" object whose Id comes
 * from the view model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.Service;
using CommonServiceLocator;
using Tortenex.CrmDesktop.ValroNor;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPSectionCyclePlan : UserControl, IHomePageWidget
    {
        private HPDataCyclePlan _hpData;
        private HPZoomTileCyclePlan _hpTile;
        private Microsoft.UI.Xaml.Controls.AppBar _bottomAppBar;

        public HPSectionCyclePlan()
        {
            _hpData = new HPDataCyclePlan();
            // The view model gets its widget back-reference before the XAML is loaded.
            _hpData.HomePageWidget = this;

            _hpTile = new HPZoomTileCyclePlan();

            InitializeComponent();
            // Set after InitializeComponent, so the XAML bindings resolve against _hpData.
            DataContext = _hpData;
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            // The constructor sets DataContext to the section's HPDataCyclePlan; with any other
            // context the click does nothing.
            var dc = DataContext as HPDataCyclePlan;
            if (dc == null)
            {
                return;
            }

            var goOnlineService = ServiceLocator.Current.GetInstance<IGoOnlineService>();
            // The service is looked up on each click rather than kept in a field.
            goOnlineService.GoOnline("cycle_plan__v", dc.Id);
        }

        #region IHomePageWidget

        public string Identifier
        {
            get
            {
                return GetType().Name; // Guarantees class name is consistent with identifer for homepage session serial/deserialize
            }
        }

        public IHomePageVM RelatedVM
        {
            get
            {
                return _hpData;
            }
        }

        public UserControl TileUI
        {
            get
            {
                return _hpTile;
            }
        }

        public UserControl SectionUI
        {
            get
            {
                return this;
            }
        }

        public void AddNavigationParameter(INavigationService service)
        {
            // HPDataCyclePlan doesn't require special navigation parameters
        }

        /// <summary>
        /// Holds whatever the host last assigned; it stays null until something sets it.
        /// </summary>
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

        #endregion
    }
}
