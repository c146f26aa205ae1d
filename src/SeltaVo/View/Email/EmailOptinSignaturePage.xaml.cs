/*
 * Hosts an OptInSignature control as a modal page: the control arrives as the navigation parameter
 * and is added to MainGrid. When the page is left, the control's SuccessInfoBar is attached under
 * the key "OptInSignature" to the state returned by the navigation service's Peek, so that state
 * can receive it. GetTitle reads the page title from the control's VMOptInSignature data context.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Service;
using SeltaVo.View.Controls.Email;
using SeltaVo.ViewModel.Email;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using System.Text.Json;


namespace SeltaVo.View.Email
{
    public sealed partial class EmailOptinSignaturePage : Page, IModalPage
    {
        /// <summary>
        /// Set only when navigation passed an OptInSignature; otherwise it stays null, which
        /// OnNavigatedFrom allows for with ?.
        /// </summary>
        OptInSignature ctrl;
        public EmailOptinSignaturePage()
        {
            this.InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            var content = e.Parameter as OptInSignature;
            if (content != null)
            {
                MainGrid.Children.Add(content);
                ctrl = content;
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            var ns = ServiceLocator.Current.GetInstance<INavigationService>();
            var state = ns.Peek();
            if (state != default)
            {
                if (ctrl?.SuccessInfoBar != default)
                {
                    state.AddParameter("OptInSignature", ctrl.SuccessInfoBar);
                }
            }
        }

        public string GetTitle(object parameter)
        {
            string title = string.Empty;
            // This local shadows the field, so the title comes only from the parameter and does
            // not need OnNavigatedTo to have run first; any other parameter, DataContext or a null
            // title yields an empty string.
            var ctrl = parameter as OptInSignature;
            if (ctrl != null)
            {
                if (ctrl.DataContext is VMOptInSignature optVM)
                {
                    title = optVM.OptInPageTitle ?? string.Empty;
                }
            }
            return title;

        }
    }
}
