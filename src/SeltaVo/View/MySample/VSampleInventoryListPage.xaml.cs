/*
 * Hosts the list page for sample inventories. On forward navigation it asks an initializer for the
 * page result, takes its VMMySampleList as data context, builds a related-list config for the
 * sample inventory object from metadata and renders that list into the lines grid. The bottom app
 * bar is opened, made sticky and reopened whenever it starts to close, with that handler attached
 * on load and detached on unload. Each setup step returns early when its input is missing.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Service.InitializationHelpers;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.MySample;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.MySample
{
    public sealed partial class VSampleInventoryListPage : Page
    {
        private SampleInvListPageResult _sampleInvListPageResult;
        private DescribeRelatedListConfigByChildPage _relatedList;

        private readonly global::Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider =
            global::CommonServiceLocator.ServiceLocator.Current
                .GetInstance<global::Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        
        public VSampleInventoryListPage()
        {
            InitializeComponent();
        }
        

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Back navigation skips all initialization, so whatever the page already shows is left
            // as it is.
            if (e.NavigationMode == NavigationMode.Back)
                return;
            
            var initializer = new SampleInvListPageInitializer();
            _sampleInvListPageResult = await initializer.NavigateToPage(e.SourcePageType, e.Parameter) as SampleInvListPageResult;

            if (_sampleInvListPageResult == null)
                return;
            
            this.DataContext = _sampleInvListPageResult.VMSampleInvList;
            if (this.DataContext == null || !(this.DataContext is VMMySampleList))
                return;

            // Without a describe result for the object there is no metadata to build the list
            // from, so the page stays empty.
            if (_metadataProvider.GetDescribeObjectResult("sample_inventory__v", null) == null)
                return;

            // The object type id keys the related-list config, which is then filled from the
            // object's metadata before BuildListView reads it.
            var sampleInvObjectId = _metadataProvider.GetDefaultObjectTypeId("sample_inventory__v", true);
            _relatedList = new DescribeRelatedListConfigByChildPage(null, sampleInvObjectId);
            _relatedList.InitializeRelatedlistFromMetadata("sample_inventory__v");

            BuildListView();

            BottomAppBar.IsOpen = true;
            BottomAppBar.IsSticky = true;

            AddSunrisebar();
        }

        public void BuildListView()
        {
            if (this.DataContext == null || !(this.DataContext is VMMySampleList))
                return;

            var relatedList = TortenexRelatedList.CreateInstance(_relatedList, this.DataContext as VMMySampleList);

            // The cast yields null when the built list is not a StackPanel; the grid is then left
            // empty after clearing.
            var view = relatedList.buildFullRelatedList(true) as StackPanel;

            if (relatedList.View != null)
            {
                // Single selection, with selection changes routed to the related list's own
                // handler.
                relatedList.View.SelectionMode = ListViewSelectionMode.Single;
                relatedList.View.SelectionChanged += relatedList.RelatedList_SelectionChanged;
            }

            this.LinesViewGrid.Children.Clear();
            if (view != null)
                this.LinesViewGrid.Children.Add(view);
        }

        private void pageRoot_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.BottomAppBar != null)
                this.BottomAppBar.Closing += this.BottomAppBar_Closing;
        }

        private void pageRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.BottomAppBar != null)
                this.BottomAppBar.Closing -= this.BottomAppBar_Closing;
        }

        /// <summary>
        /// Reopening on every close keeps the app bar visible for as long as the page is loaded.
        /// </summary>
        private void BottomAppBar_Closing(object sender, object e)
        {
            if (this.BottomAppBar != null)
                this.BottomAppBar.IsOpen = true;
        }

        private void AddSunrisebar()
        {
            var vm = this.DataContext as VMMySampleList;
            var sunrisebarType = GetSunrisebarType();
            SunrisebarUtils.GetSunrisebar(sunrisebarType)?.AddSunrisebar(vm, mainGrid, 1);
        }

        /// <summary>
        /// Always None, so AddSunrisebar looks up the None toolbar; the null-conditional call adds
        /// nothing when that lookup returns null.
        /// </summary>
        private CachedSunrisebarType GetSunrisebarType()
        {
            return CachedSunrisebarType.None;
        }

        private void NewButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The object name goes to the record type selector under the SObjName key.
            var parameters = new Dictionary<string, object> { { "SObjName", "sample_inventory__v" } };
            Flyout addSampleInventory = new Flyout { AreOpenCloseAnimationsEnabled = false };
            addSampleInventory.FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style;
            addSampleInventory.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedRight;
            addSampleInventory.Content = new RecordTypeSelector(NewButton, addSampleInventory, parameters);
        }
    }
}
