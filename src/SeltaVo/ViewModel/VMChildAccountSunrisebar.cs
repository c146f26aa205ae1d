/*
 * Supplies the command set of the account sunrise bar for a child account record. The constructor
 * keeps the child account view model, takes its Model as MChildAccount and resolves the navigation
 * service. Three commands are created lazily on first access and navigate from that state. Every
 * other command property is get-only with no assignment here, so it is null.
 */
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Constants;
using SeltaVo.Logging;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Service;
using Windows.UI.Popups;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.Account.History;
using SeltaVo.View;
using SeltaVo.JaltedexView;
using SeltaVo.Model;
using SeltaVo.Localization;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Navigation;
using SeltaVo.Metadata;
using SeltaVo.View.AccountDetail;
using SeltaVo.ViewModel.ProductRating;

namespace SeltaVo.ViewModel
{
    public class VMChildAccountSunrisebar : IAccountSunrisebar
    {
        INavigationService _navigationService;
        VMChildAccount _vmChildAccount;

        public VMChildAccountSunrisebar(VMChildAccount vmChildAccount)
        {
            _vmChildAccount = vmChildAccount;
            Model = vmChildAccount.Model as MChildAccount; 
            _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();
        }

        RelayCommand _commandView_Hierarchy_vod;
        public RelayCommand Commandview_hierarchy__v => _commandView_Hierarchy_vod
            ?? (_commandView_Hierarchy_vod = new RelayCommand(ViewHierarchy));
        /// <summary>
        /// Builds a new view model for this child account through IViewModelBuilder, from its id,
        /// the object name child_account__v and its object type, and opens the account hierarchy
        /// screen with it.
        /// </summary>
        private void ViewHierarchy()
        {
            _navigationService.Navigate(nameof(ScreenKey.AccountHierarchy), CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(Model.id, "child_account__v", Model.object_type__v));
        }


        RelayCommand _commandview_account_detail__v;
        public RelayCommand Commandview_account_detail__v => _commandview_account_detail__v
            ?? (_commandview_account_detail__v = new RelayCommand(ViewChildAccountDetail));
        /// <summary>
        /// Same view model construction as ViewHierarchy, but opens the master-detail section page.
        /// </summary>
        private void ViewChildAccountDetail()
        {
            _navigationService.Navigate(nameof(ScreenKey.MasterDetailSectionPage), CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(Model.id, "child_account__v", Model.object_type__v));
        }

        RelayCommand _commandratings__v;
        public RelayCommand Commandratings__v => _commandratings__v
            ?? (_commandratings__v = new RelayCommand(ViewProductRatings));
        /// <summary>
        /// Passes the existing child account view model rather than a newly built one.
        /// </summary>
        private void ViewProductRatings()
        {
            _navigationService.Navigate(typeof(ProductRatings), _vmChildAccount);
        }

        public RelayCommand<OrderReport> Commandkolprofile__v { get; }

        //No action
        public RelayCommand Commandsphereofinfluence__v { get; }

        //No action
        public RelayCommand Commandview_timeline__v { get; }

        //No action
        public RelayCommand<OrderReport> Commandcustom_reports__v { get; }

        //No action
        public RelayCommand Commandmultichannel_calendar__v { get; }

        // Stakeholder Navigator
        public RelayCommand CommandStakeholderNavigator { get; }

        //No action
        public RelayCommand<OrderReport> Commandviewaccountprofileoverride__v { get; }
        /// <summary>
        /// Not assigned anywhere in this class.
        /// </summary>
        public string AccountId { get; set; }

        /// <summary>
        /// Null if the given view model's Model is not an MChildAccount, since it is cast with as.
        /// The navigation commands read its id and object type.
        /// </summary>
        public MChildAccount Model { get; private set; }
    }
}
