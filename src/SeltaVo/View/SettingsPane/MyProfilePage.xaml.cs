/*
 * Builds the My Profile settings view for the current user's detail record. On load, if the view
 * model already holds a user-detail model, a loaded user_detail__v view model is created and
 * passed to a HorizontalSectionPageInitializer. The sections page from the resulting page result
 * is then turned into a list of toggle sections under a header grid. Without a model, a new
 * user_detail__v instance is created and saved, and no page is built. On unload, the stored page
 * result is handed back to a fresh initializer's NavigateFromPage.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Service.InitializationHelpers;
using SeltaVo.View.UserDetail;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.SettingsPane;
using SeltaVo.ViewModel;

namespace SeltaVo.View.SettingsPane
{
    public sealed partial class MyProfilePage : UserControl
    {
        /// <summary>
        /// Created with the control; whether UserDetailModel is set decides which branch the Loaded
        /// handler takes.
        /// </summary>
        public VMMyProfilePage VM { get; private set; } = new VMMyProfilePage();

        private TortenexPage _tortenexPage;
        private ListView _sectionsListView;
        private ViewModel.VMBase _pageVM;
        private HorizontalSectionPageResult _horizontalSectionPageResult;
        /// <summary>
        /// Cache for the header text, filled on first use by GetDetailsTitle.
        /// </summary>
        private string _detailsTitle = null;

        public MyProfilePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeAsync must finish before LoadPage, because LoadPage reads the _pageVM and
        /// _tortenexPage fields that it sets.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (VM.UserDetailModel != null)
            {
                await InitializeAsync();
                LoadPage();
            }
            else
            {
                var viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                // The instance has a null id and state New, unlike the Loaded-state instance built
                // in InitializeAsync.
                var vmObjDetail = viewModelBuilder.CreateInstance(null, "user_detail__v", null, eObjectState.New, null);
                vmObjDetail.Save(false, true);
            }
        }

        private async void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            HorizontalSectionPageInitializer pageInitializer = new HorizontalSectionPageInitializer();
            // The result stored by InitializeAsync is passed as is; it stays null if Loaded took
            // the no-model branch.
            await pageInitializer.NavigateFromPage(_horizontalSectionPageResult);
        }

        private async Task InitializeAsync()
        {
                _pageVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(VM.UserDetailModel.id, "user_detail__v",
                    VM.UserDetailModel.object_type__v, eObjectState.Loaded, initParams: null);

                // Makes the page view model the binding source for this control's XAML.
                DataContext = _pageVM;

                HorizontalSectionPageInitializer pageInitializer = new HorizontalSectionPageInitializer();

                var pageType = NavigationService.ToNavigationPageType(this.GetType().Name, eObjectState.Loaded);

                var https = await pageInitializer.NavigateToPage(pageType, _pageVM);
                // The as cast leaves the field null if the initializer returns some other result
                // type.
                _horizontalSectionPageResult = https as HorizontalSectionPageResult;

                //This is the tortenex page that contains all the sections for the My Profile Page
                _tortenexPage = _horizontalSectionPageResult.TortenexPage;
        }

        /// <summary>
        /// Each guard returns silently, leaving LayoutGrid empty.
        /// </summary>
        private void LoadPage()
        {
            if (_pageVM == null)
                return;

            //Catch any initialzation errors and exit
            if (!String.IsNullOrEmpty(_pageVM.InitializationError))
                return;

            if (_tortenexPage == null)
                return;

            if (_tortenexPage.DescribePage.HasConfigurationError())
                return;

            buildPageBody();
        }

        private void buildPageBody()
        {
            _sectionsListView = new ListView();
            _sectionsListView.ItemContainerTransitions = new TransitionCollection();
            _sectionsListView.SelectionMode = ListViewSelectionMode.None;
            _sectionsListView.ItemContainerStyle = Application.Current.Resources["TortenexListViewItemStyle3"] as Style;
            _sectionsListView.BorderThickness = new Thickness(0);
            _sectionsListView.IsSwipeEnabled = false;
            _sectionsListView.Footer = PageInfoUtils.CreatePageInfoCtrl(_pageVM);

            // Subtracts four 16-pixel margins, e.g. a 1000-wide window gives a page width of 936.
            _tortenexPage.PageWidth = App.Window.Bounds.Width - (16 + 16 + 16 + 16);

            // Keyed by field definition name, so a later field with the same name overwrites an
            // earlier one. AddedVMFields are stored after VMFields, so they win within a section.
            Dictionary<string, ViewModel.VMField> vmFieldDictionary = new Dictionary<string, ViewModel.VMField>();
            int index = 0;
            foreach (TortenexSection sec in _tortenexPage.VSections)
            {
                // Collapsed sections are skipped before indexing, so they take no index.
                if (sec.ToRender() == Visibility.Collapsed)
                    continue;

                // [request.11939] Set index for each UserDetailSection, which corresponds the number of tag name in the dyanmic image URL
                var detailSection = sec as UserDetailSection;
                // Only visible UserDetailSection instances consume an index. For example, visible
                // sections A (UserDetailSection), B (other) and C (UserDetailSection) get A=0 and
                // C=1.
                if (detailSection != null)
                    detailSection.SectionIndex = index++;

                var item = sec.BuildToggleSection(new Thickness(16, 0, 16, 10), _pageVM, true, Tortenex.CrmDesktop.Common.Features.TypographyThemeResourceKey.SunrisePageSectionTitle);
                // The index is already consumed here, so a section without a toggle item still
                // shifts later indices, but its fields are not registered.
                if (item == null)
                    continue;

                foreach (ViewModel.VMField vmField in sec.VMFields)
                {
                    vmFieldDictionary[vmField.DescribeControl.DefnField.Name] = vmField;
                }

                foreach (ViewModel.VMField vmField in sec.AddedVMFields)
                {
                    vmFieldDictionary[vmField.DescribeControl.DefnField.Name] = vmField;
                }

                _sectionsListView.Items.Add(item);
            }

            // Called once after the loop so the view model receives the fields of every rendered
            // section together.
            _pageVM.SetVMFields(vmFieldDictionary, false);

            var layoutGrid = new Grid()
            {
                MinHeight = 560
            };

            //Add details header
            layoutGrid.Name = "gridHeader";
            // Row 0 is the header (at least 44 high), row 1 a half-pixel separator, and row 2
            // takes the remaining height for the sections list.
            layoutGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto, MinHeight = 44 });
            layoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Pixel) });
            layoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            TextBlock detailsHeader = new TextBlock();
            detailsHeader.Name = "detailsHeader";
            detailsHeader.DataContext = _pageVM;
            detailsHeader.Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["SunrisePageSectionTitle"];
            detailsHeader.VerticalAlignment = VerticalAlignment.Center;
            detailsHeader.Text = this.GetDetailsTitle();

            //Add header buttons
            var btnHeader = _tortenexPage.CreatePageHeaderButton();

            Line headerLine = new Line()
            {
                Style = Application.Current.Resources["SunriseListViewSeperatorLineStyle"] as Style
            };

            // The header text and the optional button get no row setting, so both sit in row 0.
            layoutGrid.Children.Add(detailsHeader);

            //Only add the HeaderButton if it was created properly
            if (btnHeader != null)
                layoutGrid.Children.Add(btnHeader);
            layoutGrid.Children.Add(headerLine);
            Grid.SetRow(headerLine, 1);

            //Add the sections list
            layoutGrid.Children.Add(_sectionsListView);
            Grid.SetRow(_sectionsListView, 2);

            // LayoutGrid is the container element from the XAML; the built grid is appended to its
            // children.
            LayoutGrid.Children.Add(layoutGrid);
        }

        /// <summary>
        /// Queries the view model only while the cache is null or empty, so an empty title is
        /// fetched again on each call.
        /// </summary>
        private string GetDetailsTitle()
        {
            if (String.IsNullOrEmpty(_detailsTitle))
            {
                _detailsTitle = _pageVM.GetTitle();
            }

            return _detailsTitle;
        }
    }
}
