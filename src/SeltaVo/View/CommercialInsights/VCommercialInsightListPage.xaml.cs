/*
 * Shows the list of commercial insights. On arrival, it checks that metadata describes
 * commercial_insight__v and runs the page initializer. It then makes the returned view model the
 * data context and builds a related list into listContainer from a Review-state page
 * configuration. Leaving the page calls Cleanup on the list built last, if any.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.Service.InitializationHelpers;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.CommercialInsights;

namespace SeltaVo.View.CommercialInsights
{
    public sealed partial class CommercialInsightListPage : Page
    {
        /// <summary>
        /// Resolved from the service locator when the page is constructed and used by both
        /// navigation and list building.
        /// </summary>
        IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Stays null until BuildListView gets as far as creating a list, hence the
        /// null-conditional call on navigation away.
        /// </summary>
        TortenexRelatedList _relatedList = null;

        public CommercialInsightListPage()
        {
            InitializeComponent();
        }
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if(_metadataProvider.GetDescribeObjectResult("commercial_insight__v",null) == null)
            {
                // Don't init when not configured
                return;
            }

            CommercialInsightListPageInitializer commercialInsightListPageInitializer = new CommercialInsightListPageInitializer();
            // The result is cast with as, so a result of any other type counts as null and the
            // page is left without a data context.
            CommercialInsightListPageResult result = await commercialInsightListPageInitializer.NavigateToPage(e.SourcePageType, e.Parameter) as CommercialInsightListPageResult;
            if (result == null) return;

            // DataContext must be set first, because BuildListView reads it back as
            // VMCommercialInsightListPage and returns early otherwise.
            this.DataContext = result.VM;
            BuildListView();
        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            
            _relatedList?.Cleanup();
        }
        void BuildListView()
        {
            var vm = this.DataContext as VMCommercialInsightListPage;
            if (vm == null) return;

            string objectTypeId = _metadataProvider.GetDefaultObjectTypeId("commercial_insight__v", true);

            // A null configuration returns before _relatedList is assigned, leaving the container
            // empty.
            DescribePageConfigBase page = DescribePageBuilder.CreatePageConfig("commercial_insight__v", objectTypeId, eObjectState.Review);
            if (page == null)
            {
                return;
            }

            DescribeCommercialInsightsRelatedList relatedListDescr = new DescribeCommercialInsightsRelatedList(page);
            relatedListDescr.InitializeRelatedlistFromMetadata(null);
            _relatedList = TortenexRelatedList.CreateInstance(relatedListDescr, vm, page.CreateTortenexPage(null));
            // The built content is added only when its root is a Grid; any other element type is
            // dropped.
            var content = _relatedList.buildFullRelatedList(true) as Grid;
            if (content != null)
            {
                listContainer.Children.Add(content);
            }
        }
    }
}
