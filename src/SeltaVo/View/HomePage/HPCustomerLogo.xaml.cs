/*
 * Home-page widget that shows a customer logo. The control creates its own HPDataCustomerLogo,
 * passing a reference to itself, and binds that object as its DataContext. Through IHomePageWidget
 * it returns that object as its view model and uses itself as both its tile and its section UI.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using SeltaVo.Service;
using SeltaVo.ViewModel.HomePage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

// The User Control item template is documented at https://go.microsoft.com/fwlink/?LinkId=234236

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPCustomerLogo : UserControl, IHomePageWidget
    {
        private HPDataCustomerLogo _hpData;
        public HPCustomerLogo()
        {            
            _hpData = new HPDataCustomerLogo(this);
            this.InitializeComponent();
            this.DataContext = _hpData;
        }
        #region IHomePageWidget implementation
        public string Identifier
        {
            // Uses the runtime type name, so the identifier is "HPCustomerLogo".
            get { return this.GetType().Name; }
        }
        public IHomePageVM RelatedVM
        {
            get { return this._hpData; }
        }
        /// <summary>
        /// The tile and the section are the same control instance.
        /// </summary>
        public UserControl TileUI
        {
            get { return this; }
        }
        public UserControl SectionUI
        {
            get { return this; }
        }
        public Microsoft.UI.Xaml.Controls.AppBar SectionBottomAppBar
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
  
        public void AddNavigationParameter(INavigationService service)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
