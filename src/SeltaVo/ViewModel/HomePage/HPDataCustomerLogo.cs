/*
 * Supplies the home page's customer logo section. The constructor stores the widget and reads the
 * logo image path once, and the section reports data only when that path is non-empty. Its section
 * width is zero, and BackName returns the previous page's name rather than the current one's.
 */
using Metadata;
using Microsoft.UI.Xaml;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Utils;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.HomePage
{
    public class HPDataCustomerLogo : TortenexObservableObject, IHomePageVM
    {
        public HPDataCustomerLogo(IHomePageWidget homePageWidget)
        {
            HomePageWidget = homePageWidget;
            CustomerLogoPath = UserContentUtils.GetImagePathHomePage();
        }

        #region IHomePageVM

        public IHomePageWidget HomePageWidget { get; set; }

        public double SectionWidth => 0;

        public bool IsAnyData => string.IsNullOrEmpty(CustomerLogoPath) == false;
        
        public string CustomerLogoPath { get; }

        public string BackName => (ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService).GetPreviousPageName();

        // for split home page usage
        public string LabelTitle => string.Empty;
        #endregion
    }
}
