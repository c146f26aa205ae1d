/*
 * Builds a suggestions section for the home page and exposes it to the home page host through
 * IHomePageWidget. The constructor creates an HPDataSuggestions view model with a back-reference
 * to this control, plus a zoom tile control, and then binds the view model as the data context.
 * When the host navigates, the section adds its own identifier as a navigation parameter so the
 * home page can return to it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.Service;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPSectionSuggestions : UserControl, IHomePageWidget
    {
        HPDataSuggestions _hpData;
        HPZoomTileSuggestions _hpTile;
        private Microsoft.UI.Xaml.Controls.AppBar _bottomAppBarx;

        public HPSectionSuggestions()
        {
            _hpData = new HPDataSuggestions();
            _hpData.HomePageWidget = this;

            _hpTile = new HPZoomTileSuggestions();

            InitializeComponent();
            // Runs after InitializeComponent; it only assigns DataContext.
            InitList();
        }

        private void InitList()
        {
            DataContext = _hpData;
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

        /// <summary>
        /// The identifier comes through the view model's back-reference, which the constructor set
        /// to this control, so it equals this type's name; a null service adds nothing.
        /// </summary>
        public void AddNavigationParameter(INavigationService service)
        {
            if (service != null)
            {
                service.AddParameter(HomePageUtils.NavigateToHomePageSection, _hpData.HomePageWidget.Identifier);
            }
        }

        /// <summary>
        /// Stays null until the host assigns an app bar.
        /// </summary>
        public Microsoft.UI.Xaml.Controls.AppBar SectionBottomAppBar
        {
            get
            {
                return _bottomAppBarx;
            }
            set
            {
                _bottomAppBarx = value;
            }
        }

        #endregion
    }
}
