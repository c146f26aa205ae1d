/*
 * Hosts the configurable medical insight list as a page. On forward navigation it asks
 * MedicalInsConfigurableListPageInitializer for the view model and makes it the DataContext. When
 * metadata describes medical_insight__v, it builds a MedicalInsightsRelatedList from the object's
 * default type in Edit state and adds the full list Grid to medicalInsightListGrid. Back
 * navigation rebuilds nothing, and leaving the page calls Cleanup on the list.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System;
using SeltaVo.DataModel;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.View.Align;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Align;
using SeltaVo.ViewModel.MedicalInsights;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Service;
using SeltaVo.Service.InitializationHelpers;
using CommonServiceLocator;

using System.Runtime.CompilerServices;
using WinRT;
// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SeltaVo.View.MedicalInsights
{
    public sealed partial class MedicalInsightsConfigurableListPage : Page
    {
        // Using the view model created to manage data binding in the UI
        VMMedicalInsightsConfigurableList _vm;
        INavigationService _navigationService;
        MedicalInsConfigurableListPageResult  _medicalInsConfigurableListPageResult;
        DescribeMedicalInsightsRelatedListControl describeMedicalInsightsControl;
        TortenexRelatedList _relatedList;


        /// <summary>
        /// Resolved through the service locator when the page is constructed; both the describe
        /// check in OnNavigatedTo and BuildListView read metadata through it.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public MedicalInsightsConfigurableListPage()
        {
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Back navigation skips initialization and leaves the existing DataContext and
            // controls as they are.
            if (e.NavigationMode != NavigationMode.Back)
            {
                MedicalInsConfigurableListPageInitializer pageInitializer = new MedicalInsConfigurableListPageInitializer();

                BaseInitializationResult pageInitializerResult = await pageInitializer.NavigateToPage(e.SourcePageType, e.Parameter);
                _medicalInsConfigurableListPageResult = pageInitializerResult as MedicalInsConfigurableListPageResult;

                // Each early return here leaves the list area empty: there is no initializer
                // result, no view model, or no describe result for medical_insight__v.
                if (_medicalInsConfigurableListPageResult == null)
                    return;

                DataContext = _vm = _medicalInsConfigurableListPageResult.VMMedicalInsConfigurableList;

                if (_vm == null)
                    return;

                //If the medical insight object has no describe result, return.
                if (_metadataProvider.GetDescribeObjectResult("medical_insight__v", null) == null)
                {
                    return;
                }



                BuildListView();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (_relatedList != null)
            {
                _relatedList.Cleanup();
            }
        }

        /// <summary>
        /// The page config comes from the default object type of medical_insight__v in Edit state,
        /// and the describe control's related list is initialized from metadata before the list
        /// itself is created.
        /// </summary>
        public void BuildListView()
        {
            string medInsightObjectTypeId = _metadataProvider.GetDefaultObjectTypeId("medical_insight__v", true);
            DescribePageConfigBase pageConfig = DescribePageBuilder.CreatePageConfig("medical_insight__v", medInsightObjectTypeId, eObjectState.Edit);

            describeMedicalInsightsControl = new DescribeMedicalInsightsRelatedListControl(pageConfig);
            describeMedicalInsightsControl.InitializeRelatedlistFromMetadata(null);

            if (DataContext == null || DataContext as VMMedicalInsightsConfigurableList == null)
                return;

            // The list is created over the view model from the initializer result, with a
            // TortenexPage built from the same page config. It is kept in _relatedList so that
            // OnNavigatedFrom can clean it up.
            _relatedList = TortenexRelatedList.CreateInstance(describeMedicalInsightsControl, _medicalInsConfigurableListPageResult.VMMedicalInsConfigurableList, pageConfig.CreateTortenexPage(null)) as MedicalInsightsRelatedList;
           
            // The full-list element is added to the page only when it is a Grid.
            if (_relatedList.buildFullRelatedList(true) is Grid rlFull && rlFull != null)
            {
                medicalInsightListGrid.Children.Add(rlFull);
            }
        }
    }
}
