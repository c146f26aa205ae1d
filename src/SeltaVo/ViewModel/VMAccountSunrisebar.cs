/*
 * Exposes the toolbar commands for an account as RelayCommand properties, each built on first read
 * and kept in a backing field. When a command runs, it resolves INavigationService from the
 * service locator and navigates to one screen with a view model for AccountId. Some screens get
 * that view model from IViewModelBuilder using the object name "account__v", with or without the
 * account's record type. Others construct their view model directly, passing along the OrderReport
 * that arrives as the command parameter. AccountId is the only state the commands share, and they
 * read it when they execute, not when they are created.
 */
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Constants;
using SeltaVo.Logging;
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
using SeltaVo.Service;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Metadata;
using SeltaVo.View.AccountDetail;
using SeltaVo.ViewModel.KOL;
using SeltaVo.ViewModel.PhysicianDetail;
using SeltaVo.ViewModel.ProductRating;
using SeltaVo.ViewModel.Account.KOLProfile;
using SeltaVo.ViewModel.Account.Overview;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Toolbar commands for an account; every navigation uses AccountId, which must be set before
    /// any command runs.
    /// </summary>
    public class VMAccountSunrisebar : IAccountSunrisebar
    {
        /// <summary>
        /// Each backing field stays null until its property is first read; after that the property
        /// returns the stored instance.
        /// </summary>
        RelayCommand _commandview_hierarchy__v;
        RelayCommand<OrderReport> _Commandkolprofile__v;
        RelayCommand _commandview_account_detail__v;
        RelayCommand _CommandSphereOfInfluence_vod;
        RelayCommand _CommandViewTimeline;
        RelayCommand<OrderReport> _commandcustom_reports__v;
        RelayCommand _commandratings__v;
        RelayCommand _commandmultichannel_calendar__v;
        RelayCommand<OrderReport>  _commandviewaccountprofileoverride__v;
        RelayCommand _commandStakeholderNavigator;

        /// <summary>
        /// Commands are created lazily and cached so that bindings see the same instance on each
        /// read.
        /// </summary>
        public RelayCommand Commandview_hierarchy__v => _commandview_hierarchy__v ?? (_commandview_hierarchy__v = new RelayCommand(ViewHierarchy));
        /// <summary>
        /// Protected virtual, so a subclass can send the hierarchy command elsewhere; the builder
        /// gets only the id and "account__v", with no record type.
        /// </summary>
        protected virtual void ViewHierarchy()
        {
            // The service locator is resolved on each call instead of being held in a field.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(nameof(ScreenKey.AccountHierarchy), CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(AccountId, "account__v"));
        }

        /// <summary>
        /// The OrderReport comes from the binding's command parameter and is handed unchanged to
        /// VMKOLProfile together with AccountId.
        /// </summary>
        public RelayCommand<OrderReport> Commandkolprofile__v => _Commandkolprofile__v ?? (_Commandkolprofile__v = new RelayCommand<OrderReport>(ViewKOLProfile));
        private void ViewKOLProfile(OrderReport report)
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(nameof(ScreenKey.KOLProfile), new VMKOLProfile(AccountId, report));
        }

        /// <summary>
        /// Uses the same builder call as the hierarchy command but opens the master-detail section
        /// page.
        /// </summary>
        public RelayCommand Commandview_account_detail__v => _commandview_account_detail__v ?? (_commandview_account_detail__v = new RelayCommand(ViewAccountDetail));
        private void ViewAccountDetail()
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(nameof(ScreenKey.MasterDetailSectionPage), CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(AccountId, "account__v"));
        }

        /// <summary>
        /// AccountUtils.getRecordTypeId is looked up again on every run, so a record type that
        /// changes after binding is picked up.
        /// </summary>
        public RelayCommand Commandsphereofinfluence__v => _CommandSphereOfInfluence_vod ?? (_CommandSphereOfInfluence_vod = new RelayCommand(ViewSOI));
        private void ViewSOI()
        {
            // Sphere of influence, ratings and calendar pass the account's record type so the
            // builder can pick the view model that fits it.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(nameof(ScreenKey.SOI), CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(AccountId, "account__v", AccountUtils.getRecordTypeId(AccountId)));
        }

        /// <summary>
        /// The timeline bypasses the view model builder and constructs VMAccountOverview straight
        /// from AccountId, with no record type.
        /// </summary>
        public RelayCommand Commandview_timeline__v => _CommandViewTimeline ?? (_CommandViewTimeline = new RelayCommand(ViewTimeline));
        private void ViewTimeline()
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(nameof(ScreenKey.TimelinePage), new VMAccountOverview(AccountId));
        }

        public RelayCommand<OrderReport> Commandcustom_reports__v => _commandcustom_reports__v ?? (_commandcustom_reports__v = new RelayCommand<OrderReport>(ViewAccountCustomReports));
        /// <summary>
        /// The report parameter is passed into VMAccountXPage next to AccountId.
        /// </summary>
        private void ViewAccountCustomReports(OrderReport report)
        {
            // This screen is addressed by page type, unlike the others, which use screen keys.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(typeof(AccountCustomReports), new Account.VMAccountXPage(AccountId, report));
        }

        public RelayCommand Commandratings__v => _commandratings__v ?? (_commandratings__v = new RelayCommand(ViewRatings));
        /// <summary>
        /// Virtual like the hierarchy and calendar commands, so a subclass can replace the ratings
        /// target while keeping the cached command.
        /// </summary>
        protected virtual void ViewRatings()
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(nameof(ScreenKey.ProductRatings), CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(AccountId, "account__v", AccountUtils.getRecordTypeId(AccountId)));
        }

        public RelayCommand Commandmultichannel_calendar__v => _commandmultichannel_calendar__v ?? (_commandmultichannel_calendar__v = new RelayCommand(ViewMultiChannelCalendar));
        /// <summary>
        /// Overridable in the same way; the default builds the view model with the record type.
        /// </summary>
        protected virtual void ViewMultiChannelCalendar()
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(nameof(ScreenKey.MultiChannelCalendar), CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(AccountId, "account__v", AccountUtils.getRecordTypeId(AccountId)));
        }

        /// <summary>
        /// Cached like the other commands, unlike the stakeholder navigator below, which is rebuilt
        /// on each read.
        /// </summary>
        public RelayCommand<OrderReport> Commandviewaccountprofileoverride__v => _commandviewaccountprofileoverride__v ?? (_commandviewaccountprofileoverride__v = new RelayCommand<OrderReport>(ViewAccountProfileOverride));

        // Stakeholder Navigator
        public RelayCommand CommandStakeholderNavigator => _commandStakeholderNavigator = new RelayCommand(() => {
            // Unlike the other commands, this property builds a new command on every read and
            // never reads the cached field.
            VMBase vs = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(AccountId, "account__v", AccountUtils.getRecordTypeId(AccountId));
            // The flag makes the stakeholder navigator reload its data instead of reusing earlier
            // state.
            vs.Parameters["ForceReloadSN"] = true;
            // Parameters is set on the built view model before navigation, so the target screen
            // sees the flag when it receives the view model.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(nameof(ScreenKey.VStakeholderNavigator), vs);
        });

        /// <summary>
        /// Passes the report and AccountId to VMMyInsightsCustomAccountProfile instead of going
        /// through the builder.
        /// </summary>
        private void ViewAccountProfileOverride(OrderReport report)
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(nameof(ScreenKey.MyInsightsCustomAccountProfile), new Account.VMMyInsightsCustomAccountProfile(AccountId, report));
        }

        /// <summary>
        /// A plain auto-property with no change notification. Because the commands read it only
        /// when they run, setting it after the commands are bound redirects them without rebuilding
        /// them.
        /// </summary>
        public string AccountId
        {
            get;set;
        }
    }
}
