#pragma warning disable 1591

namespace SeltaVo.View {
    
    
    /// <summary>
    /// KOLProfile
    /// </summary>
    public sealed partial class KOLProfile : global::Microsoft.UI.Xaml.Controls.Page, global::Tortenex.CrmDesktop.ValroNor.IModalPage {
        
        private global::SeltaVo.ViewModel.Account.KOLProfile.VMKOLProfile _vm;
        
        private global::SeltaVo.Service.InitializationHelpers.KOLProfileResult _KOLProfileResult;
        
        public KOLProfile() {
            this.InitializeComponent();
        }
        protected override async void OnNavigatedTo(global::Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            if (e.NavigationMode == Microsoft.UI.Xaml.Navigation.NavigationMode.Back)
            {
                return; 
            }
            var initializer = new SeltaVo.Service.InitializationHelpers.KOLProfileInitializer();
            var result = await initializer.NavigateToPage(e.SourcePageType, e.Parameter);
            _KOLProfileResult = result as SeltaVo.Service.InitializationHelpers.KOLProfileResult;
            if(_KOLProfileResult == null)
            {
                return;
			}
            _vm = _KOLProfileResult.VMKOLProfile;
            _vm.OpenKOLSectionDetailsAction += OnOpenKOLSectionDetailsAction;
            DataContext = _vm;
            AddTitlebar();
            AddSunrisebar();

            if (_vm.IsUsingHTML)
            {
                if (_vm.KolPage != null)
                {
                    _vm.VMKOLXPage.Init(_vm.KolPage);
                }
                else
                {
                    _vm.VMKOLXPage.ErrorMessage = Localization.XPagesMessageManager.PageMisconfiguredMessage;
                }

                this.XPageHost.Init(_vm.VMKOLXPage);
            }
        }

        void OnOpenKOLSectionDetailsAction()
        {
            FindName("KOLSectionDetails");
        }

        void AddSunrisebar()
        {
            var sunrisebar = View.Utility.SunrisebarUtils.GetSunrisebar(View.Utility.CachedSunrisebarType.AccountDetail,  _vm.Account?.object_type__v, _vm.Account?.id, _vm.Account?.kol_cda__v);
            sunrisebar?.AddSunrisebar(_vm, mainGrid, 1);

            var kolReport = _vm.KolPage?.HTMLReport;

            if (kolReport != null)
            {
                sunrisebar?.SelectHeaderByName(kolReport.name__v);
            }
            else
            {
                sunrisebar?.SelectHeaderByIndex(0);
            }
        }

        void RemoveSunrisebar()
        {            
            var sunrisebar = View.Utility.SunrisebarUtils.GetSunrisebar(View.Utility.CachedSunrisebarType.AccountDetail, _vm.Account?.object_type__v, _vm.Account?.id, _vm.Account?.kol_cda__v);
            sunrisebar?.RemoveSunrisebar(mainGrid);
        }

		void AddTitlebar()
		{
            var titleBar = SeltaVo.View.Utility.TitlebarUtils.GetTitlebar(View.Utility.CachedTitlebarType.AccountDetail, _vm.Account?.id);
            if (titleBar == null)
            {
                return;
            }
            titleBar.Margin = new Microsoft.UI.Xaml.Thickness(16, 16, 16, 0);
            titleBar.AddTitlebar(_vm, mainGrid, 0);            
        }

        void RemoveTitlebar()
        {
            var titleBar = SeltaVo.View.Utility.TitlebarUtils.GetTitlebar(View.Utility.CachedTitlebarType.AccountDetail, _vm.Account?.id);
            titleBar?.RemoveTitlebar(this.mainGrid);
        }
        
        protected override void OnNavigatingFrom(global::Microsoft.UI.Xaml.Navigation.NavigatingCancelEventArgs e)
        {

            var focused = Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement() as Microsoft.UI.Xaml.FrameworkElement;
			if (focused is Microsoft.UI.Xaml.Controls.HyperlinkButton && focused.DataContext is SeltaVo.ViewModel.Account.Overview.VMActivityDetails && _vm != null)
			{
				_vm.SelectedActivity = focused.DataContext as SeltaVo.ViewModel.Account.Overview.VMActivityDetails;
				_vm.SetTimelineActivityScrollPos = true;
				_vm.AllowCleanUp = false;
                _vm.OpenKOLSectionDetailsAction -= OnOpenKOLSectionDetailsAction;
            }

            if(_vm != null && _vm.IsUsingHTML)
            {                
                var kolReport = _vm.VMKOLXPage.Report?.HTMLReport;
                if (kolReport != null)
                {                    
                    Utils.HTMLReportsUtils.LogMyInsightsReportSummary(kolReport);
                }
            }
            
            base.OnNavigatingFrom(e);
            if (_vm != null)
            {
                RemoveTitlebar();
                RemoveSunrisebar();
            }
        }
    }
}

#pragma warning restore 1591
