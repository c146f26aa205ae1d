/*
 * Lets a user browse and pick email templates, narrowing the list through a stack of filter
 * expanders (products or detail groups, content type, language) and keeping its multi-selection in
 * step with the templates open in the parent tab. The view model supplies templates and the My
 * Setup product data; the expanders report filter values that LanguageOrSearchFilters_Changed
 * combines into a new ItemsSource. User selection changes go to the parent tab's EmailMediator,
 * while programmatic changes are hidden from it through the _syncMode flag or by detaching the
 * SelectionChanged handler. Expanders are built lazily when the filter grid loads and are rebuilt
 * only after _expanders is reset to null.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System.Linq;
using SeltaVo.ViewModel.Email;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using SeltaVo.Utils;
using SeltaVo.Settings;
using SeltaVo.Model;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using Windows.UI.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using VelreVo;

namespace SeltaVo.View.Controls.Email
{
    public sealed partial class SearchEmailTemplate : UserControl
    {
        /// <summary>
        /// Re-raised from the view model's EntryCountChanged with this control as sender; the
        /// subscription is renewed on construction and filter load and dropped on filter unload.
        /// </summary>
        public event EventHandler<int> EntryCountChanged;

        IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Null until InitExpanderItems builds it; setting it back to null is what forces a full
        /// rebuild on the next filter load.
        /// </summary>
        List<IEmailPageFilterExpander> _expanders;

        VMSearchEmailTemplate _vm;
        EmailTabItem _parentTab;
        /// <summary>
        /// True while selection is changed from code, so ShowTemplateList_Changed ignores those
        /// changes instead of echoing them to the mediator.
        /// </summary>
        bool _syncMode;
        List<AccountEmailInfo> _accountInfo;
        /// <summary>
        /// Returns the template ids the parent tab control currently holds; SyncWithTabCtrl mirrors
        /// them into the list selection.
        /// </summary>
        Func<IEnumerable<string>> _toGetTemplatesFromTabCtrl;
        Button _addOtherButton;
        /// <summary>
        /// Template to select once after the first filter load; it is cleared after use so later
        /// reloads do not select it again.
        /// </summary>
        string _selectedTemplateId;
        /// <summary>
        /// While set, no Add Other button is built and GetFavoriteProds treats every setup product
        /// as a favorite.
        /// </summary>
        bool _disableAddMoreButton = true;
        /// <summary>
        /// Products the expanders start with selected: those from the constructor's product keys
        /// plus any added from CLM key messages.
        /// </summary>
        List<ProductAndItsGroup> _preSelectedProducts;
        List<ShortLinkResult> _clmPresentationShortLinks;
        private ApprovedEmailEntryModule _entryPointModule;

        /// <summary>
        /// The view model must exist before MySetupProductsData is read, because that property goes
        /// through _vm.
        /// </summary>
        public SearchEmailTemplate(EmailTabItem parentTab, Func<IEnumerable<string>> getTemplateIdsInTabControl,
            string selectedTemplate, List<string> preSelectedProducts, List<ShortLinkResult> clmPresentationShortLinks, ApprovedEmailEntryModule entryPointModule)
        {
            this._clmPresentationShortLinks = clmPresentationShortLinks;

            _entryPointModule = entryPointModule;
            _toGetTemplatesFromTabCtrl = getTemplateIdsInTabControl;
            this._parentTab = parentTab;
            _vm = new VMSearchEmailTemplate(this);
            _selectedTemplateId = selectedTemplate;

            // DataContext is set before InitializeComponent so bindings created from the markup
            // resolve against the view model straight away.
            this.DataContext = _vm;
            InitializeComponent();

            _preSelectedProducts = new List<ProductAndItsGroup>();

            // Each key is looked up in the setup products by ProductKey; keys with no match are
            // dropped, and entries with an empty key never match.
            if (preSelectedProducts != null && preSelectedProducts.Count > 0)
            {
                var productsDataFromMySetup = MySetupProductsData.GetAllProducts();
                foreach (var product in preSelectedProducts)
                {
                    var prod = productsDataFromMySetup.FirstOrDefault(x => !string.IsNullOrEmpty(x.ProductKey) &&
                        x.ProductKey == product);

                    if (prod != null)
                        _preSelectedProducts.Add(prod);
                }
            }

            ReattachEntryCountChangedHandler();
        }

        /// <summary>
        /// Merges products referenced by the CLM short links into _preSelectedProducts, using the
        /// current setup product list.
        /// </summary>
        private void PreselectClmLinksProducts()
        {
            PreselectClmLinksProducts(_clmPresentationShortLinks,
                MySetupProductsData.GetAllProducts(), _preSelectedProducts);
        }

        /// <summary>
        /// Flattens the key messages of all links (a null AllKeyMessages counts as none) and adds
        /// each setup product whose product and group ids match a key message user product. It
        /// returns early if no key message has any user product. Contains prevents duplicates, so
        /// running it on every filter load does not grow the list.
        /// </summary>
        internal static void PreselectClmLinksProducts(IEnumerable<ShortLinkResult> links, IList<ProductAndItsGroup> mySetupProducts, List<ProductAndItsGroup> preSelectedProducts)
        {
            var km = links.SelectMany(x => x.AllKeyMessages ?? Enumerable.Empty<LogicalKeyMessage>()).ToList();

            if (!km.Any(km => km.UserProducts.Count > 0))
                return;

            foreach (var k in km)
            {
                foreach (var kmUserProduct in k.UserProducts)
                {
                    // Both ids are compared with IsMatchingId, so a setup entry with no Product or
                    // no ProductGrp matches on that side. Example: user product id "p1", group
                    // "G1" matches an entry with Product id "P1" and ProductGrp id "g1", and also
                    // an entry whose ProductGrp is null.
                    var prod = mySetupProducts.FirstOrDefault(x =>
                            IsMatchingId(x.Product, kmUserProduct.id) &&
                            IsMatchingId(x.ProductGrp, kmUserProduct.ProductGroupId));
                    if (prod != null && !preSelectedProducts.Contains(prod))
                        preSelectedProducts.Add(prod);
                }
            }
        }

        private void OnEntryCountChanged(object sender, int count)
        {
            this.EntryCountChanged?.Invoke(this, count);
        }

        /// <summary>
        /// Setup product data owned by the view model; the expanders and the Add Other popup all
        /// read this one instance.
        /// </summary>
        private SearchProductData MySetupProductsData
        {
            get
            {
                return _vm.ProductsDataFromMySetup;
            }
        }

        /// <summary>
        /// Stores a list copy of the recipients, or an empty list for null. The language expander
        /// reads this list, so it must be assigned before the filter grid loads.
        /// </summary>
        public void AssignAccounts(IEnumerable<AccountEmailInfo> accountInfo)
        {
            if (accountInfo != null)
                _accountInfo = accountInfo.ToList();
            else
                _accountInfo = new List<AccountEmailInfo>();
        }

        /// <summary>
        /// Removes the template with this id from the selection under _syncMode, so the mediator is
        /// not told about a removal it asked for. It does nothing for an empty id, an empty
        /// selection or an unset ItemsSource.
        /// </summary>
        public void UnselectTemplate(string templateId)
        {
            if (string.IsNullOrEmpty(templateId) || ShowTemplateList.SelectedItems == null ||
                ShowTemplateList.SelectedItems.Count == 0 || ShowTemplateList.ItemsSource == null)
                return;

            this._syncMode = true;
            EmailTemplateSummary template = (ShowTemplateList.ItemsSource as IEnumerable<EmailTemplateSummary>)
                .FirstOrDefault(x => x.TemplateId == templateId);

            if (template != null)
                ShowTemplateList.SelectedItems.Remove(template);

            this._syncMode = false;
        }

        /// <summary>
        /// This does not set _syncMode, so the added item goes through ShowTemplateList_Changed and
        /// reaches the mediator whenever that handler is attached.
        /// </summary>
        public void SelectTemplate(string templateId)
        {
            if (ShowTemplateList.ItemsSource != null)
            {
                EmailTemplateSummary template = (ShowTemplateList.ItemsSource as IEnumerable<EmailTemplateSummary>)
                    .FirstOrDefault(x => x.TemplateId == templateId);

                if (template != null)
                    ShowTemplateList.SelectedItems.Add(template);
            }
        }

        public ApprovedEmailEntryModule GetEntryPointModule()
        {
            return _entryPointModule;
        }

        /// <summary>
        /// The template comes from the DataContext of the clicked star. ToggleFavorite returning
        /// false is taken as the favorite limit being hit, and an alert is shown.
        /// </summary>
        private void FavoriteStar_Click(object sender, RoutedEventArgs e)
        {
            EmailTemplateSummary t = (sender as FrameworkElement)?.DataContext as EmailTemplateSummary;
            if(t is null)
                return;

            if (!_vm.ToggleFavorite(t))
                ShowFavoriteLimitAlert();
        }

        

        /// <summary>
        /// A null sender counts as off. The handler is detached while ItemsSource is replaced and
        /// the tab selection re-applied, so repopulating the list does not notify the mediator.
        /// </summary>
        private void OnlyShowFavorites_Toggled(object sender, RoutedEventArgs e)
        {
            _vm.OnlyShowFavorites = (sender as ToggleSwitch)?.IsOn ?? false;
            AboutTemplateSelectionChanged(false);
            // Only the search text is passed here, not the expander filters.
            ShowTemplateList.ItemsSource = _vm.GetEmailTemplates(ctrlSearch.SearchText);
            SyncWithTabCtrl();
            AboutTemplateSelectionChanged(true);
        }

        

        /// <summary>
        /// Texts come from the message catalog with English fallbacks.
        /// </summary>
        void ShowFavoriteLimitAlert()
        {
            var title = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_APPROVEDEMAIL_FAVORITE_LIMIT_REACHED_HEADER,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                "Favorite Limit Reached");
            var message = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_APPROVEDEMAIL_FAVORITE_LIMIT_REACHED_TEMPLATE,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                $"You have reached the favorite limit for templates.");
            var alert = new TortenexMessageOK(title, message);
            alert.Show();
        }

        /// <summary>
        /// Only the first added item is reported, or, when nothing was added, the first removed
        /// one. Changes made under _syncMode, or while no parent tab or mediator is available, are
        /// ignored.
        /// </summary>
        private void ShowTemplateList_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_parentTab == null || _parentTab.EmailMediator == null)
                return;

            if (_syncMode)
                return;
            bool? added = null;
            EmailTemplateSummary selectedItem = null;
            if (e.AddedItems.Count > 0)
            {
                selectedItem = e.AddedItems[0] as EmailTemplateSummary;
                added = true;
            }
            else if (e.RemovedItems.Count > 0)
            {
                selectedItem = e.RemovedItems[0] as EmailTemplateSummary;
                added = false;
            }

            // Items without a TemplateId are never reported.
            if (added.HasValue && selectedItem != null && !string.IsNullOrEmpty(selectedItem.TemplateId))

                _parentTab.EmailMediator.NotifyEmailTemplateListChanged(
                    _parentTab, selectedItem.TemplateId, added.Value);
        }

        /// <summary>
        /// Same detach, reload, resync, reattach order as the favorites toggle, so rebuilding the
        /// list does not show up as user selection changes.
        /// </summary>
        private void Search_TextChanged(object sender, EventArgs e)
        {
            AboutTemplateSelectionChanged(false);
            ShowTemplateList.ItemsSource = _vm.GetEmailTemplates(ctrlSearch.SearchText);
            SyncWithTabCtrl();
            AboutTemplateSelectionChanged(true);
        }

        /// <summary>
        /// Callback given to every expander. Product and content type filters are combined across
        /// expanders. If several expanders return a string, the last one in _expanders order sets
        /// the keyword.
        /// </summary>
        private void LanguageOrSearchFilters_Changed()
        {
            AboutTemplateSelectionChanged(false);

            List<ProductAndItsGroup> products = new List<ProductAndItsGroup>();
            string searchKeyword = string.Empty;
            List<ContentTypeDescription> contentTypes = new List<ContentTypeDescription>();

            foreach (var expander in _expanders)
            {
                var filter = expander.GetEmailTemplateFilter;

                if (filter is IEnumerable<ProductAndItsGroup>)
                    products.AddRange(filter as IEnumerable<ProductAndItsGroup>);
                else if (filter is string)
                    searchKeyword = filter as string;
                else if (filter is IEnumerable<ContentTypeDescription>)
                    contentTypes.AddRange(filter as IEnumerable<ContentTypeDescription>);
            }

            // A new ItemsSource drops the old selection, so SyncWithTabCtrl must run afterwards to
            // re-select the templates open in the tab.
            this.ShowTemplateList.ItemsSource = _vm.GetEmailTemplates(products, searchKeyword, contentTypes);

            SyncWithTabCtrl();
            AboutTemplateSelectionChanged(true);
            UpdateResetButtonVisibility();
        }

        /// <summary>
        /// Shows the reset button while any expander has a selection; with no expanders it stays
        /// collapsed.
        /// </summary>
        private void UpdateResetButtonVisibility()
        {
            btnResetFilter.Visibility = _expanders?.Any(x => x.IsFilterItemSelected) == true
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// The list is filled only when it has no source yet, so a filtered list survives the list
        /// being unloaded and loaded again. The handler is reattached in either case.
        /// </summary>
        private void ShowTemplateList_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ShowTemplateList.ItemsSource == null)
                this.ShowTemplateList.ItemsSource = _vm.GetEmailTemplates(string.Empty);

            AboutTemplateSelectionChanged(true);
        }

        /// <summary>
        /// Detaching on unload keeps a list that is not shown from sending selection changes.
        /// </summary>
        private void ShowTemplateList_Unloaded(object sender, RoutedEventArgs e)
        {
            AboutTemplateSelectionChanged(false);
        }

        /// <summary>
        /// Always detaches first, so enabling it twice still leaves one subscription and disabling
        /// it is safe when nothing is attached.
        /// </summary>
        private void AboutTemplateSelectionChanged(bool enabled)
        {
            this.ShowTemplateList.SelectionChanged -= ShowTemplateList_Changed;

            if (enabled)
                this.ShowTemplateList.SelectionChanged += ShowTemplateList_Changed;
        }

        /// <summary>
        /// Also called with null arguments by ReConfigureExpanders. The setup data is trimmed and
        /// CLM products are preselected before the expanders are built, because the expanders
        /// receive _preSelectedProducts when they are created. InitExpanderItems does nothing if
        /// _expanders already exists.
        /// </summary>
        private void FilterOptionsMainGrid_Loaded(object sender, RoutedEventArgs e)
        {
            TrimDownMySetupProductsData();
            PreselectClmLinksProducts();
            InitExpanderItems();

            this.FilterScrollStackPanel.Children.Clear();

            var btn = BuildAddMoreButton();

            if (btn != null)
                this.FilterScrollStackPanel.Children.Add(btn);

            // Events are unloaded before they are loaded, so reloading the grid does not leave the
            // same handler attached twice. Each expander is followed by a separator line.
            foreach (var expander in _expanders)
            {
                expander.UnloadEvents();
                expander.LoadEvents();
                this.FilterScrollStackPanel.Children.Add(expander.GetEmailFilterExpander);
                this.FilterScrollStackPanel.Children.Add(
                    DrawSeperator(Application.Current.Resources["LineGrey"] as SolidColorBrush));
            }

            // Applies the initial filters, including the preselected products, to the list.
            LanguageOrSearchFilters_Changed();

            var collection = ShowTemplateList.ItemsSource as System.Collections.ICollection;

            // If the first filter gives no templates, the language combo goes back to its first
            // entry, and if the list is still empty, all product expander selections are cleared
            // and the filters applied again.
            if (collection != null && collection.Count == 0)
            {
                var lang = _expanders.FirstOrDefault(x => x is EmailFilterLanguageExpander) as EmailFilterLanguageExpander;
                if (lang != null && lang.Combo != null)
                    lang.Combo.SelectedIndex = 0;

                //if we are still zero, try clearing product expanders
                collection = ShowTemplateList.ItemsSource as System.Collections.ICollection;

                // ItemsSource is read again, so this check sees whatever the list holds after the
                // language reset.
                if (collection != null && collection.Count == 0)
                {
                    foreach (var expander in _expanders)
                    {
                        if (expander is EmailFilterProductExpander)
                            ((EmailFilterProductExpander)expander).ClearSelections();
                    }

                    LanguageOrSearchFilters_Changed();
                }
            }

            // The requested template is selected once, after the list has its filtered source.
            if (!string.IsNullOrEmpty(_selectedTemplateId))
            {
                SelectTemplate(_selectedTemplateId);
                _selectedTemplateId = null;
            }

            ReattachEntryCountChangedHandler();
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription however often this runs.
        /// </summary>
        private void ReattachEntryCountChangedHandler()
        {
            _vm.EntryCountChanged -= OnEntryCountChanged;
            _vm.EntryCountChanged += OnEntryCountChanged;
        }

        /// <summary>
        /// Undoes Loaded's subscriptions and clears the setup cache; the expanders stay in
        /// _expanders and are reused by the next Loaded.
        /// </summary>
        private void FilterOptionsMainGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_addOtherButton != null)
                _addOtherButton.Tapped -= AddOtherButton_Tapped;

            foreach (var expander in _expanders)
            {
                expander.UnloadEvents();
            }

            _vm.EntryCountChanged -= OnEntryCountChanged;

            MySetupProductsData.ClearMySetupCache();
        }

        /// <summary>
        /// Favorites need the favorite__v field on my_setup_products__v in the metadata.
        /// </summary>
        bool IsFavoriteEnabled()
        {
            return _metadataProvider.DoesFieldExist("my_setup_products__v", "favorite__v");
        }

        /// <summary>
        /// Returns null when favorites are not available or the Add Other flag is set. Otherwise it
        /// returns a horizontal panel of the button and its catalog label, and keeps the button so
        /// Unloaded can detach its Tapped handler.
        /// </summary>
        private FrameworkElement BuildAddMoreButton()
        {
            if (!this.IsFavoriteEnabled() || _disableAddMoreButton)
                return null;

            _addOtherButton = new Button
            {
                Style = Application.Current.Resources["EmailFilterAddOtherButtonStyle"] as Style,
            };
            _addOtherButton.Tapped += AddOtherButton_Tapped;

            string addOther =
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADD_OTHER_LINK,
                    MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Other...");
            TextBlock tb = new TextBlock()
            {
                Text = addOther,
                FontFamily = new FontFamily("Calibri"),
                FontSize = (double) Application.Current.Resources["ElevenPT"],
                Foreground = Application.Current.Resources["ColorV"] as SolidColorBrush,
                Margin = new Thickness(-3, 2, 0, 0),
            };

            StackPanel sp = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Left,
                Margin = new Thickness(14, 0, 0, 0),
                Children = { _addOtherButton, tb },
                Visibility = Visibility.Visible
            };

            return sp;
        }

        /// <summary>
        /// The popup lists all setup products; its choice is read from popup.Tag once it closes.
        /// </summary>
        private void AddOtherButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            List<ProductAndItsGroup> productsDataFromMySetup = MySetupProductsData.GetAllProducts();
            var popup = new Popup
            {
                XamlRoot = App.XamlRoot,
            };
            SearchForAddOther soa = new SearchForAddOther(productsDataFromMySetup, popup);

            popup.Closed += popup_Closed;
            popup.Child = soa;
            popup.IsOpen = true;
        }

        /// <summary>
        /// The handler detaches itself, so each popup is handled once. Only a Tag holding a product
        /// sequence triggers a rebuild; any other Tag does nothing.
        /// </summary>
        private void popup_Closed(object sender, object e)
        {
            Popup popup = sender as Popup;
            popup.Closed -= popup_Closed;

            if (popup.Tag is IEnumerable<ProductAndItsGroup>)
            {
                List<ProductAndItsGroup> selected = (popup.Tag as IEnumerable<ProductAndItsGroup>).ToList();
                ReConfigureExpanders(selected);
            }
        }

        /// <summary>
        /// When AddFavorites reports a change, _expanders is discarded and the grid load logic is
        /// run again, so every expander is rebuilt with the new favorites.
        /// </summary>
        private void ReConfigureExpanders(IEnumerable<ProductAndItsGroup> selectedProducts)
        {
            if (MySetupProductsData.AddFavorites(selectedProducts))

            {
                _expanders = null;
                FilterOptionsMainGrid_Loaded(null, null);
            }
        }

        bool IsLanguageVod()
        {
            return ApprovedEmailUtils.IsLanguageFieldOnPageLayout(GetEntryPointModule());
        }

        /// <summary>
        /// Build order sets the order on screen: detail groups (or a single product expander), then
        /// content type, then language. Each builder may add nothing.
        /// </summary>
        void InitExpanderItems()
        {
            if (_expanders != null)
                return;

            _expanders = new List<IEmailPageFilterExpander>();

            if (_metadataProvider.IsDetailGroupEnabled())
            {
                BuildExpanderForDetailGroupsAndTopics();
            }
            else
            {
                BuildExpanderForProducts();
            }

            BuildExpanderForContentType();

            BuildExpanderForLanguageFilter();
        }

        /// <summary>
        /// Only setup products referenced by at least one template are offered; if none remain, no
        /// expander is added.
        /// </summary>
        bool BuildExpanderForProducts()
        {
            SearchProductData spd = MySetupProductsData;
            var products = spd.GetAllProducts();
            products = FilterProductsByTemplate(products);

            if (products == null || products.Count == 0)
                return false;

            var title = MessageManager.getMessageCatalogWithDefault("PRODUCTS", MessageCatalogConstants.MSG_CAT_COMMON, "Products");
            var prodExpander = new EmailFilterProductExpander(title, products, null,
                GetFavoriteProds(spd), _preSelectedProducts, LanguageOrSearchFilters_Changed);

            if (_expanders == null)
                _expanders = new List<IEmailPageFilterExpander>();

            _expanders.Add(prodExpander);

            return true;
        }

        /// <summary>
        /// Offers content types derived from all templates; skipped when there are none.
        /// </summary>
        bool BuildExpanderForContentType()
        {
            var contentTypeExpander =
                new EmailFilterContentTypeExpander(_vm.GetAllEmailTemplates, LanguageOrSearchFilters_Changed);

            if (!contentTypeExpander.HasContent)
                return false;

            if (_expanders == null)
                _expanders = new List<IEmailPageFilterExpander>();

            _expanders.Add(contentTypeExpander);
            return true;
        }

        /// <summary>
        /// Needs the language field on the page layout and at least one recipient, and is skipped
        /// when the expander reports no language filter.
        /// </summary>
        bool BuildExpanderForLanguageFilter()
        {
            if (!IsLanguageVod() || _accountInfo.Count == 0)
                return false;

            var langExpander = new EmailFilterLanguageExpander(
                _accountInfo,
                _vm.GetAllEmailTemplates,
                LanguageOrSearchFilters_Changed,
                GetEntryPointModule());

            if (!langExpander.HasLanguageFilter)
                return false;

            if (_expanders == null)
                _expanders = new List<IEmailPageFilterExpander>();

            _expanders.Add(langExpander);

            return true;
        }

        /// <summary>
        /// Adds a Common expander and one per non-null product group. It returns true only if this
        /// call added any expander: starting from 0, Common plus two groups gives 3 &gt; 0, so
        /// true.
        /// </summary>
        bool BuildExpanderForDetailGroupsAndTopics()
        {
            var prevCount = _expanders != null ? _expanders.Count : 0;
            BuildExpanderForCommon();

            var dcrDetailGroup = MySetupProductsData.GetProductGroup();

            foreach (var detailGrp in dcrDetailGroup)
            {
                if (detailGrp != null)
                    BuildExpanderForDetailGroup(detailGrp);
            }

            return _expanders != null && _expanders.Count > prevCount;
        }

        /// <summary>
        /// Keeps, in input order, each product that at least one template matches through
        /// IsMatchId.
        /// </summary>
        List<ProductAndItsGroup> FilterProductsByTemplate(List<ProductAndItsGroup> products)
        {
            var retVal = new List<ProductAndItsGroup>();

            var templates = this._vm.GetAllEmailTemplates;

            foreach (var prod in products)
            {
                if (templates.Any(x => x.IsMatchId(prod)))
                    retVal.Add(prod);
            }

            return retVal;
        }

        /// <summary>
        /// Builds the Common expander from the common detail topics and products, each filtered by
        /// template; it is skipped when both lists come out empty.
        /// </summary>
        bool BuildExpanderForCommon()
        {
            SearchProductData spd = MySetupProductsData;

            var commonDetailTopics = spd.GetCommonDetailTopics();
            var commonDetailProducts = spd.GetCommonDetailProducts();

            var products = FilterProductsByTemplate(commonDetailProducts);
            var topics = FilterProductsByTemplate(commonDetailTopics);

            if (products.Count == 0 && topics.Count == 0)
                return false;

            var title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_COMMON,
                MessageCatalogConstants.MSG_CAT_COMMON, "Common");
            EmailFilterProductExpander commonExpander = new EmailFilterProductExpander(
                title, topics, products, GetFavoriteProds(spd), _preSelectedProducts, LanguageOrSearchFilters_Changed);

            if (_expanders == null)
                _expanders = new List<IEmailPageFilterExpander>();

            _expanders.Add(commonExpander);

            return true;
        }

        /// <summary>
        /// The group's name__v is the expander title. Topics and products linked to the group are
        /// filtered by template, and the expander is skipped when both are empty.
        /// </summary>
        bool BuildExpanderForDetailGroup(MProduct prodGroup)
        {
            SearchProductData spd = MySetupProductsData;

            var topics = spd.GetAssociatedDetailTopics(prodGroup.id);
            var prods = spd.GetAssociateProducts(prodGroup.id);
            var products = FilterProductsByTemplate(prods);
            topics = FilterProductsByTemplate(topics);

            if (topics.Count == 0 && products.Count == 0)
                return false;

            var expander = new EmailFilterProductExpander(prodGroup.name__v, topics, products, GetFavoriteProds(spd),
                _preSelectedProducts, LanguageOrSearchFilters_Changed);

            if (_expanders == null)
                _expanders = new List<IEmailPageFilterExpander>();

            _expanders.Add(expander);

            return true;
        }

        /// <summary>
        /// With the Add Other flag set, every setup product counts as a favorite; otherwise the
        /// stored favorites are returned, or an empty list if there are none.
        /// </summary>
        List<ProductAndItsGroup> GetFavoriteProds(SearchProductData spd)
        {
            if (_disableAddMoreButton)
                return spd.GetAllProducts();

            var fav = spd.GetFavoriteProducts();
            if (fav == null)
                return new List<ProductAndItsGroup>();

            return fav.ToList();
        }

        /// <summary>
        /// A one-pixel top border with a small top margin, used between expanders.
        /// </summary>
        FrameworkElement DrawSeperator(SolidColorBrush colorBrush)
        {
            Border border = new Border
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                Margin = new Thickness(0, 5, 0, 0),
                BorderBrush = colorBrush
            };

            return border;
        }

        /// <summary>
        /// Replaces the list selection with the tab's templates. Ids not in the current ItemsSource
        /// are skipped, and when the tab has no ids the selection is left as it is.
        /// </summary>
        void SyncWithTabCtrl()
        {
            if (_toGetTemplatesFromTabCtrl == null || ShowTemplateList.ItemsSource == null)
                return;

            var selectedTemplates = _toGetTemplatesFromTabCtrl();

            if (selectedTemplates == null || selectedTemplates.Count() == 0)
                return;

            try
            {
                // _syncMode keeps these programmatic changes away from the mediator; finally
                // resets it even when an exception is swallowed.
                this._syncMode = true;

                if (ShowTemplateList.SelectedItems != null)
                    ShowTemplateList.SelectedItems.Clear();

                // SelectedItems is cleared and SelectedIndex reset before re-adding, so only the
                // tab's templates end up selected.
                ShowTemplateList.SelectedIndex = -1;
                List<EmailTemplateSummary> templates =
                    (ShowTemplateList.ItemsSource as IEnumerable<EmailTemplateSummary>).ToList();

                foreach (var id in selectedTemplates)
                {
                    var match = templates.FirstOrDefault(x => x.TemplateId == id);
                    if (match != null)
                        ShowTemplateList.SelectedItems.Add(match);
                }
            }
            catch   //to prevent any exceptions from bubbling up
            {
            }
            finally
            {
                this._syncMode = false;
            }
        }

        /// <summary>
        /// Called when recipients change. If the language expander rebuilds its box, its panel slot
        /// is replaced with the expander's current control and the filters are applied again.
        /// </summary>
        public void RecipientChanged(IEnumerable<AccountEmailInfo> accounts)
        {
            if (_expanders == null)
                return;

            var items = _expanders.FirstOrDefault(x => x is EmailFilterLanguageExpander);
            if (items == null)
                return;

            var langExpander = items as EmailFilterLanguageExpander;
            if (langExpander.RebuildLanguageBox(accounts))
            {
                // The language expander's element is found by this concatenated catalog name,
                // checked only on Expander children; the first match is replaced and the search
                // stops.
                var compare = MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL + MessageCatalogConstants.MSG_APPROVEDEMAIL_LANGUAGE_FILTER;

                if (items.GetEmailFilterExpander != null)
                {
                    for (int i = 0; i < FilterScrollStackPanel.Children.Count; i++)
                    {
                        var control = FilterScrollStackPanel.Children[i];

                        if (control is Expander)
                        {
                            var name = (control as FrameworkElement).FindName(compare);
                            if(name != null)
                            {
                                FilterScrollStackPanel.Children[i] =
                                    items.GetEmailFilterExpander;
                                LanguageOrSearchFilters_Changed();
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If any of the detail products/topics are not valid for templates, they will be removed
        /// as a performance improvement.
        /// </summary>
        void TrimDownMySetupProductsData()
        {
            // Passes the CombinedId of every template so the setup data keeps only entries some
            // template can use.
            List<string> templateIdsForApprovedEmail = _vm.GetAllEmailTemplates.Select(x => x.CombinedId).ToList();
            MySetupProductsData.SetOnlyValidList(templateIdsForApprovedEmail);
        }

        /// <summary>
        /// Resets every expander, then updates the reset button's visibility.
        /// </summary>
        private void btnResetFilter_Click(object sender, RoutedEventArgs e)
        {
            if (_expanders == null) return;

            foreach (var expander in _expanders)
            {
                expander.Reset();
            }

            UpdateResetButtonVisibility();
        }

        /// <summary>
        /// The same list given to the constructor.
        /// </summary>
        public List<ShortLinkResult> ClmPresentationShortLinks
        {
            get
            {
                return this._clmPresentationShortLinks ;
            }
        }

        /// <summary>
        /// Counts as a match when the product is null or either id is blank; otherwise ids are
        /// compared ignoring case. Example: "ab12" vs "AB12" gives true, "ab12" vs "" gives true,
        /// "ab12" vs "cd34" gives false.
        /// </summary>
        internal static bool IsMatchingId(SeltaVo.Model.MProduct product, string id)
        {
            if (product == null) return true;

            string IdOfProductOrEmpty = product.id;
            if (!string.IsNullOrWhiteSpace(IdOfProductOrEmpty) && !string.IsNullOrWhiteSpace(id))
            {
                return string.Equals(IdOfProductOrEmpty, id, StringComparison.OrdinalIgnoreCase);
            }

            return true;
        }
    }
}
