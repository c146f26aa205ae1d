/*
 * Hosts a detail page built from section, field and related-list descriptions and lays it out as a
 * vertical list of items. OnNavigatedTo takes the view model from the navigation parameter, awaits
 * an initializer for the page data, then either shows an error title bar or builds the body,
 * applies layout rules, and adds the title bar and extra elements. Layout rules run again whenever
 * the model or its custom fields change, showing or hiding sections and fields. Input pane events
 * and a size-change handler scroll the focused field above the on-screen keyboard. OnNavigatedFrom
 * removes every subscription and UI piece that a successful build added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI;
using Microsoft.Graphics.Display;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Common.Features;
using Vanara.PInvoke;
using static PInvoke.User32;
using WinUI = Microsoft.UI.Xaml.Controls;
using Windows.UI.Popups;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.ViewManagement;
using Microsoft.UI.Xaml.Automation;
using SeltaVo.Metadata;

using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.View.Controls.ConnectedMode;
using SeltaVo.View.Controls;
using SeltaVo.View.Surveys;
using SeltaVo.View.Utility;
using SeltaVo.View.Metadata;
using SeltaVo.View.AccountDetail;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Service;
using SeltaVo.View.Call;
using Microsoft.UI.Xaml.Media.Animation;
using ZoomInfo = SeltaVo.View.ZoomInfo;
using SeltaVo.Service.InitializationHelpers;
using SeltaVo.Utils;
using FocusManager = Microsoft.UI.Xaml.Input.FocusManager;

namespace SeltaVo.View
{
    /// <summary>
    /// Displays the Tortenex sections, fields and buttons on a page
    /// </summary>
    public sealed partial class VerticalSectionPage : Page
    {
        /// <summary>
        /// Navigation entries for the zoomed-out view. The first entry is a generic title, followed
        /// by one entry per expander, multipart section or view-mode related list, each carrying an
        /// index into _sectionItems.
        /// </summary>
        private ObservableCollection<ZoomInfo> _sectionsZoom = new ObservableCollection<ZoomInfo>();
        /// <summary>
        /// Items shown in itemListView, in display order. Multipart sections later insert into and
        /// remove from this collection by position, so its order has to match what the sections
        /// expect.
        /// </summary>
        private BatchObservableCollection<object> _sectionItems = new();
        
        /// <summary>
        /// The tortenex page
        /// </summary>
        private TortenexPage _tortenexPage = null;

        /// <summary>
        /// The view model
        /// </summary>
        private SeltaVo.ViewModel.VMBase _viewModel;

        /// <summary>
        /// The tortenex modal control
        /// </summary>
        private TortenexModalControl _tortenexModal;

        /// <summary>
        /// The tortenex progress modal control
        /// </summary>
        private TortenexProgressModalControl _progressModal;

        /// <summary>
        /// The scroll viewer
        /// </summary>
        private ScrollViewer _scrollViewer = null;

        /// <summary>
        /// The zoomed in view
        /// </summary>
        private ContentPresenter _zoomedInView = null;

        /// <summary>
        /// Set to true only after every error check in PrepageVericalPageAfterGettingData passes
        /// and just before BuildPage runs; reset to false on each navigation.
        /// </summary>
        bool _hasPageLoadedSucessfully = false;
        private INavigationService _navigationService;
        /// <summary>
        /// Initializer result kept for the whole visit so that OnNavigatedFrom can hand it back to
        /// NavigateFromPage.
        /// </summary>
        VerticalSectionPageResult _VerticalSectionPageResult;
        /// <summary>
        /// Set by the keyboard Showing handler and cleared by itemListView_SizeChanged after one
        /// scroll attempt, so only the first resize after the keyboard opens moves the view.
        /// </summary>
        private bool _checkResize;
        /// <summary>
        /// Element returned by BuildExtraElements, or null if there is none. The validation banner
        /// margin depends on it, so AddExtraElements has to run before that banner is placed.
        /// </summary>
        private UIElement _extraCtrl;
        /// <summary>
        /// Title bar taken from TitlebarUtils and kept so RemoveTitlebar can detach it from
        /// TitleBarHolder when the user leaves the page.
        /// </summary>
        private TortenexTitlebar _titleBar;

        /// <summary>
        /// Initializes a new instance of the <see cref="VerticalSectionPage" /> class.
        /// </summary>
        public VerticalSectionPage()
        {
            // The navigation service is resolved before InitializeComponent, so PreviousPageName
            // and GoBack can use it even while the XAML is still loading.
            this._navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected mode.
        /// </summary>
        /// <value><c>true</c> if this instance is connected mode; otherwise, <c>false</c>.</value>
        public bool IsConnectedMode
        {
            get
            {
                // This is a constant, so every binding or check that reads IsConnectedMode sees
                // false.
                return false;
            }
        }

        /// <summary>
        /// Gets the name of the previous page.
        /// </summary>
        /// <value>The name of the previous page.</value>
        public string PreviousPageName
        {
            get
            {
                string previousPageName = string.Empty;
                // GetPreviousPageName exists only on the concrete NavigationService. Any other
                // INavigationService implementation leaves the result empty.
                NavigationService navigationservice = _navigationService as NavigationService;
                if (navigationservice != null)
                {
                    previousPageName = navigationservice.GetPreviousPageName();
                }

                // A null from the service also becomes an empty string, so callers never receive
                // null.
                return previousPageName ?? string.Empty;
            }
        }

        /// <summary>
        /// When overridden, is invoked whenever the hosted content is dynamically replaced (for example, when a PageControl instance is navigated to).
        /// </summary>
        /// <param name="e">Event data that is provided when the hosted content is replaced.</param>
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Reset at the start of every navigation so that a failed load cannot keep the success
            // flag from an earlier visit.
            _hasPageLoadedSucessfully = false;
            this.DataContext = e.Parameter; //save datacontext
            this._viewModel = DataContext as SeltaVo.ViewModel.VMBase;

            if (_viewModel != null)
            {
                // The modal controls bind to view-model properties with an explicit Source, so
                // they follow the view model itself and not the page DataContext. OnNavigatedFrom
                // tears them down.
                _tortenexModal = new TortenexModalControl();
                _tortenexModal.SetBinding(DataContextProperty, new Binding() { Path = new PropertyPath("VmTortenexModalControl"), Source = _viewModel });
                _progressModal = new TortenexProgressModalControl();
                _progressModal.SetBinding(DataContextProperty, new Binding() { Path = new PropertyPath("VmTortenexProgressModalControl"), Source = _viewModel });
            }

            // Without a view model and its model there is nothing to build, and the page stays
            // empty. Every later step depends on this check to use _viewModel without null tests.
            if (_viewModel?.Model == null)
                return;

            VerticalSectionPageInitializer pageInitializer = new VerticalSectionPageInitializer();
            // The initializer gets the page type and the raw parameter. Only a
            // VerticalSectionPageResult is usable; any other result type turns into null and leads
            // to the permission error below.
            BaseInitializationResult prepResult = await pageInitializer.NavigateToPage(e.SourcePageType, e.Parameter);
            _VerticalSectionPageResult = prepResult as VerticalSectionPageResult;
            PrepageVericalPageAfterGettingData(_VerticalSectionPageResult);
        }
        
        /// <summary>
        /// Any change to a model property re-runs every layout rule and reapplies visibility to the
        /// whole page, not just the fields that changed.
        /// </summary>
        private void Model_PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            ExecuteAndApplyLayoutRules();
        }

        /// <summary>
        /// Changes to the custom-field map trigger the same full re-evaluation as model property
        /// changes.
        /// </summary>
        private void CustomFields_MapChanged(Windows.Foundation.Collections.IObservableMap<string, object> sender, IMapChangedEventArgs<string> @event)
        {
            ExecuteAndApplyLayoutRules();
        }

        /// <summary>
        /// Executes the and apply layout rules.
        /// </summary>
        private void ExecuteAndApplyLayoutRules()
        {
            // Without rules or a model nothing is changed here, so the body and the error block
            // keep their current visibility.
            if (!HasValidLayoutRules())
                return;
            ExecuteLayoutRules();
            bool hasVisibleFields = false;
            foreach (TortenexSection section in _tortenexPage.VSections)
            {
                // Collapsed sections and sections without a built toggle view are skipped
                // completely, so their fields never count toward hasVisibleFields.
                if (section.Visible == Visibility.Collapsed || section.ToggleSection == null)
                {
                    continue;
                }

                // The section's visibility is set from its rule flag first and may be collapsed
                // again below if none of its fields stay visible.
                section.ToggleSection.Visibility = section.IsHiddenByRule ? Visibility.Collapsed : Visibility.Visible;
                if (section.IsHiddenByRule)
                    continue;

                bool hasChanges = false;
                bool hideveevasection = true;

                foreach (VMField field in section.VMFields)
                {
                    // UpdateFieldStateByRules returns true when a field's state changed. Any such
                    // change in the section makes it reorganize once after the loop.
                    if (field.UpdateFieldStateByRules())
                    {
                        hasChanges = true;
                    }

                    // A single visible field keeps the section shown and the page body visible.
                    // For example, three fields of which only one is hidden by rule leave the
                    // section visible.
                    if (!field.IsHiddenByRule)
                    {
                        hasVisibleFields = true;
                        hideveevasection = false;
                    }
                }

                // If every field in the section is hidden by rule, the whole section collapses and
                // is not reorganized. A reorganize only happens for sections that stay visible and
                // had changes.
                if (hideveevasection)
                {
                    section.ToggleSection.Visibility = Visibility.Collapsed;
                }
                else if (hasChanges)
                {
                    section.ReOrganizeSection();
                }
            }

            // When no counted section has a visible field, the body is replaced by a catalog
            // message, with an English default used if the catalog has no entry.
            if (!hasVisibleFields)
            {
                tortenexPageBody.Visibility = Visibility.Collapsed;
                LayoutRuleErrorBlock.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CORE2_LAYOUT_RULES_HID_ALL_FIELDS,
                                                                                                      MessageCatalogConstants.MSG_CAT_CORE2, "All contents are hidden through rules set by your administrator. Please contact your administrator for assistance.");
                LayoutRuleErrorBlock.Visibility = Visibility.Visible;
                return;
            }
            tortenexPageBody.Visibility = Visibility.Visible;
            LayoutRuleErrorBlock.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Prepages the vertical page after getting data.
        /// </summary>
        private void PrepageVericalPageAfterGettingData(object verticalSectionPageResult)
        {
            // The result is assigned again here from the argument, so this method also works when
            // given a result that did not come from OnNavigatedTo.
            _VerticalSectionPageResult = verticalSectionPageResult as VerticalSectionPageResult;
            _tortenexPage = _VerticalSectionPageResult?.TortenexPage;

            // Change subscriptions are added only under the same condition OnNavigatedFrom checks
            // before removing them, which keeps the two sides paired.
            if (HasValidLayoutRules())
            {
                _viewModel.Model.PropertyChanged += Model_PropertyChanged;
                _viewModel.Model.CustomFields.MapChanged += CustomFields_MapChanged;
            }

            // For account detail pages whose describe config has dynamic attributes, the view
            // model loads that data before the body is built, because buildPageBody reads the same
            // config.
            if (_viewModel is VMAccountDetail)
            {
                var describePage = SeltaVo.View.Metadata.DescribePageBuilder.CreatePageConfig(_viewModel.SObjectName, _viewModel.RecordTypeId, eObjectState.Detail, _viewModel.CountryCode);
                if (describePage is DescribeAccountPage && (describePage as DescribeAccountPage).HasDynamicAttributes)
                {
                    (_viewModel as VMAccountDetail).SetDynamicAttributeData();
                }
            }

            // An initialization error from the view model takes precedence over the missing-page
            // and configuration checks, and only an error title bar is shown.
            if (!string.IsNullOrEmpty(_viewModel.InitializationError))
            {
                BuildErrorTitleBar(_viewModel.InitializationError);
                return;
            }

            // A null page object means the initializer produced no usable page, and the
            // no-permission message is shown instead of a body.
            if (_tortenexPage == null)
            {
                //no access or can't load
                BuildErrorTitleBar(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_PERMISSION,
                                                                                MessageCatalogConstants.MSG_CAT_COMMON, "Your account does not have all the required permissions."));
                return;
            }

            // Only the first configuration error is shown in the title bar.
            if (_tortenexPage.DescribePage.HasConfigurationError())
            {
                BuildErrorTitleBar(_tortenexPage.DescribePage.ConfigurationErrors[0]);
                return;
            }

            // The flag is set before BuildPage, so it is already true while the body, rules and
            // title bar are being built.
            _hasPageLoadedSucessfully = true;
            this.BuildPage();

            //Add validation error banner after build page to remove any errors populated during build
            InfoBar validationErrorBanner = _tortenexPage.BuildValidationErrorsInfoBar();
            if (validationErrorBanner != null)
            {
                // BuildPage has already set _extraCtrl at this point. The banner gets a 16 top
                // margin when there is no extra element and 8 when there is one.
                validationErrorBanner.Margin = (_extraCtrl is null) ? new Thickness(16, 16, 16, 0) : new Thickness(16, 8, 16, 0);  //add top margin if there's no extra element
                ErrorBarHolder.Children.Add(validationErrorBanner);
            }

            //Pass in scrollviewer to validation object callout, so that we can get callout location with respect to scrollviewer, not resized visualtree
            _tortenexPage.TortenexPageScrollViewer = _scrollViewer;

            //Add keyboard handler
            SetupInputPane();
        }

        /// <summary>
        /// Called once for each successful build; the matching removal happens in OnNavigatedFrom,
        /// and only when App.WindowHandle is non-zero.
        /// </summary>
        private void SetupInputPane()
        {
            InputPaneInterop.GetForWindow(App.WindowHandle).Showing += VerticalSectionPage_Showing;
            InputPaneInterop.GetForWindow(App.WindowHandle).Hiding += VerticalSectionPage_Hiding;

        }
        
        private bool HasValidLayoutRules()
        {
            // All three conditions must hold: a rules list exists, it is non-empty, and the view
            // model has a model. An empty rules list counts as no rules.
            var hasValidLayoutRules = _tortenexPage?.LayoutRules != null && _tortenexPage.LayoutRules.Count > 0 && _viewModel?.Model != null;


            return hasValidLayoutRules;
        }
        
        /// <summary>
        /// Executes the layout rules.
        /// </summary>
        private void ExecuteLayoutRules()
        {
            if (!HasValidLayoutRules())
                return;

            // Rules run in list order against the model. A later rule sees any state set by an
            // earlier one.
            foreach (LayoutRule rule in _tortenexPage.LayoutRules)
            {
                rule.ExecuteRule(_viewModel.Model);
            }
        }

        private void VerticalSectionPage_Hiding(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            // When the view model shows the contract partner view, the keyboard closing restores
            // the alignment and height limit that the Showing handler had set.
            if (_viewModel.RelatedObjToDisplay == "contract_partner__v")
            {
                FrameworkElement sectionView = (_viewModel as VMContract).ContractPartnerObjView.GetView();
                sectionView.VerticalAlignment = VerticalAlignment.Stretch;
                sectionView.MaxHeight = double.PositiveInfinity;
            }

            // The input pane is asked to keep the focused element visible both when it shows and
            // when it hides.
            args.EnsuredFocusedElementInView = true;
        }

        /// <summary>
        /// Builds a minimal title bar containing a back button and the error text, used in place of
        /// the full page when loading fails.
        /// </summary>
        private void BuildErrorTitleBar(string errorMsg)
        {
            VMTortenexTitlebar titleBarModel = new VMTortenexTitlebar();
            TortenexTitlebar titleBar = new TortenexTitlebar();
            titleBar.DataContext = titleBarModel;
            titleBar.SetBackground(null);

            // Two columns: an auto-sized one for the back button and a star column that gives the
            // rest of the width to the message.
            titleBar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            titleBar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            var backButton = new DSButton() { DSButtonType = DSButtonType.Secondary, DSIconType = DSIconType.Chevron_Left, DSButtonStyle = DSButtonStyle.Default };
            NavigationService navigationservice = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService;
            AutomationProperties.SetName(backButton, navigationservice.GetPreviousPageName());
            // The binding has no Source, so GobackCommand resolves against the DataContext the
            // title bar received, which is a fresh VMTortenexTitlebar.
            Binding cmdBinding = new Binding() { Path = new PropertyPath("GobackCommand"), Mode = BindingMode.OneWay };
            backButton.SetBinding(ButtonBase.CommandProperty, cmdBinding);
            titleBar.LeftPanel.Children.Add(backButton);
            Grid.SetColumn(backButton, 0);

            // The message is styled with the Heading5 typography resource and centered vertically
            // within the title bar row.
            var nameTextBlock = new TextBlock() { Text = errorMsg, Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.Heading5), VerticalAlignment = VerticalAlignment.Center };
            titleBar.LeftPanel.Children.Add(nameTextBlock);
            Grid.SetColumn(nameTextBlock, 1);

            TitleBarHolder.Children.Add(titleBar);
        }

        /// <summary>
        /// Decides whether the next list resize should scroll the focused element into view, and
        /// shrinks the contract partner view so it fits above the keyboard.
        /// </summary>
        private async void VerticalSectionPage_Showing(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            var focusedelement = FocusManager.GetFocusedElement();
            bool needsresize = true;
            if (focusedelement is FrameworkElement felement)
            {
                try
                {
                    // Focus inside a Popup means the list should not scroll. If the ancestor
                    // lookup throws, the exception is ignored and needsresize stays true.
                    var popups = felement.GetAncestorsOfType<Popup>();
                    if (popups is not null && popups.Count() > 0)
                    {
                        needsresize = false;
                    }
                    else
                        needsresize = true;
                }
                catch
                {
                }
            }

            // The contract partner view always arms the scroll, even when focus is in a popup.
            if (needsresize || _viewModel.RelatedObjToDisplay == "contract_partner__v")
                _checkResize = true;
            // Only the height of the occluded rectangle is used, as the amount of space the
            // keyboard takes.
            double keyboardY = args.OccludedRect.Height;            
            args.EnsuredFocusedElementInView = true;
            double currHt;
            if (_viewModel.RelatedObjToDisplay == "contract_partner__v")
            {
                currHt = (_viewModel as VMContract).ContractPartnerObjView.GetView().ActualHeight;
            }
            else
            {
                currHt = tortenexPageBody.ActualHeight;
            }

            // The layout change is forced onto the UI thread, and any exception while resizing is
            // ignored.
            ThreadingUtil.ForceOnUI(() =>
            {
                try
                {
                    if (_viewModel.RelatedObjToDisplay == "contract_partner__v")
                    {
                        FrameworkElement sectionView = (_viewModel as VMContract).ContractPartnerObjView.GetView();
                        sectionView.VerticalAlignment = VerticalAlignment.Top;
                        // The new height is the view's current height minus the keyboard height
                        // plus 70. For example, 800 − 300 + 70 gives a MaxHeight of 570; Hiding
                        // resets it to infinity.
                        sectionView.MaxHeight = currHt - keyboardY + 70;
                    }
                }
                catch (System.Exception)
                {
                }
            });
        }

        /// <summary>
        /// Returns the space between the focused element's bottom edge and keyboardY, clamped at
        /// zero. For example, keyboardY 500 with a bottom of 420 gives 80, and a bottom of 560
        /// gives 0.
        /// </summary>
        private double CalculateOffsetBetweenControlAndKeyboard(double keyboardY)
        {
            Rect elementRect = ViewUtils.GetElementRect(FocusManager.GetFocusedElement() as FrameworkElement);
            double offset = keyboardY - elementRect.Bottom;
            if (offset < 0)
                offset = 0;

            return offset;
        }

        /// <summary>
        /// Builds the page.
        /// </summary>
        public void BuildPage()
        {
            // The body goes first because layout rules work on the ToggleSection views that
            // building the body creates.
            buildPageBody();
            
            ExecuteAndApplyLayoutRules();

            //Add buttons last. In detailpage builder we'll need to have created the view objects first. Note that these buttons shouldn't be part of the ToggleSections list
            _VerticalSectionPageResult.TortenexPage.BuildAdditionalEditPopups();

            // The title bar and extra elements are added after the body. _extraCtrl must be set
            // before the validation banner margin is chosen in PrepageVericalPageAfterGettingData.
            AddTitlebar();

            AddExtraElements();
        }

        /// <summary>
        /// Adds the page's extra element above the list and makes its grid visible. If the builder
        /// returns null, the grid keeps its XAML visibility.
        /// </summary>
        private void AddExtraElements()
        {
            _extraCtrl = _tortenexPage.BuildExtraElements();
            if (_extraCtrl is not null)
            {
                ExtraElementGrid.Children.Add(_extraCtrl);
                ExtraElementGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Detaches the extra element only if it is still a child of the grid, then clears the
        /// reference so a later build starts fresh.
        /// </summary>
        private void RemoveExtraElement()
        {
            if (_extraCtrl is not null && ExtraElementGrid.Children.Contains(_extraCtrl))
            {
                ExtraElementGrid.Children.Remove(_extraCtrl);
            }
            _extraCtrl = null;
        }

        /// <summary>
        /// CachedTitlebarType.None and a null argument ask TitlebarUtils for a title bar based only
        /// on the page object. A null result means the page gets no title bar.
        /// </summary>
        private void AddTitlebar()
        {
            _titleBar = SeltaVo.View.Utility.TitlebarUtils.GetTitlebar(SeltaVo.View.Utility.CachedTitlebarType.None, null, _tortenexPage);

            _titleBar?.AddTitlebar(_viewModel, TitleBarHolder, 0);
        }

        /// <summary>
        /// Detaches the title bar and drops the reference, so a later AddTitlebar starts from
        /// nothing.
        /// </summary>
        private void RemoveTitlebar()
        {
            _titleBar?.RemoveTitlebar(TitleBarHolder);
            _titleBar = null;
        }

        /// <summary>
        /// Builds the page body.
        /// </summary>
        private void buildPageBody()
        {
            // Fills _sectionItems and tortenexPageBody from the page's sections, related lists and
            // additional views, and collects every section field into the view model.
            if (_tortenexPage == null)
                return;

            // Configuration errors are shown as plain list items in place of any sections.
            if (_tortenexPage.DescribePage.ConfigurationErrors.Count > 0)
            {
                _sectionItems.AddRange(_tortenexPage.DescribePage.ConfigurationErrors);
                return;
            }

            if (_viewModel.Model == null)
                return;

            if (_viewModel is VMCallReport)
            { 
                // Call report pages are limited to a body width of 1200.
                tortenexPageBody.MaxWidth = 1200;                
            }

            // Zoom entries are cleared before the section loop runs, and the page width is set
            // before any section is built.
            _sectionsZoom.Clear();
            _tortenexPage.PageWidth = SeltaVo.View.Utility.ViewUtils.GetVerticalPageWidth();

            // User detail view models keep the list header from the XAML; every other view model
            // supplies its own header.
            if (!(_viewModel is SeltaVo.ViewModel.UserDetail.VMUserDetail))
            {
                itemListView.Header = _viewModel.GetDetailPageListViewHeader();
            }
            
            // In overlay mode the validation banner goes in as a list item before any section.
            if (_viewModel.IsInOverlayMode)
            {
                ListViewItem validationErrorBanner = _tortenexPage.BuildValidationErrorBanner();
                if (validationErrorBanner != null)
                {
                    _sectionItems.Add(validationErrorBanner);
                }
            }

            List<string> dynamicattributesectionspos = null;
            bool isdynamicattribute = false;
            bool areDynamicAttributesBuilt = false;

            // The same describe config is read again here. A non-account config casts to null and
            // turns dynamic attributes off.
            SeltaVo.View.Metadata.DescribeAccountPage dynamicAttributesSectionsInfo = SeltaVo.View.Metadata.DescribePageBuilder.CreatePageConfig(_viewModel.SObjectName, _viewModel.RecordTypeId, eObjectState.Detail, _viewModel.CountryCode) as SeltaVo.View.Metadata.DescribeAccountPage;
            if (dynamicAttributesSectionsInfo != null && dynamicAttributesSectionsInfo.HasDynamicAttributes)
            {
                isdynamicattribute = true;
                dynamicattributesectionspos = dynamicAttributesSectionsInfo.SectionsBeforeDynamicAttributes;
            }

            Dictionary<string, VMField> allVmFields = new Dictionary<string, VMField>();
            int currindex = 0;
            // VSections and VControls are merged with LINQ Union, which removes duplicates.
            // Sections without a describe section are dropped, and the rest are ordered by
            // SortingIndex.
            foreach (TortenexSection currSection in (_tortenexPage.VSections.Union<TortenexSection>(_tortenexPage.VControls).Where(x => x.DescribeSection?.DescrSection != null)).OrderBy<TortenexSection, int>(x => x.DescribeSection.DescrSection.SortingIndex))
            {
                if (currSection.ToRender() == Visibility.Collapsed)
                {
                    continue;
                }
                // Dynamic attribute sections go in just before the first rendered section whose
                // title is not listed as coming before them. With the list [A, B] and sections A,
                // B, C, they are built before C. This never happens in Create state.
                if (isdynamicattribute && !areDynamicAttributesBuilt && currSection.DescribeSection != null && 
                    dynamicattributesectionspos != null && 
                    !dynamicattributesectionspos.Contains(currSection.DescribeSection.Title) && _viewModel.VMState != eObjectState.Create)
                {
                    BuildDyanmicAttributeSections(allVmFields);
                    areDynamicAttributesBuilt = true;
                }

                int separatorInBetween = 16; // separator between elements

                // Every user detail section that renders and gets this far takes the next index,
                // even one whose toggle view turns out to be null below.
                if (currSection is  SeltaVo.View.UserDetail.UserDetailSection userdetailSection)
                {
                    userdetailSection.SectionIndex = currindex++;
                }
                if (!currSection.IsMultipartPartSection)
                {
                    UIElement sectionView = currSection.BuildToggleSection(new Thickness(16, 16, 16, 0), _viewModel);
                    // A null view skips the section completely, so its fields are not added to
                    // allVmFields.
                    if (sectionView == null)
                    {
                        continue;
                    }
                    // Expanders keep their own margins except the bottom one, which becomes the 16
                    // separator, and they get a white background.
                    if (sectionView is SeltaVo.View.Controls.Expander expander)
                    {
                        expander.Background = new SolidColorBrush(Microsoft.UI.Colors.White);
                        Thickness expanderMargin = expander.Margin;
                        expanderMargin.Bottom = separatorInBetween;
                        expander.Margin = expanderMargin;
                    }
                    else if (sectionView is Grid grid)
                    {
                        sectionView = new Grid()
                                  {
                                      Margin = new Thickness(0, 0, 0, separatorInBetween),
                                      Background = new SolidColorBrush(Microsoft.UI.Colors.White),
                                      Children = { sectionView }
                                  };
                    }

                    // Fields are keyed by their definition name, and a later field with the same
                    // name replaces the earlier one. AddedVMFields are written second, so they win
                    // over VMFields that share a name.
                    foreach (VMField vmField in currSection.VMFields)
                    {
                        allVmFields[vmField.DescribeControl.DefnField.Name] = vmField;
                    }
                    foreach (VMField vmField in currSection.AddedVMFields)
                    {
                        allVmFields[vmField.DescribeControl.DefnField.Name] = vmField;
                    }

                    // The section view is added before its zoom entry, so _sectionItems.Count − 1
                    // below is the index of this view.
                    _sectionItems.Add(sectionView);
                    //Setting display string as the same of the title
                    if (_sectionsZoom.Count == 0)
                    {
                        // The first zoom entry is always the generic details title from the
                        // message catalog, added before the first section entry.
                        string displayString = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_PAGE_LAYOUT_TITLE, MessageCatalogConstants.MSG_CAT_COMMON, "Details");
                        _sectionsZoom.Add(new ZoomInfo(displayString, false, 0, 0, _viewModel.ModuleName));
                    }

                    // Only expander sections get their own zoom entry, with the expander header as
                    // the label; wrapped grids get none.
                    if (sectionView is SeltaVo.View.Controls.Expander)
                        _sectionsZoom.Add(new ZoomInfo(((SeltaVo.View.Controls.Expander)sectionView).ExpanderHeader, true, 0, _sectionItems.Count - 1, _viewModel.ModuleName));
                }
                else
                {
                    // A multipart section adds several list items, and keeps adding or removing
                    // items later through the events subscribed below.
                    var sectionViews = currSection.BuildMultiPartElements(new Thickness(16, 16, 16, 0), _viewModel);
                    if (sectionViews?.Count > 0)
                    {
                        // Handlers are attached only when the section produced at least one view.
                        // OnNavigatedFrom detaches them from every multipart section.
                        currSection.MultipartElementAdded += CurrentSection_MultipartElementAdded;
                        currSection.MultipartElementRemoved += CurrentSection_MultipartElementRemoved;
                        currSection.MultipartElementsRefreshed += CurrentSection_MultipartElementsRefreshed;

                        _sectionItems.AddRange(sectionViews);
                        //Setting display string as the same of the title
                        if (_sectionsZoom.Count == 0)
                        {
                            string displayString = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_PAGE_LAYOUT_TITLE, MessageCatalogConstants.MSG_CAT_COMMON, "Details");
                            _sectionsZoom.Add(new ZoomInfo(displayString, false, 0, 0, _viewModel.ModuleName));
                        }

                        // The zoom entry for a multipart section points at the last of the items
                        // that section just added.
                        _sectionsZoom.Add(new ZoomInfo(currSection.DescribeSection.Title, true, 0, _sectionItems.Count - 1, _viewModel.ModuleName));
                    }
                }
            }

            // When every rendered section was listed as coming before the dynamic attributes,
            // those sections are added here, after the last section.
            if (isdynamicattribute && !areDynamicAttributesBuilt && _viewModel.VMState != eObjectState.Create)
            {
                BuildDyanmicAttributeSections(allVmFields);
                areDynamicAttributesBuilt = true;
            }

            // The view model receives the complete field map only after the dynamic attribute
            // sections have had their chance to use it.
            _viewModel.SetVMFields(allVmFields);

            // Related lists come after all sections. In view mode they become list items with zoom
            // entries; otherwise they go straight into the body grid.
            foreach (TortenexRelatedList currRelList in _tortenexPage.VRelatedLists)
            {
                if (currRelList.ToRender() == Visibility.Collapsed)
                {
                    continue;
                }

                //add related list section as list item
                //zoombar for view mode
                FrameworkElement uicontrol = currRelList.buildRelatedListUI();
                if (_tortenexPage.ViewMode)
                {
                    _sectionItems.Add(uicontrol);
                    // The label is the title plus the row count, so a title of Calls with 3 rows
                    // reads "Calls (3)". Unlike section entries, the item index goes in the third
                    // argument here.
                    _sectionsZoom.Add(new ZoomInfo(currRelList.DescribeControl.Title + " (" + currRelList.RowsCount.ToString() + ")", false, _sectionItems.Count - 1, 0, currRelList.DescribeControl.ObjectName));
                }
                //for edit mode
                else
                {
                    // In edit mode the related list spans five grid columns, and its visibility
                    // follows the binding the related list supplies.
                    uicontrol.SetValue(Grid.ColumnSpanProperty, 5);
                    tortenexPageBody.Children.Add(uicontrol);

                    uicontrol.SetBinding( UIElement.VisibilityProperty, currRelList.GetVisibilityBinding());
                }
            }

            // Each additional view is added to the body and shown or hidden by converting the view
            // model's RelatedObjToDisplay against that view's name.
            foreach (IObjectView objectView in _tortenexPage.GetAdditionalViews())
            {
                FrameworkElement uiView = objectView.GetObjectView();
                // The binding has no Source, so RelatedObjToDisplay resolves against the
                // DataContext the view inherits.
                uiView.SetBinding(UIElement.VisibilityProperty, new Binding() { Path = new PropertyPath("RelatedObjToDisplay"), Converter = new RelatedListTabVisibility(), ConverterParameter = objectView.GetViewName() });
                
                uiView.SetValue(Grid.ColumnSpanProperty, 5);
                tortenexPageBody.Children.Add(uiView);
            }
        }

        /// <summary>
        /// Receives only the fields collected so far, which are those from sections placed before
        /// the dynamic attributes. Nothing is added when the builder returns null or an empty list.
        /// </summary>
        private void BuildDyanmicAttributeSections(Dictionary<string, VMField> allVmFields)
        {
            List<UIElement> sections = SeltaVo.View.AccountDetail.DynamicAttributeSections.BuildDyanmicAttributeSections(allVmFields, _tortenexPage, false, _viewModel);

            if (sections != null && sections.Count > 0)
            {
                _sectionItems.AddRange(sections);
            }
        }

        /// <summary>
        /// New multipart items go directly after lastElement. With lastElement at index 4, they
        /// start at 5. A null lastElement inserts from index 0.
        /// </summary>
        private void CurrentSection_MultipartElementAdded(object sender, (List<object> toBeAdded, object lastElement) e)
        {
            int insertionPosition = -1;
            if (e.lastElement != null)
            {
                insertionPosition = _sectionItems.IndexOf(e.lastElement);
            }

            // A single item goes through Insert and several items through InsertRange, with the
            // same insertion position either way.
            if (e.toBeAdded.Count == 1)
            {
                _sectionItems.Insert(insertionPosition + 1, e.toBeAdded[0]);
                return;
            }
            _sectionItems.InsertRange(insertionPosition + 1, e.toBeAdded);
        }

        /// <summary>
        /// A single item goes through Remove and several items through RemoveRange.
        /// </summary>
        private void CurrentSection_MultipartElementRemoved(object sender, List<object> toBeRemoved)
        {
            if (toBeRemoved.Count == 1)
            {
                _sectionItems.Remove(toBeRemoved[0]);
                return;
            }
            _sectionItems.RemoveRange(toBeRemoved);
        }

        /// <summary>
        /// Removal happens first, and the position of lastElement is looked up afterwards.
        /// Reversing the order would use an index that the removal has shifted.
        /// </summary>
        private void CurrentSection_MultipartElementsRefreshed(object sender, (List<object> toBeRemoved, List<object> toBeAdded, object lastElement) e)
        {
            if (e.toBeRemoved != null)
            {
                _sectionItems.RemoveRange(e.toBeRemoved);
            }

            if (e.toBeAdded != null)
            {
                int insertionPosition = -1;
                if (e.lastElement != null)
                {
                    insertionPosition = _sectionItems.IndexOf(e.lastElement);
                }
                _sectionItems.InsertRange(insertionPosition + 1, e.toBeAdded);
            }
        }

        /// <summary>
        /// Right-tapping and holding the back button both open the navigation history at that
        /// button.
        /// </summary>
        private void backButton_RightTapped(object sender, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
        {
            NavigationHistoryUtils.ShowNavigationHistory(sender, e);
        }

        private void backButton_Holding(object sender, Microsoft.UI.Xaml.Input.HoldingRoutedEventArgs e)
        {
            NavigationHistoryUtils.ShowNavigationHistory(sender, e);
        }

        /// <summary>
        /// A tap navigates back through the service resolved in the constructor.
        /// </summary>
        private void GoBack(object sender, TappedRoutedEventArgs e)
        {
            _navigationService.GoBack();
        }

        /// <summary>
        /// The list's template is only in the visual tree once it has loaded, so the scroll viewer
        /// is looked up here and not in the constructor.
        /// </summary>
        private async void ItemListView_Loaded(object sender, RoutedEventArgs e)
        {
            _scrollViewer = FindScrollViewer(itemListView);
        }

        /// <summary>
        /// Expects the list's first visual child to be a Border whose Child is the ScrollViewer.
        /// Any other template shape returns null.
        /// </summary>
        private ScrollViewer FindScrollViewer(Selector listView)
        {
            ScrollViewer scrollViwer = null;
            if (listView != null)
            {
                var innerBorder = VisualTreeHelper.GetChild(listView, 0) as Border;
                if (innerBorder != null)
                {
                    scrollViwer = innerBorder.Child as ScrollViewer;
                }
            }

            return scrollViwer;
        }

        /// <summary>
        /// Navigated from.
        /// </summary>
        /// <param name="e">The <see cref="NavigationEventArgs"/> instance containing the event data.</param>
        protected async override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Teardown runs in a fixed order: modals, the initializer's NavigateFromPage,
            // multipart handlers, input pane handlers, layout rule handlers, and then the title
            // bar, extra element and validation popup.
            base.OnNavigatedFrom(e);

            // Each modal is torn down and its field cleared, so a later OnNavigatedTo creates new
            // modal controls.
            if (this._tortenexModal != null)
            {
                this._tortenexModal.Teardown();
                this._tortenexModal = null;
            }

            if (this._progressModal != null)
            {
                this._progressModal.Teardown();
                this._progressModal = null;
            }

            // Unsubscribing from events happens only after this await finishes, so handlers can
            // still run while NavigateFromPage is in progress.
            VerticalSectionPageInitializer pageInitializer = new VerticalSectionPageInitializer();
            await pageInitializer.NavigateFromPage(_VerticalSectionPageResult);

            // Handlers are removed from every multipart section, including those that never had
            // them attached because they built no views.
            if (_tortenexPage != null && _tortenexPage.VSections != null)
            {
                //Some multipart parts are interested in the events of its sibling.
                foreach (var section in _tortenexPage.VSections.Union<TortenexSection>(_tortenexPage.VControls).Where(section => section.IsMultipartPartSection))
                {
                    section.MultipartElementAdded -= CurrentSection_MultipartElementAdded;
                    section.MultipartElementRemoved -= CurrentSection_MultipartElementRemoved;
                    section.MultipartElementsRefreshed -= CurrentSection_MultipartElementsRefreshed;
                }
            }

            // The input pane is looked up only when the application has a window handle.
            if (App.WindowHandle != IntPtr.Zero)
            {
                InputPane panel = InputPaneInterop.GetForWindow(App.WindowHandle);
                if (panel != null)
                {
                    panel.Showing -= VerticalSectionPage_Showing;
                    panel.Hiding -= VerticalSectionPage_Hiding;
                }
            }

            // This is the same check used when the handlers were attached. It only matches if the
            // rules and the model have not changed since then.
            if (HasValidLayoutRules())
            {
                _viewModel.Model.PropertyChanged -= Model_PropertyChanged;
                _viewModel.Model.CustomFields.MapChanged -= CustomFields_MapChanged;
            }

            // The title bar and extra element are detached so that the next build of this page
            // instance adds fresh ones.
            RemoveTitlebar();
            RemoveExtraElement();
            _tortenexPage?.CleanupValidationErrorsPopup();
        }

        /// <summary>
        /// The load event is forwarded to the view model, with the page as sender, when one is set.
        /// </summary>
        private void pageRoot_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel?.Loaded(sender);
        }

        /// <summary>
        /// Keeps the remote meeting section as wide as the list and, once after the keyboard
        /// appears, scrolls the focused element into view.
        /// </summary>
        private void itemListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (RemoteMeetingInfoSection.Visibility == Visibility.Visible)
            {
                RemoteMeetingInfoSection.Width = e.NewSize.Width;
            }
            // The work is done only when the keyboard Showing handler has set the flag; any
            // exception while scrolling is ignored.
            if (_checkResize)
            {
                try
                {
                    var focusedElement = FocusManager.GetFocusedElement();
                    if (focusedElement is FrameworkElement fElement)
                    {
                        ScrollViewer scrollviewer = null;
                        GeneralTransform transform;
                        // For the contract partner view, the element position is measured against
                        // that view's items panel and its own scroll viewer, when one is found.
                        if (_viewModel.RelatedObjToDisplay == "contract_partner__v")
                        {
                            var sectionView = (_viewModel as VMContract).ContractPartnerObjView.GetSectionView();
                            scrollviewer = FindScrollViewer(sectionView);
                            transform = fElement.TransformToVisual(sectionView.ItemsPanelRoot);
                        }
                        else
                        {
                            transform = fElement.TransformToVisual(itemListView.ItemsPanelRoot);
                        }
                        // The origin of the focused element, turned into the coordinates of the
                        // items panel, gives the top of its rectangle.
                        Point currPoint = transform.TransformPoint(new Point());

                        Rect currRect = new Rect(currPoint, new Size(fElement.ActualWidth, fElement.ActualHeight));
                        // Without a section scroll viewer, the page list's viewport height is
                        // used.
                        var viewportHeight = scrollviewer == null ? _scrollViewer.ViewportHeight : scrollviewer.ViewportHeight;
                        //ignore the header
                        double verticalPosition = currRect.Bottom + 10 - viewportHeight;
                        // The target offset is the element's bottom plus 10 minus the viewport
                        // height, clamped at 0. A bottom of 900 in a 600-high viewport scrolls to
                        // 310.
                        if (verticalPosition < 0)
                            verticalPosition = 0;

                        // The section's own scroller is used only for the contract partner view
                        // when it was found; otherwise the page list scrolls.
                        if (_viewModel.RelatedObjToDisplay == "contract_partner__v" && scrollviewer != null)
                            scrollviewer.ChangeView(null, verticalPosition, null, true);
                        else
                            _scrollViewer.ChangeView(null, verticalPosition, null, true);
                    }

                }
                catch
                {
                }

                // Cleared even when scrolling failed, so later size changes do nothing until the
                // keyboard shows again.
                _checkResize = false;
            }
        }
    }
}
