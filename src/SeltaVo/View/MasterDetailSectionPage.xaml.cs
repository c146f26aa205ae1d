/*
 * Shows one record as a master-detail page: a left list of entries in groupGridView (a details
 * entry plus one per related list) and a right panel, MainPanelGrid, that shows the view for the
 * selected entry. OnNavigatedTo takes the view model from the navigation parameter and runs
 * HorizontalSectionPageInitializer to get a TortenexPage. loadPage then checks for errors and
 * calls BuildPage, which fills the detail sections, the left entries, the titlebar and the other
 * bars. Selecting an entry swaps cached views in _UiElementViews, building related-list views
 * lazily; layout rules run once the sections list has loaded. OnNavigatedFrom detaches handlers,
 * saves the selected entry and scroll offset, and tears the bars down. An optional
 * IRelatedSectionsBehavior taken from the view model can take over building and selecting related
 * sections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.WinUI.UI.Controls;
using CommunityToolkit.WinUI.UI.Controls.DataGridInternals;
using DataModelsShared;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.AccountDetail;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.ConnectedMode;
using SeltaVo.View.Utility;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.AccountPlan;
using SeltaVo.ViewModel.Interfaces;
using SQLite;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Service.InitializationHelpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using SeltaVo.Service.Core;
using System.Threading.Tasks;
using SeltaVo.View.EM;
using SeltaVo.ViewModel.EM;
using ThreadingUtil = SeltaVo.Utils.ThreadingUtil;

namespace SeltaVo.View
{
    /// <summary>
    /// A basic page that provides characteristics common to most applications.
    /// </summary>
    public sealed partial class MasterDetailSectionPage : Page, IModalPage, SeltaVo.View.IRelatedSectionsHost
    {
        /// <summary>
        /// Row indexes in mainGrid where the titlebar (also the error titlebar) and the sunrise bar
        /// are placed.
        /// </summary>
        private int titlebarGridRowIndex = 1;
        private int sunrisebarGridRowIndex = 2;

        /// <summary>
        /// Items of the details ListView: toggle sections, dynamic attribute sections and multipart
        /// elements, in display order. Multipart add, remove and refresh events edit it in place
        /// through Insert, InsertRange and RemoveRange.
        /// </summary>
        private BatchObservableCollection<object> _sectionsListViewItems = new BatchObservableCollection<object>();

        private ScrollViewer _listBoxScroll;
        private TortenexPage _tortenexPage;
        private VMBase _viewModel;
        /// <summary>
        /// Result of the initializer from OnNavigatedTo; loadPage reads TortenexPage from it, and
        /// OnNavigatedFrom hands it back to NavigateFromPage.
        /// </summary>
        private HorizontalSectionPageResult _HorizontalSectionPageResult;

        private readonly IMetadataProvider _metadataProvider = (IMetadataProvider)CommonServiceLocator.ServiceLocator.Current.GetInstance(typeof(IMetadataProvider));

        /// <summary>
        /// Entries of the left list (groupGridView.ItemsSource). When this page builds the default
        /// entries, entry 0 is the details view and entry i+1 belongs to VRelatedLists[i], which
        /// ExecuteAndApplyLayoutRules relies on when it maps related lists to containers.
        /// </summary>
        private ObservableCollection<ZoomInfo> _sectionsZoom = new ObservableCollection<ZoomInfo>();
        private ListView _sectionsListView;
        private TextBlock _layoutRuleErrorTextBlock;

        private TortenexTitlebar _titleBar;
        /// <summary>
        /// Reset to false at the start of each navigation and set to true only after loadPage has
        /// passed all of its error checks.
        /// </summary>
        private bool _hasPageLoadedSucessfully = false;

        /// <summary>
        /// Maps a left-list index to the view shown in MainPanelGrid. Key 0 holds the details
        /// header grid, and related lists take keys 1..n. A null value means the view has not been
        /// built yet and is built on first selection.
        /// </summary>
        Dictionary<int, UIElement> _UiElementViews = new Dictionary<int, UIElement>();

        private INavigationService _navigationService;
        /// <summary>
        /// Tracks merges of related-list data. It is only armed when an attachment__sys related
        /// list is shown, and it is read and reset in groupGridView_SelectionChanged.
        /// </summary>
        private RelateListDataMergeEntries _rlDateMerge;

        //relationship behavior for email job
        private IRelatedSectionsBehavior _relatedSectionsBehavior;

        private bool _suppressSelectionCallback;

        public MasterDetailSectionPage()
        {
            // The navigation service is resolved before InitializeComponent so it is available to
            // every later handler, including OnNavigatedFrom and EmRelatedListGetDataCancel.
            _navigationService = (INavigationService)CommonServiceLocator.ServiceLocator.Current.GetInstance(typeof(INavigationService));

            this.InitializeComponent();
        }

        /// <summary>
        /// Invoked whenever the user navigates to this page.
        /// </summary>
        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Marked as not loaded until loadPage completes its checks for this navigation.
            _hasPageLoadedSucessfully = false;

            this.DataContext = e.Parameter;
            _viewModel = this.DataContext as VMBase;

            _rlDateMerge = new RelateListDataMergeEntries();

            // Resolved right after the view model is known, because pageRoot_Loaded, buildPageBody
            // and the selection handler all consult the behavior.
            ResolveRelatedSectionsBehavior();

            HorizontalSectionPageInitializer initializer = new HorizontalSectionPageInitializer();
            // Awaited before any UI is built; loadPage reads _HorizontalSectionPageResult, so the
            // order matters.
            BaseInitializationResult baseResult = await initializer.NavigateToPage(e.SourcePageType, e.Parameter);
            _HorizontalSectionPageResult = baseResult as HorizontalSectionPageResult;

            // Need to check for valid initialization because data could have expired (sync) while buidling the page.
            if (_viewModel?.Model == null)
            {
                // A missing view model or model ends the navigation with only an error titlebar;
                // no body, sunrise bar or build-finished notification follows.
                BuildErrorTitleBar(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_OBJECT_NOT_EXIST, MessageCatalogConstants.MSG_CAT_TABLET, "Object doesn't exist"));
                return;
            }

            VMAccountDetail vmAccount = _viewModel as VMAccountDetail;
            if (vmAccount != null)
                vmAccount.SetDynamicAttributeData();

            // loadPage creates UI elements, so it is marshalled to the UI thread and awaited
            // before the related lists are inspected.
            await ThreadingUtil.RunOnUIAsync(loadPage);
            // Uses the 1-based map from GetDisplayedRelatedList; if loadPage left _tortenexPage
            // null, the map is empty and nothing is monitored.
            var pointedRlObjectNames = GetDisplayedRelatedList().Select(x => x.Value.DescribeControl.ObjectName).ToList<string>();

            if (pointedRlObjectNames.Contains("attachment__sys"))
            {
                // Only when an attachment__sys related list is shown does the merge tracker watch
                // all the displayed object names, so a later selection can detect merged data and
                // refresh.
                _rlDateMerge.SetMonitorSObjs(pointedRlObjectNames);
            }

            NotifyBuildPageFinished();
        }

        private void ResolveRelatedSectionsBehavior()
        {
            _relatedSectionsBehavior = (_viewModel as IHasRelatedSectionsBehavior)?.RelatedSectionsBehavior;
        }

        private bool HasValidLayoutRules()
        {
            // True only when the page has at least one layout rule and there is a model to
            // evaluate them against; both layout-rule methods return early otherwise.
            return ((_tortenexPage is { LayoutRules: { Count: > 0 } }) && (_viewModel?.Model != null));
        }
        /// <summary>
        /// Executes the Layout Rules in the page and apply the results to the page's UI elements.
        /// </summary>
        private void ExecuteLayoutRules()
        {
            if (!HasValidLayoutRules())
            {
                //Layout rules have not been evaluated in this page, nothing to do
                return;
            }

            // Each rule is evaluated against the current model; applying the results to the UI is
            // left to ExecuteAndApplyLayoutRules.
            foreach (LayoutRule rule in _tortenexPage.LayoutRules)
                rule.ExecuteRule(_viewModel.Model);
        }

        private void ExecuteAndApplyLayoutRules()
        {
            if (!HasValidLayoutRules())
            {
                //Layout rules have not been evaluated in this page, nothing to do
                return;
            }

            ExecuteLayoutRules();

            bool anyVisibleSection = false;
            // Sections that are collapsed or have no built ToggleSection are skipped, so they can
            // never set anyVisibleSection.
            foreach (TortenexSection section in _tortenexPage.VSections)
            {
                if (section.Visible == Visibility.Collapsed || section.ToggleSection == null)
                    continue;

                section.ToggleSection.Visibility = (section.IsHiddenByRule ? Visibility.Collapsed : Visibility.Visible);
                // hidden fields need to be reorganized 
                if (!section.IsHiddenByRule)
                {
                    bool anyFieldHiddenUpdated = false;
                    // Starts true and is cleared as soon as one field is not hidden by rule, so it
                    // stays true only when every field of the section is hidden. Example: three
                    // fields with two hidden leave it false; three hidden fields leave it true,
                    // which collapses the section.
                    bool anyFieldVisible = true;
                    foreach (VMField field in section.VMFields)
                    {
                        // UpdateFieldStateByRules returns true when a field's state changed; only
                        // then is the section reorganized, which avoids relayout when nothing
                        // moved.
                        if (field.UpdateFieldStateByRules())
                        {
                            anyFieldHiddenUpdated = true;
                        }
                        if (!field.IsHiddenByRule)
                        {
                            anyVisibleSection = true;
                            anyFieldVisible = false;
                        }
                    }

                    if (anyFieldVisible)
                    {
                        // any field is NOT (!) visible, collapse section
                        section.ToggleSection.Visibility = Visibility.Collapsed;
                    }
                    else if (anyFieldHiddenUpdated)
                    {
                        section.ReOrganizeSection();
                    }
                }
            }
            // Related list i is matched to left entry i+1, because entry 0 is the details view.
            // The bound i+2 <= Count keeps i+1 in range, and the title check keeps the visibility
            // change off an entry that belongs to another list.
            for (int i = 0; i < _tortenexPage.VRelatedLists.Count; i++)
            {
                if (i + 2 <= _sectionsZoom.Count)
                {
                    if (_sectionsZoom[i + 1].Title == _tortenexPage.VRelatedLists[i].DescribeControl?.Title)
                    {
                        // ContainerFromIndex returns null for containers that are not realized, in
                        // which case that entry's visibility is left unchanged.
                        var listViewItem = groupGridView.ContainerFromIndex(i + 1) as ListViewItem;
                        if (listViewItem != null)
                        {
                            listViewItem.Visibility = (_tortenexPage.VRelatedLists[i].IsHiddenByRule ? Visibility.Collapsed : Visibility.Visible);
                        }

                    }
                }
            }

            // When rules hide every field in every rendered section, the details list is replaced
            // by a message saying the content is hidden by rules.
            if (!anyVisibleSection)
            {
                _sectionsListView.Visibility = Visibility.Collapsed;
                _layoutRuleErrorTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                _sectionsListView.Visibility = Visibility.Visible;
                _layoutRuleErrorTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        public string Title
        {
            get
            {
                // Null when navigation supplied no VMBase.
                return _viewModel?.GetTitle();
            }
        }

        public bool IsMasterPanelVisible
        {
            get
            {
                // The left panel is hidden for call2__v records and for pages with no related
                // lists; buildPageBody uses this both for the page width and for whether
                // related-list entries are built.
                return _tortenexPage?.DataContext?.SObjectName != "call2__v" && _tortenexPage?.VRelatedLists?.Count > 0;
            }
        }

        public string PreviousPageName
        {
            get
            {
                string previousPageName = string.Empty;
                // Only the concrete NavigationService can report a previous page name; any other
                // implementation, or a null name, yields an empty string.
                if (_navigationService is NavigationService)
                {
                    previousPageName = (_navigationService as NavigationService).GetPreviousPageName();
                }
                return previousPageName ?? string.Empty;
            }
        }

        internal void loadPage()
        {
            if (_viewModel == null)
                return;

            // Checks run in a fixed order: initialization error, missing page (shown as a
            // permission message), then the first configuration error. Each one shows an error
            // titlebar and stops before BuildPage.
            _tortenexPage = _HorizontalSectionPageResult.TortenexPage;

            if (!String.IsNullOrEmpty(_viewModel.InitializationError))
            {
                BuildErrorTitleBar(_viewModel.InitializationError);
                return;
            }

            if (_tortenexPage == null)
            {
                BuildErrorTitleBar(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_PERMISSION, MessageCatalogConstants.MSG_CAT_COMMON, "Your account does not have all the required permissions."));
                return;
            }

            if (_tortenexPage.DescribePage.HasConfigurationError())
            {
                BuildErrorTitleBar(_tortenexPage.DescribePage.ConfigurationErrors[0]);
                return;
            }

            _hasPageLoadedSucessfully = true;

            BuildPage();

            // The validation info bar is built only after the body exists and is placed in
            // ErrorBarHolder; a null result means there is nothing to show.
            ValidationErrorInfoBar validationForm = _tortenexPage.BuildValidationErrorsInfoBar();
            if (validationForm != null)
            {
                validationForm.Margin = new Thickness(16, 16, 16, 16);
                ErrorBarHolder.Children.Add(validationForm);
            }
        }

        void pageRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the left list's scroll position from the view model only when there is an
            // offset above zero. The ScrollViewer is located lazily, because it exists only inside
            // groupGridView's template.
            if (_viewModel != null && _viewModel.PreviousRelatedListVerticalOffset > 0)
            {
                if (_listBoxScroll == null)
                {
                    GetRelatedListBoxScrollViewer();
                }

                if (_listBoxScroll != null)
                {
                    _listBoxScroll.ChangeView(horizontalOffset: null, verticalOffset: _viewModel.PreviousRelatedListVerticalOffset, zoomFactor: null);
                }
            }

            _relatedSectionsBehavior?.OnLoaded(this);
        }

        void BuildErrorTitleBar(string errorMsg)
        {
            // Builds a standalone titlebar with a back button in an auto-width column and the
            // error text in the star column, and places it in the titlebar row of mainGrid.
            VMTortenexTitlebar vm = new VMTortenexTitlebar();
            TortenexTitlebar vTitlebar = new TortenexTitlebar();
            vTitlebar.DataContext = vm;
            vTitlebar.SetBackground(null);

            vTitlebar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            vTitlebar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            //This button is a replacement for the one in VTitlebar
            var goBackButton = new DSButton
            {
                DSButtonType = DSButtonType.Outline,
                DSIconType = DSIconType.chevron_left,
                DSButtonStyle = DSButtonStyle.Default
            };
            var goBackSource = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService;
            AutomationProperties.SetName(goBackButton, goBackSource.GetPreviousPageName());
            // The Command binding resolves GobackCommand against the VMTortenexTitlebar set as the
            // titlebar's DataContext, which the button inherits.
            var goBackButtonParam = new Binding()
            {
                Path = new PropertyPath("GobackCommand"),
                Mode = BindingMode.OneWay
            };
            goBackButton.SetBinding(Button.CommandProperty, goBackButtonParam);

            vTitlebar.LeftPanel.Children.Add(goBackButton);
            Grid.SetColumn(goBackButton, 0);

            var errorText = new TextBlock
            {
                Text = errorMsg,
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.labelDefault),
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.NoWrap
            };

            vTitlebar.LeftPanel.Children.Add(errorText);
            vTitlebar.Margin = new Thickness(16, 16, 16, 0);
            Grid.SetColumn(errorText, 1);

            mainGrid.Children.Add(vTitlebar);
            Grid.SetRow(vTitlebar, titlebarGridRowIndex);
        }

        /// <summary>
        /// Expects _tortenexPage to be set; loadPage guarantees this before calling.
        /// AddExtraElements and BuildUserInfoBar dereference it without a check.
        /// </summary>
        public void BuildPage()
        {
            buildNavButtons();
            buildPageBody();

            AddTitlebar();
            AddSunrisebar();
            BuildUserInfoBar();
            AddExtraElements();
            AddAdditionalViews();
        }
        void AddAdditionalViews()
        {
            // On iPad with related tabs, we'd like to show additional controls from other plugins (example "Account Compliance Vault", not needed on iOS
            if (_tortenexPage == null)
                return;

            // Each extra view's visibility is bound to the inherited DataContext's
            // RelatedObjToDisplay through RelatedListTabVisibility, with the view's name as
            // parameter. The overlay grid is made visible once at least one view is added.
            IEnumerable<IObjectView> objects = _tortenexPage.GetAdditionalViewsForView();
            foreach (IObjectView Ov in objects)
            {
                FrameworkElement fe = Ov.GetObjectView();
                fe.SetBinding(VisibilityProperty, new Binding() { Path = new PropertyPath("RelatedObjToDisplay"), Converter = new RelatedListTabVisibility(), ConverterParameter = Ov.GetViewName() });
                AdditionalViewsOverlayGrid.Children.Add(fe);

                AdditionalViewsOverlayGrid.Visibility = Visibility.Visible;
            }
        }

        void AddExtraElements()
        {
            UIElement extraElements = _tortenexPage.BuildExtraElements();
            if (extraElements != null)
            {
                ExtraElementGrid.Children.Add(extraElements);
                ExtraElementGrid.Visibility = Visibility.Visible;
            }
        }

        void BuildUserInfoBar()
        {
            FrameworkElement infobar = _tortenexPage.BuildUserInfoBar();
            if (infobar != null)
            {
                UserInfoBarContainer.Children.Add(infobar);
            }
        }

        void NotifyBuildPageFinished()
        {
            // Only pages that implement INotifyBuildTortenexPageFinished are told the build
            // finished; OnNavigatedTo calls this after loadPage has run.
            var buildPageFinishListener = _tortenexPage as INotifyBuildTortenexPageFinished;
            if (buildPageFinishListener != null)
            {
                buildPageFinishListener.TortenexBuildPageFinishedNotified(null);
            }
        }

        void buildNavButtons()
        {
            if (_tortenexPage == null)
            {
                return;
            }

            _tortenexPage.BuildNavButtons();
        }


        private string _detailsTitle = null;

        private string GetDetailsTitle()
        {
            // The localized title is built once per page instance from the object's describe label
            // and cached; later calls return the cached text even if the object changes.
            if (string.IsNullOrEmpty(_detailsTitle))
            {
                var describeObject = _metadataProvider.GetDescribeObjectResult(_tortenexPage?.DataContext?.SObjectName, null);

                _detailsTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW_DETAIL, MessageCatalogConstants.MSG_CAT_COMMON, "Detail", describeObject?.Label);
            }

            return _detailsTitle;
        }

        void buildPageBody()
        {
            // Clears the right panel, the left items and the view cache, so a rebuild starts from
            // an empty body.
            MainPanelGrid.Children.Clear();

            groupGridView.Items.Clear();
            _UiElementViews.Clear();

            if (_tortenexPage == null)
            {
                return;
            }

            _sectionsListView = new ListView
            {
                ItemContainerTransitions = new TransitionCollection(),
                SelectionMode = ListViewSelectionMode.None,
                ShowsScrollingPlaceholders = false,
                ItemContainerStyle = Application.Current.Resources["TortenexListViewItemStyle3"] as Style,
                ItemTemplateSelector = new MultipartItemTemplateSelector(),
                BorderThickness = new Thickness(0),
                IsSwipeEnabled = false,
                VerticalAlignment = VerticalAlignment.Top,
                ItemsSource = _sectionsListViewItems
            };

            ScrollViewer.SetVerticalScrollMode(_sectionsListView, ScrollMode.Auto);
            ScrollViewer.SetVerticalScrollBarVisibility(_sectionsListView, ScrollBarVisibility.Auto);

            _layoutRuleErrorTextBlock = new TextBlock
            {
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.labelDefault),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Center,
                Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CORE2_LAYOUT_RULES_HID_ALL_FIELDS, MessageCatalogConstants.MSG_CAT_CORE2, "All contents are hidden through rules set by your administrator. Please contact your administrator for assistance."),
                Visibility = Visibility.Collapsed
            };

            _sectionsListView.Loaded += _sectionsListView_Loaded;
            _sectionsListView.Unloaded += _sectionsListView_Unloaded;

            _sectionsListView.Header = _viewModel.GetDetailPageListViewHeader();
            _sectionsListView.Footer = SeltaVo.View.PageInfoUtils.CreatePageInfoCtrl(_viewModel);
            if (this.IsMasterPanelVisible)
            {
                // Leaves room for the side margins and, when shown, for the left panel. Example:
                // with a 1280-wide window, the width is 1280 - 280 - 64 = 936 with the left panel,
                // and 1280 - 64 = 1216 without it.
                _tortenexPage.PageWidth = App.Window.Bounds.Width - 280 - 64;
            }
            else
            {
                _tortenexPage.PageWidth = App.Window.Bounds.Width - 64;
            }

            // Dynamic attributes are inserted only for account detail pages whose describe page
            // reports them; added ensures they are inserted at most once.
            bool isAccountDetail = (_tortenexPage is VAccountDetailPage && _tortenexPage.DescribePage is DescribeAccountPage && (_tortenexPage.DescribePage as DescribeAccountPage).HasDynamicAttributes);
            bool added = false;

            // Cleared before the section loop so that titles recorded on an earlier build are not
            // listed twice.
            if (_tortenexPage is VAccountDetailPage && _tortenexPage.DescribePage is DescribeAccountPage)
            {
                (_tortenexPage.DescribePage as DescribeAccountPage).SectionsBeforeDynamicAttributes.Clear();
            }

            // Sections and controls are merged, those without a DescrSection are dropped, and the
            // rest are ordered by SortingIndex. The Union also removes duplicates by the default
            // equality.
            var sections = _tortenexPage.VSections.Union(_tortenexPage.VControls).Where(x => x.DescribeSection?.DescrSection != null).OrderBy(x => x.DescribeSection.DescrSection.SortingIndex);
            
            // Collects every field shown on the page, keyed by field name, and passes it to the
            // view model after the loop. A later section with the same field name overwrites the
            // earlier entry.
            var vmFields = new Dictionary<string, VMField>();
            
            foreach (TortenexSection section in sections)
            {
                if (section.ToRender() == Visibility.Collapsed)
                {
                    //This section should not be rendered
                    continue;
                }
                else if (isAccountDetail && !added && section is AccountDynamicAttributesControlSection)  // if we are on account and see a dynamic attributes section we render the dynamic attributes
                {
                    // Built from only the fields collected so far, from the sections sorted before
                    // this one.
                    var dynamicAttributes = DynamicAttributeSections.BuildDyanmicAttributeSections(vmFields, _tortenexPage, viewMode: true, _viewModel);
                    
                    if (dynamicAttributes != null && dynamicAttributes.Count > 0)
                    {
                        _sectionsListViewItems.AddRange(dynamicAttributes);
                    }

                    added = true;
                }
                else if (!section.IsMultipartPartSection)
                {
                    var toggleSection = section.BuildToggleSection(new Thickness(16, 0, 16, 16), _viewModel, false);
                    if (toggleSection == null)
                    {
                        //Section doesn't have any visible fields when read only
                        continue;
                    }

                    // Titles of sections rendered before the dynamic attributes are recorded on
                    // the describe page, so their position relative to the dynamic attributes is
                    // known.
                    if(isAccountDetail && !added && section.DescribeSection != null)   // dynamic attributes have not been added yet so these sections go before
                    {
                        (_tortenexPage.DescribePage as DescribeAccountPage).SectionsBeforeDynamicAttributes.Add(section.DescribeSection.Title);
                    }

                    foreach(VMField field in section.VMFields )
                    {
                        vmFields[field.DescribeControl.DefnField.Name] = field;
                    }
                    foreach (VMField field in section.AddedVMFields)
                    {
                        vmFields[field.DescribeControl.DefnField.Name] = field;
                    }

                    _sectionsListViewItems.Add(toggleSection);

                    // The first rendered toggle section creates the details entry at index 0 of
                    // the left list, if no entry exists yet.
                    if (_sectionsZoom.Count == 0)
                    {
                        var detailsTitle = GetDetailsTitle();
                        _sectionsZoom.Add(new ZoomInfo(detailsTitle, false, 0, 0, _viewModel.ModuleName, null));
                    }
                }
                else
                {
                    //Build Multipart Child Elements
                    List<object> multiPartElements = section.BuildMultiPartElements(new Thickness(16, 16, 16, 0), _viewModel);
                    if (multiPartElements?.Count > 0)
                    {
                        // Multipart sections can add, remove or refresh elements later; these
                        // handlers keep _sectionsListViewItems in step, and OnNavigatedFrom
                        // detaches them.
                        section.MultipartElementAdded += CurrentSection_MultipartElementAdded;
                        section.MultipartElementRemoved += CurrentSection_MultipartElementRemoved;
                        section.MultipartElementsRefreshed += CurrentSection_MultipartElementsRefreshed;

                        _sectionsListViewItems.AddRange(multiPartElements);


                        if (_sectionsZoom.Count == 0)
                        {
                            
                            var title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_PAGE_LAYOUT_TITLE, MessageCatalogConstants.MSG_CAT_COMMON, "Details"); //This sections title for now is Details
                            _sectionsZoom.Add(new ZoomInfo(title, false, 0, 0, _viewModel.ModuleName, null));

                        }
                    }
                }
            }

            // keepErrors false passes the fields for this build to the view model without keeping
            // earlier validation errors.
            _viewModel.SetVMFields(vmFields, keepErrors: false);

            var headerGrid = new Grid
            {
                Name = "gridHeader",
                VerticalAlignment = VerticalAlignment.Stretch
            };

            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 44 });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            TextBlock header = new TextBlock
            {
                Name = "detailsHeader",
                DataContext = _viewModel,
                Style = (Style)Application.Current.Resources["HeaderTextBlockStyle"],
                Margin = new Thickness(16, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Text = GetDetailsTitle()
            };

            Border borderedHeaderWrapper = new Border
            {
                Child = header,
                BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.textColorSubdued),
                BorderThickness = new Thickness(0, 0, 0, 1)
            };

            // The optional header button shares row 0 of the header grid with the bordered title,
            // and the list and the layout-rule message share row 1; which of the two shows is
            // decided by ExecuteAndApplyLayoutRules.
            Button headerBtn = _tortenexPage.CreatePageHeaderButton();

            headerGrid.Children.Add(borderedHeaderWrapper);
            if (headerBtn != null)
            {
                headerGrid.Children.Add(headerBtn);
            }
            headerGrid.Children.Add(_sectionsListView);
            _sectionsListView.SetValue(Grid.RowProperty, 1);
            headerGrid.Children.Add(_layoutRuleErrorTextBlock);
            _layoutRuleErrorTextBlock.SetValue(Grid.RowProperty, 1);
            MainPanelGrid.Children.Add(headerGrid);

            // Key 0 is the details view, so related lists added below receive keys starting at 1.
            _UiElementViews[0] = headerGrid;

            if ((_viewModel as VMCallReport) != null)
            {
                MainPanelGrid.MaxWidth = 1200;
            }


            if (this.IsMasterPanelVisible)
            {
                // A behavior that returns true has built the related sections itself; otherwise
                // each related list gets a null placeholder key and a left entry, and its UI is
                // built on first selection.
                if (_relatedSectionsBehavior?.BuildRelatedSections(
                    this,
                    _tortenexPage.VRelatedLists,
                    _viewModel,
                    _sectionsZoom) != true)
                {
                    foreach (TortenexRelatedList relatedList in _tortenexPage.VRelatedLists)
                    {
                        // The next key equals the current count, so with the header at key 0,
                        // three related lists get keys 1, 2 and 3, matching
                        // GetTortenexRelatedListByIndex.
                        var nextKey = _UiElementViews.Count;
                        _UiElementViews[nextKey] = null;

                        var zoomInfo = new ZoomInfo(relatedList.DescribeControl.Title, false, nextKey, 0, relatedList.DescribeControl.ObjectName, relatedList.RowsCount);
                        // Lets the related list push row-count changes into its left entry.
                        relatedList.UpdateLeftPanelRowCount = zoomInfo.UpdateRowCount;

                        _sectionsZoom.Add(zoomInfo);
                    }
                }
            }

            groupGridView.ItemsSource = _sectionsZoom;

            if (_sectionsZoom.Count > 0)
            {
                // Restores the earlier selection only when it is a valid non-zero index. Example:
                // with 4 entries, 2 selects entry 2, while 0 or 5 falls back to entry 0.
                if (_viewModel.PreviousRelatedListSelectedIndex > 0 &&
                    _viewModel.PreviousRelatedListSelectedIndex < _sectionsZoom.Count)
                {
                    groupGridView.SelectedItem = _sectionsZoom[_viewModel.PreviousRelatedListSelectedIndex];
                }
                else
                {
                    groupGridView.SelectedItem = _sectionsZoom[0];
                }
            }
            _viewModel.RaiseModuleNameChanged();
        }

        /// <summary>
        /// 1-based lookup, so index 1 returns VRelatedLists[0]. Index 0 (the details entry),
        /// negative indexes and indexes past the end return null.
        /// </summary>
        TortenexRelatedList GetTortenexRelatedListByIndex(int index)
        {
            TortenexRelatedList targetRelatedList = null;
            int curIndex = 1;
            if (index >= curIndex)
            {
                foreach (TortenexRelatedList rl in _tortenexPage.VRelatedLists)
                {
                    if (curIndex == index)
                    {
                        targetRelatedList = rl;
                        break;
                    }

                    curIndex++;
                }
            }

            return targetRelatedList;
        }

        private void CurrentSection_MultipartElementAdded(object sender, (List<object> Added, object After) e)
        {
            // Inserts right after the After element, or at the start when After is null or not
            // found, since IndexOf then gives -1. Example: After at position 3 inserts at 4.
            var index = -1;
            if (e.After != null)
            {
                index = _sectionsListViewItems.IndexOf(e.After);
            }

            if (e.Added.Count == 1)
            {
                //We use .Insert instead of .Add because inserting the items in the middle is faster
                _sectionsListViewItems.Insert(index + 1, e.Added[0]);
            }
            else
            {
                _sectionsListViewItems.InsertRange(index + 1, e.Added);
            }
        }

        private void CurrentSection_MultipartElementRemoved(object sender, List<object> e)
        {
            // Single items use Remove and batches use RemoveRange, so one batch produces one
            // collection update.
            if (e.Count == 1)
            {
                _sectionsListViewItems.Remove(e[0]);
            }
            else
            {
                _sectionsListViewItems.RemoveRange(e);
            }
        }

        private void CurrentSection_MultipartElementsRefreshed(object sender, (List<object> Removed, List<object> Added, object After) e)
        {
            //Remove the current items
            if (e.Removed != null)
            {
                _sectionsListViewItems.RemoveRange(e.Removed);
            }

            //Insert the new Items
            if (e.Added != null)
            {
                var index = -1;
                if (e.After != null)
                {
                    index = _sectionsListViewItems.IndexOf(e.After);
                }

                _sectionsListViewItems.InsertRange(index + 1, e.Added);
            }
        }

        /// <summary>
        /// Detaching both handlers means layout rules run from Loaded only on the first load of
        /// this ListView instance.
        /// </summary>
        private void _sectionsListView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_sectionsListView != null)
            {
                _sectionsListView.Loaded -= _sectionsListView_Loaded;
                _sectionsListView.Unloaded -= _sectionsListView_Unloaded;
            }
        }

        private void _sectionsListView_Loaded(object sender, RoutedEventArgs e)
        {
            // The ListView's template root is expected to be a Border wrapping a ScrollViewer; the
            // rails are enabled on that viewer.
            Border listViewBorder = VisualTreeHelper.GetChild(_sectionsListView, 0) as Border;
            if (listViewBorder != null)
            {
                var scrollViewer = listViewBorder.Child as ScrollViewer;
                scrollViewer.IsHorizontalRailEnabled = true;
                scrollViewer.IsVerticalRailEnabled = true;
            }

            // Runs after load so that the section toggles and the left list containers exist when
            // visibility is applied.
            ExecuteAndApplyLayoutRules();
        }

        /// <summary>
        /// Invoked immediately before the Page is unloaded and is no longer the current source of a parent Frame.
        /// </summary>
        protected override async void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // The behavior and merge tracker are torn down first, then the bars and validation
            // popup are removed from mainGrid.
            _relatedSectionsBehavior?.OnNavigatedFrom(e.NavigationMode);

            _rlDateMerge?.Cleanup();

            RemoveTitlebar();
            RemoveSunrisebar();
            _tortenexPage?.CleanupValidationErrorsPopup();

            if (_tortenexPage != null && _tortenexPage.VSections != null)
            {
                // Unsubscribes the same multipart sections that buildPageBody subscribed to, so
                // the sections do not keep this page alive through its handlers.
                var multiPartSections = _tortenexPage.VSections.Union(_tortenexPage.VControls).Where(section => section.IsMultipartPartSection);

                //We unsubscribe from the MultipartElementAdded and Removed Events
                foreach (var section in multiPartSections)
                {
                    section.MultipartElementAdded -= CurrentSection_MultipartElementAdded;
                    section.MultipartElementRemoved -= CurrentSection_MultipartElementRemoved;
                    section.MultipartElementsRefreshed -= CurrentSection_MultipartElementsRefreshed;
                }
            }

            // Only a selected related list (index above 0) is saved into the current navigation
            // state, together with the left list's vertical offset. pageRoot_Loaded and
            // buildPageBody restore from the view model's PreviousRelatedList values.
            if (groupGridView.SelectedIndex > 0)
            {
                TortenexNavigationState currentState = _navigationService.Peek();
                if (currentState != null)
                {
                    currentState.AddParameter("RelatedListSelectedIndex", groupGridView.SelectedIndex);

                    //Store the vertical offset of the scroll bar in the related lists so we can restore the position later
                    if (_listBoxScroll == null)
                    {
                        GetRelatedListBoxScrollViewer();
                    }

                    if (_listBoxScroll != null)
                    {
                        currentState.AddParameter("RelatedListVerticalOffset", _listBoxScroll.VerticalOffset);
                    }
                }
            }

            HorizontalSectionPageInitializer initializer = new HorizontalSectionPageInitializer();
            // Hands the initialization result back to the initializer once all page-side cleanup
            // is done.
            await initializer.NavigateFromPage(this._HorizontalSectionPageResult);
        }

        /// <summary>
        /// Store the scollViewer in the related list container
        /// This allow us to read the vertical offset when the view changes and restore the scroll bar position (later)
        /// </summary>
        void GetRelatedListBoxScrollViewer()
        {
            // Relies on groupGridView's first visual child being a Border that wraps a
            // ScrollViewer; if not, _listBoxScroll stays as it was.
            Border listViewBorder = VisualTreeHelper.GetChild(groupGridView, 0) as Border;
            if (listViewBorder != null)
            {
                ScrollViewer scrollViewer = listViewBorder.Child as ScrollViewer;
                if (scrollViewer != null)
                {
                    _listBoxScroll = scrollViewer;
                }
            }
        }

        void AddTitlebar()
        {
            TortenexTitlebar myTitlebar = TitlebarUtils.GetTitlebar(this.GetTitlebarType(), null, _tortenexPage);
            myTitlebar.Margin = new Thickness(16, 16, 16, 0);

            if (myTitlebar != null)
            {
                // Added to the titlebar row of mainGrid and kept in _titleBar so that
                // RemoveTitlebar can detach the same instance.
                myTitlebar.AddTitlebar(_viewModel, mainGrid, titlebarGridRowIndex);
            }

            // save for when navigate away
            _titleBar = myTitlebar;
        }

        void RemoveTitlebar()
        {
            if (_titleBar != null)
            {
                _titleBar.RemoveTitlebar(mainGrid);
            }
        }

        CachedTitlebarType GetTitlebarType()
        {
            // Account and child account detail map to their own types; every other view model,
            // including account plans, gets None here, although GetSunrisebarType maps account
            // plans.
            CachedTitlebarType titlebarType = CachedTitlebarType.None;
            if (_viewModel != null)
            {
                if (_viewModel as VMAccountDetail != null)
                {
                    titlebarType = CachedTitlebarType.AccountDetail;
                }
                else if (_viewModel as VMChildAccount != null)
                {
                    titlebarType = CachedTitlebarType.ChildAccountDetail;
                }
            }
            return titlebarType;
        }

        void AddSunrisebar()
        {
            TortenexSunrisebar mySunrisebar = GetSunriseBar();
            if (mySunrisebar != null)
            {
                mySunrisebar.AddSunrisebar(_viewModel, mainGrid, sunrisebarGridRowIndex);
            }

            if (mySunrisebar == null)
                return;
            mySunrisebar.SelectHeaderByName("Detail");
        }

        void RemoveSunrisebar()
        {
            // Unlike the titlebar, the sunrise bar is not stored; it is requested again from
            // _tortenexPage with the same inputs and then removed.
            TortenexSunrisebar mySunrisebar = GetSunriseBar();
            if (mySunrisebar != null)
            {
                mySunrisebar.RemoveSunrisebar(mainGrid);
            }
        }

        TortenexSunrisebar GetSunriseBar()
        {
            if(_tortenexPage == null)
            {
                return null;
            }

            CachedSunrisebarType sunriseType = GetSunrisebarType();

            // Only account detail provides the kol_cda__v flag. Account, child account and account
            // plan pass their record id, and other view models pass null for both.
            bool? kolCda = null;
            string accountId = null;

            if (_viewModel as VMAccountDetail != null)
            {
                accountId = (_viewModel as VMAccountDetail).Model.id;
                kolCda = ((_viewModel as VMAccountDetail).Model as MAccount).kol_cda__v;
            }
            else if (_viewModel as VMChildAccount != null)
            {
                accountId = (_viewModel as VMChildAccount).Model.id;
            }
            else if (_viewModel as VMAccountPlan != null)
            {
                accountId = (_viewModel as VMAccountPlan).Model.id;
            }

            return _tortenexPage.BuildTortenexSunrisebar(sunriseType, _viewModel.RecordTypeId, accountId, kolCda);
        }

        CachedSunrisebarType GetSunrisebarType()
        {
            CachedSunrisebarType sunriseType = CachedSunrisebarType.None;
            if (_viewModel != null)
            {
                if (_viewModel as VMAccountDetail != null)
                {
                    sunriseType = CachedSunrisebarType.AccountDetail;
                }
                else if (_viewModel as VMChildAccount != null)
                {
                    sunriseType = CachedSunrisebarType.ChildAccountDetail;
                }
                else if (_viewModel as VMAccountPlan != null)
                {
                    sunriseType = CachedSunrisebarType.AccountPlanDetail;
                }
            }

            return sunriseType;
        }

        private async void groupGridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item counts; a deselection or a non-ZoomInfo item ends the
            // handler.
            var SelectItem = e.AddedItems.Count > 0 ? e.AddedItems[0] as ZoomInfo : null;

            // Index
            if (SelectItem == null)
            {
                return;
            }

            //relationship behavior
            if (_relatedSectionsBehavior?.HandleSelectionChanged(this, SelectItem) == true)
            {
                return;
            }

            if (_UiElementViews.ContainsKey(SelectItem.Index))
            {
                MainPanelGrid.Children.Clear();

                // If merged data arrived since the last check, all related lists are refreshed and
                // their cached views dropped. Reading the flag resets it, so each merge triggers
                // one refresh.
                if (_rlDateMerge != null && _rlDateMerge.IsMergeHappended(resetAfterRead: true))
                {
                    RefreshRelateLists(SelectItem);
                }

                // Lazy initialization
                if (_UiElementViews[SelectItem.Index] == null)
                {
                    TortenexRelatedList targetRelatedList = GetTortenexRelatedListByIndex(SelectItem.Index);
                    if (targetRelatedList != null)
                    {
                        FrameworkElement currentDisplayEle = targetRelatedList.buildRelatedListUI();
                        _UiElementViews[SelectItem.Index] = currentDisplayEle;
                    }
                }

                if (_UiElementViews[SelectItem.Index] != null)
                {
                    MainPanelGrid.Children.Add(_UiElementViews[SelectItem.Index]);
                }
            }

            if (SelectItem.SectionIndex != -1)
            {
                _sectionsListView.ScrollIntoView(_sectionsListViewItems[SelectItem.SectionIndex], ScrollIntoViewAlignment.Leading);

                // The selected section is scrolled to the top and expanded by checking its
                // template element named toggleButton, if that element is found.
                var targetSection = (_sectionsListViewItems[SelectItem.SectionIndex] as FrameworkElement).FindName("toggleButton") as Microsoft.UI.Xaml.Controls.Primitives.ToggleButton;
                if (targetSection != null)
                {
                    targetSection.IsChecked = true;
                }
            }
        }

        private void RefreshRelateLists(ZoomInfo clickedRelatedListZoomInfo)
        {
            VMBase parentModel = null;
            if (_viewModel?.Model != null)
            {
                // A fresh view model for the same record is built through IViewModelBuilder and
                // used as the new data context for every related list; without a model nothing is
                // refreshed.
                parentModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                    .CreateInstance(_viewModel.Model.id, _viewModel.Model.SObjName, _viewModel.Model.object_type__v, eObjectState.NEW, null);
            }

            if (parentModel == null)
            {
                return;
            }

            var displayedRelatedList = GetDisplayedRelatedList();

            foreach (var key2RlPair in displayedRelatedList)
            {
                var rl = key2RlPair.Value;
                var key = key2RlPair.Key;

                // LoadRelatedList will show hour glass cursor but refreshDisplayItems will not. Must update MakeDataRequest first
                rl.RefreshDataContextAndRowCount(parentModel);

                // Dropping the cached view makes the next selection of this list rebuild its UI
                // from the refreshed data.
                _UiElementViews[key] = null;
            }
        }

        Dictionary<int, TortenexRelatedList> GetDisplayedRelatedList()
        {
            Dictionary<int, TortenexRelatedList> displayedRelatedList = new Dictionary<int, TortenexRelatedList>();

            int relatedListCount = _tortenexPage != null ? _tortenexPage.VRelatedLists.Count : 0;
            // Keys run from 1 to the related-list count and map to VRelatedLists[key - 1],
            // matching the keys in _UiElementViews. Example: three lists give keys 1, 2 and 3.
            for (int rlIndex = 1; rlIndex <= relatedListCount; rlIndex++)
            {
                TortenexRelatedList rl = GetTortenexRelatedListByIndex(rlIndex);
                if (rl != null)
                {
                    displayedRelatedList.Add(rlIndex, rl);
                }
            }

            return displayedRelatedList;
        }


        bool IsRelatedListOfTaskType(string relatedListObjType)
        {
            // Compares the object type to the literal Task, case-sensitively.
            return (relatedListObjType == "Task");
        }

        /// <summary>
        /// Unlike GetTortenexRelatedListByIndex, this index is 0-based; out-of-range indexes return
        /// null.
        /// </summary>
        TortenexRelatedList ConnectedRelatedListInfo(int index)
        {
            if (index >= _tortenexPage.VRelatedLists.Count || index < 0)
            {
                return null;
            }

            return _tortenexPage.VRelatedLists[index];
        }

        //for the dynamic loading rl case, use whole area to display item selected
        public void EmShowRelatedContent(int displayIndex, FrameworkElement content)
        {
            // Only replaces a view under a key that already exists; a null view, a negative index
            // or an unknown key leaves the panel as it is.
            if (content == null || displayIndex < 0 || !_UiElementViews.ContainsKey(displayIndex))
            {
                return;
            }

            _UiElementViews[displayIndex] = content;
            MainPanelGrid.Children.Clear();
            MainPanelGrid.Children.Add(_UiElementViews[displayIndex]);
        }

        //assumes rl.GetRelatedListData completed, then check merge, otherwise hourglass will be hidden prematurely
        private void EmRelatedListGetDataSuccess(TortenexRelatedList rl, int displayIndex)
        {
            if (rl != null && displayIndex >= 0)
            {
                // Clears the list's source collection before building its UI, then shows the
                // result through EmShowRelatedContent.
                rl.SourceColl.Clear();//dynamic load, each time only display one rl
                FrameworkElement newEle = rl.buildRelatedListUI();
                EmShowRelatedContent(displayIndex, newEle);
            }
        }

        /// <summary>
        /// trigger when EM loading page had fetched network data and user click “cancel” button on the purple rectangle (page loading progress box)
        /// </summary>
        private void EmRelatedListGetDataCancel()
        {
            // Cancelling the load leaves the page through the navigation service.
            _navigationService.GoBack();
        }


        private void MainContentBorder_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only a selected related list is told the new height; its list is found through the
            // 1-based index of the left entry.
            if (groupGridView.SelectedIndex > 0)
            {
                TortenexRelatedList targetRelatedList = GetTortenexRelatedListByIndex(groupGridView.SelectedIndex);
                if (targetRelatedList != null)
                {
                    targetRelatedList.CheckMDRLSize(e.NewSize.Height);
                }
            }

            //relationship behavior: reset bottom panel height on viewport resize
            _relatedSectionsBehavior?.OnMainContentBorderSizeChanged(sender, e);
        }

        #region IRelatedSectionsHost Implementation

        /// <summary>
        /// Exposes the page's named XAML elements and its TortenexPage so that an
        /// IRelatedSectionsBehavior can build and switch related sections through this host.
        /// </summary>
        public FrameworkElement MainContentContainer => MainContentBorder;

        public ListView RelatedSectionsList => EMRelatedSectionsList;

        public ListView GroupGridView => groupGridView;

        public TortenexPage HostPage => _tortenexPage;

        #endregion
    }
}
