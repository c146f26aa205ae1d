/*
 * Shows an account's or child account's product ratings as two lists, products and detail topics,
 * with a strip of group tabs above them. Navigating in builds a view model from the navigation
 * parameter, attaches the title and sunrise bars and places the view model's own list views into
 * holder panels; navigating away saves metrics and removes the bars. Changing the group tab saves
 * metrics and rebinds the lists. Editing detail groups through a modal adds or removes tabs and
 * then rebuilds the view model from scratch. A converter maps an enum value to a bool by comparing
 * it with an enum name given as the converter parameter.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using SeltaVo.View.Utility;
using SeltaVo.Settings;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ValroNor;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View
{
    public sealed partial class ProductRatings : Page, IModalPage
    {
        private INavigationService _navigationService;
        private VMProductRatings _viewModel;
        private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
        /// <summary>
        /// The two list views are owned by the view model; the page keeps references so it can set
        /// headers and test their Items in update.
        /// </summary>
        private ListView _topicListView;
        private ListView _productListView;
        /// <summary>
        /// Stays false until Page_Loaded or the end of refreshPageView; while it is false, group
        /// selection changes skip SaveMetrics.
        /// </summary>
        private bool _pageLoaded = false;
        /// <summary>
        /// Set once a VMChildAccount parameter arrives and never reset; it chooses the view model
        /// constructor and which cached title and sunrise bar is used.
        /// </summary>
        private bool _isChildAccountView;
        /// <summary>
        /// Carries IsProductSelected across the view model replacement in refreshPageView.
        /// </summary>
        private bool saveToggleState = true;
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public ProductRatings()
        {
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // On back navigation an existing view model is kept and only the bars removed on
            // leave are added again.
            if (e.NavigationMode == NavigationMode.Back && _viewModel != null)
            {
                AddTitlebar();
                AddSunrisebar();
                return;
            }
           
            // Any other parameter is treated as an account detail; the `as` cast below yields null
            // if the parameter is neither type.
            if (e.Parameter is VMChildAccount)
            {
                _isChildAccountView = true;
            }
            
            if (_isChildAccountView)
            {
                _viewModel = new VMProductRatings(e.Parameter as VMChildAccount);
            }
            else
            {
                _viewModel = new VMProductRatings(e.Parameter as VMAccountDetail);
            }

            DataContext = _viewModel;

            // When the setting is true, the Edit panel stays hidden; update may also hide it later
            // when no groups exist.
            var disable_edit_account_metrics_tab = TortenexSettings.GetBooleanWithDefault("disable_edit_account_metrics_tab__v");
            if (disable_edit_account_metrics_tab)
            {
                EditGroupsButtonPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                EditGroupsButtonPanel.Visibility = Visibility.Visible;
                EditGroupsButton.Text = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_EDIT,
                    MessageCatalogConstants.MSG_CAT_COMMON, "Edit");
            }

            AddTitlebar();
            AddSunrisebar();

            // Products starts checked and Detail Topics unchecked, so the first update shows only
            // the products list. Both states must be set before BuildPage because update reads
            // IsChecked.Value.
            ToggleProductsButton.Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_PRODUCTS, MessageCatalogConstants.MSG_CAT_COMMON, "Products");
            ToggleProductsButton.IsChecked = true;
            ToggleDetailTopicsButton.Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_RATINGS_DETAIL_TOPICS, MessageCatalogConstants.MSG_CAT_MYSETUP, "Detail Topics");
            ToggleDetailTopicsButton.IsChecked = false;

            BuildPage();
        }

        private void AddSunrisebar()
        {
            TortenexSunrisebar sunrisebar = GetSunrisebar();
            sunrisebar?.AddSunrisebar(_viewModel, SunriseBarHolder, 0);
            // Marks this page's header as the selected one in the sunrise bar just added at
            // position 0.
            sunrisebar?.SelectHeaderByName("Ratings_vod");
        }
        private void RemoveSunrisebar()
        {
            TortenexSunrisebar sunrisebar = GetSunrisebar();
            sunrisebar?.RemoveSunrisebar(SunriseBarHolder);
        }
        private TortenexSunrisebar GetSunrisebar()
        {
            // A child account keys the cached bar by its record type and id; an account also
            // passes kol_cda__v, which is null when the model is not an MAccount.
            if  (_isChildAccountView)
            {
                return SunrisebarUtils.GetSunrisebar(
                    CachedSunrisebarType.ChildAccountDetail,
                    _viewModel.ChildAccountVM.RecordTypeId,
                    _viewModel.ChildAccountVM.Model.id);
            }
                    
            return SunrisebarUtils.GetSunrisebar(
                CachedSunrisebarType.AccountDetail,
                _viewModel.DataContext?.RecordTypeId,
                _viewModel.DataContext?.Model?.id,
                (_viewModel.DataContext?.Model as MAccount)?.kol_cda__v);
        }

        private void AddTitlebar()
        {
            TortenexTitlebar titlebar = GetTitlebar();
            if (titlebar != null)
            {
                titlebar.AddTitlebar(_viewModel, TitleBarHolder, 0);
            }
        }

        private void RemoveTitlebar()
        {
            TortenexTitlebar titlebar = GetTitlebar();
            if (titlebar != null)
            {
                titlebar.RemoveTitlebar(TitleBarHolder);
            }
        }

        /// <summary>
        /// Uses the same child or account split as GetSunrisebar, but keyed only by the record id.
        /// </summary>
        private TortenexTitlebar GetTitlebar()
        {
            if (_isChildAccountView)
            {
                return TitlebarUtils.GetTitlebar(CachedTitlebarType.ChildAccountDetail,
                    _viewModel.ChildAccountVM.Model.id);
            }
            else
            {
                return TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountDetail,
                    _viewModel.DataContext?.Model?.id);
            }
        }

        /// <summary>
        /// Metrics are saved before the bars are removed; on back navigation OnNavigatedTo re-adds
        /// the bars and reuses this view model.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            savePage();
            RemoveTitlebar();
            RemoveSunrisebar();
        }

        private void savePage()
        {
            if (_viewModel != null)
                _viewModel.SaveMetrics();
        }

        public void BuildPage()
        {                
            buildPageBody();
            buildNavigationHistoryFlyout();
        }

        #region NavigationHistory

        private void buildNavigationHistoryFlyout()
        {
        }

        #endregion
        /// <summary>
        /// Each list view gets its view model border as its header, is placed into its holder, and
        /// then update sets which holders and placeholder are visible.
        /// </summary>
        private void buildPageBody()
        {           
            _topicListView = _viewModel.TopicListView;
            _topicListView.Header = _viewModel.TopicBorder;
            TopicListViewHolder.Children.Add(_topicListView);

            _productListView = _viewModel.ProductListView;
            _productListView.Header = _viewModel.ProductBorder;
            ProductListViewHolder.Children.Add(_productListView);

            update();
        }

        /// <summary>
        /// Saves metrics for the group being left before SelectedGroup changes, but only once the
        /// page has loaded.
        /// </summary>
        private void GroupsGridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_pageLoaded)
            {
                _viewModel.SaveMetrics();
            }
            if (_viewModel.GroupNames.Count > 0)
            {
                if (GroupsGridView.SelectedIndex == -1) //this is needed when user delete all Detail Group tabs
                {
                    GroupsGridView.SelectedIndex = 0;
                }
                // When the common tab is shown, index 0 is that tab and maps to an empty group
                // name; otherwise the selected item's text is the group name.
                if (GroupsGridView.SelectedIndex == 0 && !_viewModel.IsCommonTabHidden)
                    _viewModel.SelectedGroup = "";
                else
                    _viewModel.SelectedGroup = GroupsGridView.SelectedItem.ToString();
            }

            // re-select topic and product
            _topicListView.ItemsSource = _viewModel.TopicListView.ItemsSource;
            // The view model may have produced a new source for the chosen group, so source and
            // template are copied over before visibility is recomputed.
            _topicListView.ItemTemplate = _viewModel.TopicListView.ItemTemplate;
            _productListView.ItemsSource = _viewModel.ProductListView.ItemsSource;
            _productListView.ItemTemplate = _viewModel.ProductListView.ItemTemplate;
            update();
        }

        /// <summary>
        /// A holder is visible only when its toggle is checked and its list has items. For example,
        /// Products checked with 3 items and Topics unchecked with 5 items shows only products and
        /// hides the placeholder. With both toggles unchecked but both lists filled, the else-if
        /// branch still shows the placeholder.
        /// </summary>
        private void update()
        {
            //found the list(Topics or Products) is empty, then lets hide the header border
            TopicListViewHolder.Visibility = (!ToggleDetailTopicsButton.IsChecked.Value || _topicListView.Items == null || _topicListView.Items.Count == 0) ? Visibility.Collapsed : Visibility.Visible;
            ProductListViewHolder.Visibility = (!ToggleProductsButton.IsChecked.Value || _productListView.Items == null || _productListView.Items.Count == 0) ? Visibility.Collapsed : Visibility.Visible;

            //if all tables(Products and Detail Topics ) are empty, Display noMetricsDiv
            if ((_productListView.Items == null || _productListView.Items.Count == 0)
                && (_topicListView.Items == null || _topicListView.Items.Count == 0))
            {
                TopicListViewHolder.Visibility = Visibility.Collapsed;
                ProductListViewHolder.Visibility = Visibility.Collapsed;
                NoMetricsCtrl.Visibility = Visibility.Visible;
            }
            else if (TopicListViewHolder.Visibility == Visibility.Collapsed && ProductListViewHolder.Visibility == Visibility.Collapsed)
            {
                NoMetricsCtrl.Visibility = Visibility.Visible;
            }
            else
            {
                NoMetricsCtrl.Visibility = Visibility.Collapsed;
            }

            // Update visibility of buttons
            if (_viewModel.AllGroupNames.Count == 0)
            {
                GroupsGridView.Visibility = Visibility.Collapsed;
                EditGroupsButtonPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The modal lists every group except entries whose Id fails IsSomething and the "edit"
        /// entry, with the current active groups preselected. A null comparer passed to ToHashSet
        /// selects the default string equality. Changes are applied only when the modal returns
        /// Success.
        /// </summary>
        private async void showDetailGroupsFlyout(object sender)
        {
            IMediaLibraryRootVMCommon modalHost = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();

            var editAccountListVM = ServiceLocator.Current.GetInstance<VMEditProductMetricsDetailGroups>();
            editAccountListVM.AvailableGroups = new ObservableCollection<Group>(_viewModel.AllGroupNames.Where(grp =>
            {
                return (grp.Id.IsSomething()) && !grp.Id.Equals("edit");
            }));
            editAccountListVM.SelectedDetailGroupIds = _viewModel.ActiveDetailGroups.ToHashSet(null);

            if ((await modalHost.ShowModal(editAccountListVM)) == ExecResult.Success)
            {
                updateDetailGroups(editAccountListVM.AvailableGroups, editAccountListVM.SelectedDetailGroupIds);
            }
        }

        private void updateDetailGroups(IList<Group> availableGroups, HashSet<string> selectedIds)
        {
            // Walking the ids in the modal's order keeps adds and removes in the order shown to
            // the user.
            var availableGroupIds = availableGroups.Select(x => x.Id).ToList(); // Order maintained here

            foreach (var groupId in availableGroupIds)
            {
                if (!(selectedIds.Contains(groupId)))
                {
                    if (_viewModel.ActiveDetailGroups.Contains(groupId))
                    {
                        // A deselected group that is active loses its tab, its active entry and
                        // its first matching entry in GroupNames.
                        _viewModel.DeleteGroupDetailTab(groupId);
                        _viewModel.ActiveDetailGroups.Remove(groupId);
                        //Fix queue issue when deleting - refresh
                        foreach (var activeGroup in _viewModel.GroupNames)
                        {
                            if (groupId.Equals(activeGroup.Id))
                            {
                                _viewModel.GroupNames.Remove(activeGroup);
                                // Stopping here matters: removing from GroupNames while
                                // enumerating it would fail on the next iteration.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (!_viewModel.ActiveDetailGroups.Contains(groupId))
                    {
                        _viewModel.AddGroupDetatilTab(groupId);
                        _viewModel.ActiveDetailGroups.Add(groupId); //Add Active Groups

                        // Add tab for group
                        var productGroup = new Group(groupId, _metadataDbService.GetObjectNameFromId("product__v",groupId));
                        var index = 0;
                        foreach (var currentGroup in _viewModel.GroupNames)
                        {
                            // Position 0 is never displaced, and the new tab goes before the first
                            // later tab whose name sorts after it, using culture-aware string
                            // comparison. Example: [Common, Alpha, Gamma] plus "Beta" gives index
                            // 1 after Common, 2 after Alpha, then a break at Gamma, so the result
                            // is [Common, Alpha, Beta, Gamma].
                            if (index > 0 && currentGroup.Name.CompareTo(productGroup.Name) > 0)
                            {
                                break;
                            }
                            else
                            {
                                index++;
                            }
                        }

                        _viewModel.GroupNames.Insert(index, productGroup);
                        // Ensures a tab is selected when the strip had no selection, for instance
                        // after every group was removed earlier.
                        if (GroupsGridView.SelectedIndex == -1 && _viewModel.GroupNames.Count > 0)
                        {
                            GroupsGridView.SelectedIndex = 0;
                        }
                    }

                }
            }

            // The page is rebuilt even if the loop changed nothing.
            refreshPageView();
        }

        /// <summary>
        /// Rebuilds the view model from the same account source after saving the current one.
        /// _pageLoaded is cleared first so that selection changes raised during the rebuild do not
        /// call SaveMetrics.
        /// </summary>
        private void refreshPageView()
        {
            _pageLoaded = false;
            savePage();
            if (_viewModel != null)
                saveToggleState = _viewModel.IsProductSelected;
            if (_viewModel.IsChildAccountProductMetrics)
            {
                _viewModel = new VMProductRatings(_viewModel.ChildAccountVM);
            }
            else
            {
                _viewModel = new VMProductRatings(_viewModel.DataContext);
            }
            _viewModel.IsProductSelected = saveToggleState;
            
            DataContext = _viewModel;
            if (_topicListView != null)
            {
                // Clearing the headers detaches the old view model's borders from the old list
                // views before the holders are emptied and new views are added.
                _topicListView.Header = null;
            }
                
            if (_productListView != null)
            {
                _productListView.Header = null;
            }
                
            TopicListViewHolder.Children.Clear();
            ProductListViewHolder.Children.Clear();


            buildPageBody();
            _pageLoaded = true;
        }

        /// <summary>
        /// The first tab is selected while _pageLoaded is still false, so any SelectionChanged
        /// raised by this does not save metrics.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // re-select first group
            if (_viewModel.GroupNames.Count > 0)
            {
                GroupsGridView.SelectedIndex = 0;
            }
            _pageLoaded = true;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// The guard matters because OnNavigatedTo sets IsChecked to true before BuildPage has
        /// created the list views, and update would dereference them.
        /// </summary>
        private void ToggleProductsButton_Checked(object sender, RoutedEventArgs e)
        {
            if (_productListView != null && _topicListView != null)
                update();
        }

        /// <summary>
        /// Same guard as the Products toggle; update rechecks both toggles whichever one changed.
        /// </summary>
        private void ToggleDetailTopicsButton_Checked(object sender, RoutedEventArgs e)
        {
            if (_productListView != null && _topicListView != null)
                update();
        }

        void EditGroupsButton_OnClick(object sender, RoutedEventArgs e)
        {
            showDetailGroupsFlyout(sender);
        }
    }

    /// <summary>
    /// Returns true when the bound enum value equals the member named by the parameter. UnsetValue
    /// is returned when the parameter is not a string or the value is not a defined member of its
    /// enum.
    /// </summary>
    public class ViewTypesEnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            String enumString = parameter as string;
            if (enumString == null)
                return DependencyProperty.UnsetValue;

            if (!Enum.IsDefined(value.GetType(), value))
                return DependencyProperty.UnsetValue;

            // The parameter is parsed against the value's own runtime enum type, while ConvertBack
            // always parses against ViewTypes.
            object enumValue = Enum.Parse(value.GetType(), enumString);

            return enumValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            var enumString = parameter as string;
            // Only a true bool writes a value back, so unchecking a control leaves the source
            // unchanged, and only the checked one sets the enum.
            if (parameter == null || !(value is bool isChecked && isChecked))
            {
                return DependencyProperty.UnsetValue;
            }

            return Enum.Parse(typeof(ViewTypes), enumString);
        }
    }
}
