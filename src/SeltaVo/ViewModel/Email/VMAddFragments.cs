/*
 * Drives a view for picking email fragments to add to an approved email template. The constructor
 * loads candidate records through the static GetFragments query and turns them into summaries with
 * ToEmailFragmentSummary. It then builds product and configured field filters, loads the favorites
 * bookmark when available, and runs ApplyFilters once. After that, ApplyFilters is the only code
 * here that changes FragmentDisplay; the search box, the favorites toggle and ToggleFavorite all
 * rerun it. Selection lives on each summary's Selected and SelectedOrder, and GetNewSelectedIndex,
 * UpdateSelectedCount and SelectedFragments keep the count, the add button and the pick order in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Text;
using SeltaVo.Repository;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Settings;
using System.Collections.ObjectModel;
using SeltaVo.Service;
using SeltaVo.Utils;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SeltaVo.View.Controls.Email;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using global::Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Change notification comes from the TortenexObservableObject base through
    /// RaisePropertyChanged, sometimes by string name, so renaming a property also means updating
    /// those literal names.
    /// </summary>
    public class VMAddFragments : TortenexObservableObject
    {
        #region FIELDS
        /// <summary>
        /// Master list of every loaded fragment, sorted by name. ApplyFilters always starts from
        /// it, so it stays empty and nothing is shown when GetFragments returns null.
        /// </summary>
        private List<IEmailFragmentSummary> _EmailFragments = new List<IEmailFragmentSummary>();
        /// <summary>
        /// One entry per distinct product label, sorted, with an "All" entry of null Value placed
        /// first by the constructor.
        /// </summary>
        private List<FilterValue> _productFilters = new List<FilterValue>();
        /// <summary>
        /// Starts at 1 and only grows; GetNewSelectedIndex hands these out so SelectedFragments can
        /// sort picks in the order they were made.
        /// </summary>
        private int _OrderCounter = 1;
        private readonly IAEFavoritesService _aeFavoritesService = ServiceLocator.Current.GetInstance<IAEFavoritesService>();
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private string _msgAddSelected;
        private bool _HasLanguage = true;
        private bool _HasStatus = true;
        /// <summary>
        /// Zero or less means no limit, because EnableAdd checks the limit only when this is
        /// greater than zero.
        /// </summary>
        private int _maxSelected;
        private int _selectedCount;
        /// <summary>
        /// Passed by ref to ToEmailFragmentSummary, which adds one for each loaded fragment whose
        /// id was in originalIds.
        /// </summary>
        private int _disabledCount;
        private string _searchString = string.Empty;
        private ObservableCollection<IEmailFragmentSummary> _fragmentDisplay = new ObservableCollection<IEmailFragmentSummary>();
        /// <summary>
        /// Replaced by the bookmark returned from each successful ToggleFavorite, and read by
        /// StampFavoriteFlags to set IsFavorite.
        /// </summary>
        private MBookmark _fragmentFavoritesBookmark;
        private bool _onlyShowFavorites;
        private ObservableCollection<FilterSelector> _filters = new ObservableCollection<FilterSelector>();
        private int _availableTemplateCount;
        private RelayCommand _resetFilterCommand;
        private RelayCommand _attachFilterCommand;
        private string _error;
        #endregion
        /// <summary>
        /// Resolved on every access because the static methods GetFragments and
        /// ToEmailFragmentSummary cannot reach the instance field _metadataProvider.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// A settable delegate rather than an event, so assigning it replaces any earlier handler;
        /// AttachCommand invokes it.
        /// </summary>
        public EventHandler<List<IEmailFragmentSummary>> AttachEventHandler { get; set; }
        /// <summary>
        /// Raised at the end of every ApplyFilters run, after FragmentDisplay and the counts are
        /// updated.
        /// </summary>
        public event EventHandler FiltersApplied;

        /// <summary>
        /// Reflects whether favorites infrastructure is available, but has nothing to do
        /// with user's decision to turn the feature on in UI.
        /// </summary>
        public bool IsFavoritesEnabled { get; private set; }

        /// <summary>
        /// The panel shows when favorites are available or at least one configured filter was
        /// built; no change notification is raised for it here.
        /// </summary>
        public bool IsFilterPanelVisible => IsFavoritesEnabled || _filters.Count > 0;

        public bool OnlyShowFavorites
        {
            get => _onlyShowFavorites;
            set
            {
                // Setting the flag reruns ApplyFilters at once, but it narrows the list only when
                // IsFavoritesEnabled is also true.
                _onlyShowFavorites = value;
                RaisePropertyChanged(nameof(OnlyShowFavorites));
                ApplyFilters();
            }
        }

        public string OnlyShowFavoritesLabel => MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_APPROVEDEMAIL_ONLY_SHOW_FAVORITES,
            MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
            "Only Show Favorites");

        /// <summary>
        /// ApplyFilters raises change notification for this after each run, since it depends on the
        /// display count.
        /// </summary>
        public bool IsNoAvailableTemplatesVisible => _fragmentDisplay.Count == 0;

        public string NoAvailableTemplatesLabel => MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_APPROVEDEMAIL_NO_FRAGMENTS_AVAILABLE,
            MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
            "No documents available");

        /// <summary>
        /// template is dereferenced directly for language__v, so it must not be null here even
        /// though GetFragments tolerates null. originalIds lists fragments already on the email;
        /// they come back pre-selected. prevFilters maps a field name to the label chosen before,
        /// and is restored by label match.
        /// </summary>
        public VMAddFragments(MApprovedDocument template, IEnumerable<string> originalIds, int maxSelected = 0, Dictionary<string, string> prevFilters = null)
        {
            _maxSelected = maxSelected;
            
            _msgAddSelected = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MA_ADD_SELECTED, MessageCatalogConstants.MSG_CAT_IPAD, "Add Selected ({0})");
            // The language column is shown only when the template has a language value.
            HasLanguage = !string.IsNullOrEmpty(template.language__v);
            HasStatus = ApprovedEmailUtils.IsUserApprovedEmailAdmin();

            // Called with all defaults, so status, allowed document ids and product restrictions
            // all apply.
            IList<SObject> sobjs = GetFragments(template);

            // Null means no template or no fragment object type, and then no product filter values
            // are built, not even "All".
            if (sobjs != null)
            {
                _EmailFragments = ToEmailFragmentSummary(sobjs, originalIds, ref _disabledCount);

                // Keyed by the display label, so fragments sharing one label collapse into one
                // entry and the last one's ids win; "P" and "P | G" stay separate keys.
                Dictionary<string, ProductFilter> productLookup = new Dictionary<string, ProductFilter>();

                foreach (var fragment in _EmailFragments)
                {
                    var productFilter = new ProductFilter
                    {
                        ProductID = fragment.ProductID,
                        DetailGroupId = fragment.DetailGroupId
                    };

                    productLookup[fragment.Product] = productFilter;
                }

                foreach (string key in productLookup.Keys)
                {
                    _productFilters.Add(new FilterValue { Label = key, Value = productLookup[key] });
                }

                // Sorting happens before "All" is inserted at index 0, so "All" stays first
                // whatever the labels are.
                _productFilters = _productFilters.OrderBy(x => x.Label).ToList();
                _productFilters.Insert(0, new FilterValue
                {
                    Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BOOL_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "All"),
                    Value = null
                });
            }

            // Field names come from a setting separated by ";;". For example
            // "product__v;;language__v" gives two keys, and empty entries from stray separators
            // are dropped.
            var filterNames = TortenexSettings.GetText("approved_email_filter_fields__v", "approved_email_settings__v");

            if (!string.IsNullOrEmpty(filterNames))
            {
                var keys = filterNames.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var key in keys)
                {
                    // Keys with no field definition on approved_document__v are skipped, so a bad
                    // setting entry yields no filter rather than an error.
                    var field = _metadataProvider.GetFieldDefn("approved_document__v", key, true);

                    if (field != null)
                    {
                        // The product field uses the prebuilt _productFilters, whose values are
                        // ProductFilter objects rather than raw ids; ApplyFilters depends on that
                        // type.
                        if (key == "product__v")
                        {
                            FilterSelector filter = new FilterSelector();
                            filter.FieldName = key;
                            filter.FilterLabel = field.Label;

                            foreach (var item in _productFilters)
                            {
                                filter.Items.Add(item);
                            }

                            // Restoring matches on label text, so if the earlier label no longer
                            // exists, the selector keeps its default.
                            if (prevFilters != null && prevFilters.ContainsKey(filter.FieldName))
                            {
                                var currentFilter = filter.Items.FirstOrDefault(x => x.Label == prevFilters[filter.FieldName]);

                                if (currentFilter != null)
                                {
                                    filter.SelectedItem = currentFilter;
                                }
                            }

                            _filters.Add(filter);
                        }
                        else if (field.Type == FieldType.Boolean || field.Type == FieldType.Picklist)
                        {
                            FilterSelector filter = new FilterSelector();
                            filter.FieldName = key;
                            filter.FilterLabel = field.Label;

                            if (field.Type == FieldType.Boolean)
                            {
                                // Boolean filters get three values: "All" with null, "Yes" with
                                // true and "No" with false. ApplyFilters skips the null one.
                                filter.Items.Add(new FilterValue { Value = null, Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BOOL_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "All") });
                                filter.Items.Add(new FilterValue { Value = true, Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BOOL_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes") });
                                filter.Items.Add(new FilterValue { Value = false, Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BOOL_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No") });
                            }
                            else
                            {
                                filter.Items.Add(new FilterValue { Value = null, Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BOOL_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "All") });

                                // Only active picklist values are offered; Value holds the entry
                                // name, which ApplyFilters passes to IsMatchingField, and Label
                                // holds the text shown.
                                foreach (PicklistEntry PLvalue in field.ActivePicklistValues)
                                {
                                    filter.Items.Add(new FilterValue { Value = PLvalue.Name, Label = PLvalue.Label });
                                }
                            }

                            if (prevFilters != null && prevFilters.ContainsKey(filter.FieldName))
                            {
                                var currentFilter = filter.Items.FirstOrDefault(x => x.Label == prevFilters[filter.FieldName]);

                                if (currentFilter != null)
                                {
                                    filter.SelectedItem = currentFilter;
                                }
                            }

                            _filters.Add(filter);
                        }
                    }
                }
            }

            // The display is seeded with the full list so the first ApplyFilters only has to
            // remove entries that fail the restored filters.
            _fragmentDisplay.Clear();
            foreach (IEmailFragmentSummary fragment in _EmailFragments)
            {
                _fragmentDisplay.Add(fragment);
            }

            // The count already includes fragments pre-selected from originalIds.
            UpdateSelectedCount();

            // Favorite flags are stamped before the first filter pass, so every summary has
            // IsFavorite set when the view first binds.
            IsFavoritesEnabled = _aeFavoritesService.IsFavoritesEnabled();
            if (IsFavoritesEnabled)
            {
                _fragmentFavoritesBookmark = _aeFavoritesService.LoadFavoritesBookmark("approved_email_fragment_favorites__v");
                StampFavoriteFlags();
            }

            // Applies any filters restored from prevFilters to the seeded display.
            ApplyFilters();
        }

        /// <summary>
        /// gets the current selected index and increments for the next call
        /// </summary>
        /// <returns></returns>
        public int GetNewSelectedIndex()
        {
            // Post-increment: the first call returns 1 and the next returns 2. CancelSelection
            // does not reset it, so numbering continues after a cancel.
            return _OrderCounter++;
        }

        /// <summary>
        /// Runs two queries: fragment object type ids, then approved documents of those types. It
        /// returns null when template is null or no object type is found, and otherwise a list that
        /// can be empty. Each flag can switch one restriction off.
        /// </summary>
        public static IList<SObject> GetFragments(MApprovedDocument template, bool addStatusCondition = true, bool applyAllowedDocumentIdsFilter = true, bool applyProductFilter = true)
        {
            if (template == null)
            {
                return null;
            }

            // The first query finds the ids of object types whose API name is email_fragment__v;
            // the second query is keyed on them.
            IDataService data = DataServiceFactory.GetInstance();
            data.ObjectName = "object_type__v";
            data.SelectFields = new HashSet<string>() { "id" };
            data.WhereClause = "api_name__v = 'email_fragment__v'";
            data.Execute(true);
            List<string> objectTypes = new List<string>();
            foreach (SObject sobj in data.GetSObjects())
            {
                objectTypes.Add(sobj.id);
            }

            if (objectTypes.Count > 0)
            {
                string statusCondition = null;

                // Admins see approved and staged documents; everyone else sees only approved ones.
                if (addStatusCondition)
                {
                  statusCondition = ApprovedEmailUtils.IsUserApprovedEmailAdmin() ? (
                        "(approved_document_status__v = 'approved__v' OR approved_document_status__v = 'staged__v')") :
                        "approved_document_status__v = 'approved__v'";
                }

                data = DataServiceFactory.GetInstance();
                data.ObjectName = "approved_document__v";
                data.SelectFields = MetadataProvider.GetQueryFields("approved_document__v");
                // The base clause always restricts to the fragment object types and to records
                // that are not deleted.
                data.WhereClause = $"object_type__v in {StringUtils.ToCommaSeperated(objectTypes)} AND IsDeleted = 'false'";

                if (!string.IsNullOrEmpty(statusCondition))
                {
                    data.WhereClause += " AND " + statusCondition;
                }

                // Bind values are added in the same order as the "?" placeholders are appended to
                // WhereClause, and that order must be kept.
                List<object> bindVariables = new List<object>();

                // Skipped when the template allows fragments of any product. The detail group is
                // added only when the template has one, so a template without a group matches that
                // product's fragments in any group at this stage.
                if (applyProductFilter && !template.allow_any_product_fragment__v)
                {
                    data.WhereClause += " AND product__v = ?";
                    bindVariables.Add(template.product__v);

                    if (!string.IsNullOrEmpty(template.detail_group__v))
                    {
                        data.WhereClause += " AND detail_group__v = ?";
                        bindVariables.Add(template.detail_group__v);
                    }
                }

                if (applyAllowedDocumentIdsFilter)
                {
                    bool hasAllowedIds = !string.IsNullOrEmpty(template.allowed_document_ids__v);
                    bool hasVaultId = !string.IsNullOrEmpty(template.vault_instance_id__v);

                    // An allowed id list takes precedence over the vault instance branch. For
                    // example "D1;;D2" limits results to those two document ids, and the vault
                    // instance must also equal the template's.
                    if (hasAllowedIds)
                    {
                        var docIds = template.allowed_document_ids__v.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
                        
                        // The length check covers a value made only of separators, such as ";;",
                        // which splits into nothing; then no id restriction is added.
                        if (docIds != null && docIds.Length > 0)
                        {
                            data.WhereClause += $" AND vault_document_id__v in {StringUtils.ToCommaSeperated(docIds)} AND vault_instance_id__v = ?";
                            bindVariables.Add(template.vault_instance_id__v);
                        }
                    }
                    else if (hasVaultId) 
                    {
                        var fields = MetadataProvider.GetObjectFields("approved_document__v");
                        // The auto-published alternative is added only when both
                        // tortenex_content__v and publish_method__v exist on the object. A missing
                        // field list counts as not having them.
                        bool hasVerityFields = fields?.Count(x => x.Name == "tortenex_content__v" || x.Name == "publish_method__v") == 2;
                        if (hasVerityFields)
                        {
                            // Both branches add exactly one placeholder, so the single bind value
                            // added below serves either one.
                            data.WhereClause += " AND (vault_instance_id__v = ? OR publish_method__v = 'crm_auto_published__v')";
                        }
                        else
                        {
                            data.WhereClause += " AND vault_instance_id__v = ?";
                        }

                        
                        bindVariables.Add(template.vault_instance_id__v);
                    }
                }

                // Bind variables are set only when at least one placeholder was appended.
                if (bindVariables.Count > 0)
                {
                    data.SetBindVariables(bindVariables);
                }

                // This condition has no placeholder, so adding it after the bind values does not
                // disturb their order. It is added only if the field exists in metadata.
                if (MetadataProvider.GetFieldDefn("approved_document__v", "hidden__v", true) != null)
                {
                    data.WhereClause += " AND hidden__v != 'true'";
                }

                data.Execute(true);
                IList<SObject> sobjs1 = data.GetSObjects();
                List<SObject> sobjs = new List<SObject>();
                // Keeps only MApprovedDocument records whose product and detail group pair appears
                // among the products from SearchProductData. A document for P1 with no group needs
                // an entry for P1 with an empty GroupId; P1 with group G1 needs an entry for P1
                // and G1.
                SearchProductData spd = new SearchProductData(false, false);
                List<ProductAndItsGroup> allProducts = spd.GetAllProducts();

                foreach (SObject sobj in sobjs1)
                {
                    if (sobj is MApprovedDocument doc)
                    {
                        if (allProducts.Any(x => x.Product.id == doc.product__v && (doc.detail_group__v == x.GroupId || (string.IsNullOrEmpty(doc.detail_group__v) && string.IsNullOrEmpty(x.GroupId)))))
                        {
                            sobjs.Add(doc);
                        }
                    }
                }

                return sobjs;
            }

            return null;
        }

        #region BINDING PROPERTIES

        /// <summary>
        /// if template has a language label, show the column
        /// </summary>
        public bool HasLanguage
        {
            // Change is raised by the literal property name.
            get { return _HasLanguage; }
            set
            {
                _HasLanguage = value;
                RaisePropertyChanged("HasLanguage");
            }
        }

        /// <summary>
        /// if the user is an approved email admin, the status is shown in a column.
        /// </summary>
        public bool HasStatus
        {
            get { return _HasStatus; }
            set
            {
                _HasStatus = value;
                RaisePropertyChanged("HasStatus");
            }
        }

        /// <summary>
        /// Add Selected ({0}), based on the selected count
        /// </summary>
        public string StrAddSelected
        {
            // The catalog text carries a {0} slot; with three fragments selected the default gives
            // "Add Selected (3)". UpdateSelectedCount raises the notification for it.
            get { return string.Format(_msgAddSelected, SelectedCount); }
        }

        /// <summary>
        /// gets selected count
        /// </summary>
        public int SelectedCount
        {
            // The setter also raises EnableAdd and SelectedBackColor so bindings that depend on
            // the count refresh together.
            get { return _selectedCount; }
            private set
            {
                _selectedCount = value;
                RaisePropertyChanged("SelectedCount");
                RaisePropertyChanged("EnableAdd");
                RaisePropertyChanged("SelectedBackColor");
            }
        }


        public int AvailableTemplateCount
        {
            get => _availableTemplateCount;
            private set
            {
                _availableTemplateCount = value;
                RaisePropertyChanged(nameof(AvailableTemplateCount));
            }
        }

        /// <summary>
        /// gets max number of selections allowed
        /// </summary>
        public int MaxSelection
        {
            // Zero or less means no limit, as EnableAdd only enforces positive values.
            get { return _maxSelected; }
        }


        /// <summary>
        /// Reading this getter also sets Error, so each binding refresh rewrites the limit message.
        /// For example, with a limit of 5 and 6 selected, it returns false and Error reads "Select
        /// no more than 5 document(s)."
        /// </summary>
        public bool EnableAdd
        {
            get
            {
                if (_maxSelected > 0)
                {
                    // Fragments already on the email (passed in as originalIds) are pre-selected
                    // and so already counted in SelectedCount because they have Selected set.
                    // With a limit of 5, two existing fragments and three new picks give 5 and
                    // still pass; the check fails only when the total is strictly greater than the limit.
                    int selectedCount = SelectedCount;
                    if (_maxSelected < selectedCount)
                    {
                        string msg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_FRAGMENTS_LIMIT_ERROR, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Select no more than {0} document(s).");
                        Error = string.Format(msg, _maxSelected);
                        return false;
                    }
                }

                // Within the limit, or with no limit at all, any earlier limit message is cleared.
                Error = null;
                return true;
            }
        }

        /// <summary>
        /// Returns an error messsage for when the selection exceeds the max allowed
        /// </summary>
        public string FragmentsLimitError
        {
            get
            {
                // Same text as the message EnableAdd sets, but reading it changes no state.
                string msg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_FRAGMENTS_LIMIT_ERROR, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Select no more than {0} document(s).");
                return string.Format(msg, _maxSelected);
            }
        }

        /// <summary>
        /// Returns a title messsage for when the selection exceeds the max allowed
        /// </summary>
        public string FragmentsLimitTitle
        {
            get
            {
                string title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_FRAGMENTS_LIMIT_ERROR_TITLE, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Limit Reached");
                return title;
            }
        }

        /// <summary>
        /// gets and sets the text box search string
        /// </summary>
        public string SearchString
        {
            // Each change to the search text reruns ApplyFilters immediately.
            get { return _searchString; }
            set
            {
                _searchString = value;
                RaisePropertyChanged("SearchString");
                ApplyFilters();
            }
        }

        #endregion
        #region ApplyFilters

        /// <summary>
        /// Use this function to apply all filters to the template list
        /// </summary>
        public void ApplyFilters()
        {
            // Each run starts from a fresh copy of the whole master list, so filters never stack
            // across runs. Field filters apply first, then the search text, then favorites, and
            // last the reconciling of FragmentDisplay.
            List<IEmailFragmentSummary> ResultTemplates = new List<IEmailFragmentSummary>();
            ResultTemplates.AddRange(_EmailFragments);

            foreach (FilterSelector filter in _filters)
            {
                // Selectors left on "All" have a null value and are skipped, so they let every
                // fragment through.
                if (filter.SelectedValue != null && !string.IsNullOrEmpty(filter.SelectedValue.ToString()))
                {
                    if (filter.FieldName == "product__v")
                    {
                        // The product selector's value is the ProductFilter built in the
                        // constructor. Without a detail group it matches on product alone; with
                        // one it requires product and group together.
                        ProductFilter selectedProduct = filter.SelectedValue as ProductFilter;

                        if (string.IsNullOrEmpty(selectedProduct.DetailGroupId))
                        {
                            ResultTemplates = ResultTemplates.Where(x => x.IsMatchingProduct(selectedProduct.ProductID)).ToList();
                        }
                        else
                        {
                            ResultTemplates = ResultTemplates.Where(x => x.IsMatchingProductAndDetailGroup(selectedProduct.ProductID, selectedProduct.DetailGroupId)).ToList();
                        }
                    }
                    else
                    {
                        // Other fields pass the field name and the selected value, true or false
                        // for Boolean and the entry name for Picklist, to each summary's
                        // IsMatchingField.
                        ResultTemplates = ResultTemplates.Where(x => x.IsMatchingField(filter.FieldName, filter.SelectedValue)).ToList();
                    }
                }
            }

            List<IEmailFragmentSummary> searchResults;
            if (string.IsNullOrEmpty(SearchString))
            {
                searchResults = ResultTemplates;
                // Both branches reset Error to empty on every run.
                Error = string.Empty;
            }
            else
            {
                Error = string.Empty;
                // Words split on spaces are each regex-escaped and joined with ".*", so they must
                // appear in that order, case-insensitive, in the name or the description. "red
                // cap" becomes "red.*cap", which matches "Red wool cap" but not "cap red". Text
                // made only of spaces gives an empty pattern that matches everything.
                string[] words = _searchString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string searchPattern = string.Join(".*", words.Select(word => Regex.Escape(word)));
                // Each match attempt is limited to 500 milliseconds.
                Regex regex = new Regex(searchPattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(500));
                searchResults = ResultTemplates.Where(x => regex.IsMatch(x.FragmentName ?? string.Empty) || regex.IsMatch(x.Description ?? string.Empty)).ToList();
            }
            // The favorites filter applies only when favorites are available and the user turned
            // the toggle on.
            if (IsFavoritesEnabled && _onlyShowFavorites)
            {
                searchResults = searchResults.Where(f => f.IsFavorite).ToList();
            }

            // perform a minimal update to the output collection, so as not to create noise in RX
            for (var i = _fragmentDisplay.Count - 1; i >= 0; i--)
            {
                // Walking backward means RemoveAt only shifts entries that were already checked.
                if (!searchResults.Contains(_fragmentDisplay[i]))
                {
                    _fragmentDisplay.RemoveAt(i);
                }
            }

            // After removal the display holds a subset of the results. Inserting each missing item
            // at its result index restores the result order: results [A,B,C] with display [A,C]
            // puts B at index 1.
            for (var i = 0; i < searchResults.Count; i++)
            {
                var searchItem = searchResults[i];
                if (!_fragmentDisplay.Contains(searchItem))
                {
                    _fragmentDisplay.Insert(i, searchItem);
                }
            }

            // NameHeader embeds the display count, so it must refresh after every run.
            RaisePropertyChanged("NameHeader");
            RaisePropertyChanged("IsFilterSelected");
            // Counts the display after reconciling, so it matches what the view shows.
            AvailableTemplateCount = FragmentDisplay.Count();
            RaisePropertyChanged(nameof(IsNoAvailableTemplatesVisible));
            FiltersApplied?.Invoke(this, EventArgs.Empty);
        }

        public string NameHeader
        {
            get
            {
                // Adds the visible count to the catalog name, for example "Name (12)".
                return string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NAME, MessageCatalogConstants.MSG_CAT_COMMON, "name__v") + " ({0})", _fragmentDisplay.Count);
            }
        }

        public string StatusHeader
        {
            get
            {
                string defaultStatus = "Status";
                // Falls back to "Status" when no status field definition exists.
                Field statusField = _metadataProvider.GetFieldDefn("approved_document__v", "approved_document_status__v", true);

                if (statusField != null)
                {
                    defaultStatus = statusField.Label;
                }


                return defaultStatus;
            }
        }

        public string LanguageHeader
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_LANGUAGE_FILTER, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Language");
            }
        }

        /// <summary>
        /// Return the product label
        /// </summary>
        public string ProductHeader
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_PRODUCT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Product");
            }
        }

        public string DescriptionHeader
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_DESCRIPTION, MessageCatalogConstants.MSG_CAT_TABLET, "Description");
            }
        }

        public string Title
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_ADD_DOCUMENTS, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Add Documents");
            }
        }

        public string FiltersHeader
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_FILTERS_LABEL, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Filters");
            }
        }

        public string AttachFileLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ATTACH_FILE, MessageCatalogConstants.MSG_CAT_COMMON, "Attach File");
            }
        }

        public string ResetLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_RESET, MessageCatalogConstants.MSG_CAT_COMMON, "Reset");
            }
        }

        public string AllLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BOOL_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "All");
            }
        }

        public string CancelLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }

        public string DocumentsLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("DOCUMENTS", MessageCatalogConstants.MSG_CAT_TABLET, "Documents");
            }
        }

        /// <summary>
        /// Returns true if any of the filters are not showing the default value
        /// </summary>
        public bool IsFilterSelected
        {
            get
            {
                // True when any selector shows a non-empty label other than the localized "All"
                // text; it compares labels, not values.
                return _filters?.Any(x => !string.IsNullOrEmpty(x.SelectedItem.Label) && x.SelectedItem.Label != AllLabel) ?? false;
            }
        }

        /// <summary>
        /// Reset Filter
        /// </summary>
        public RelayCommand ResetFilterCommand
        {
            // Created on first access and then reused, so bindings always get the same command
            // instance.
            get { return _resetFilterCommand ?? (_resetFilterCommand = new RelayCommand(ResetFilter)); }
        }

        /// <summary>
        /// Attach Fragment
        /// </summary>
        public RelayCommand AttachFragmentCommand
        {
            // Created once and reused; running it calls AttachCommand.
            get { return _attachFilterCommand ?? (_attachFilterCommand = new RelayCommand(AttachCommand)); }
        }

        /// <summary>
        /// Used to display the error message for the selection limit error
        /// </summary>
        public string Error
        {
            // Set by EnableAdd and cleared by ApplyFilters; each set raises change notification.
            get => _error;
            set
            {
                _error = value;
                RaisePropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// Template display collection, binding collection for the column in question
        /// </summary>
        public ObservableCollection<IEmailFragmentSummary> FragmentDisplay
        {
            // Always the same instance; ApplyFilters edits it in place so bindings keep their
            // reference.
            get { return _fragmentDisplay; }
        }

        /// <summary>
        /// List of Filters to show in the dropdown
        /// </summary>
        public ObservableCollection<FilterSelector> Filters
        {
            get { return _filters; }
        }

        /// <summary>
        /// Returns the selected templates sorted by the selected index the user added them in.
        /// </summary>
        public IEnumerable<IEmailFragmentSummary> SelectedFragments
        {
            // Reads the master list, not the display, so picks hidden by the current filters are
            // still returned. They are sorted by SelectedOrder ascending and copied into a new
            // list.
            get => _EmailFragments.Where(x => x.Selected).OrderBy(x => x.SelectedOrder).ToList();
        }

        #endregion
        #region HELPER METHODS

        /// <summary>
        /// Returns the service's string, or null after logging when the call throws.
        /// </summary>
        public async static Task<string> GetAttachmentFieldValue(string objectName, string objectId, string fieldName, string fileHandle)
        {
            try
            {
                return await ServiceLocator.Current.GetInstance<IAttachmentFieldService>().GetAttachmentFieldString(objectName, objectId, fieldName, fileHandle);
            }
            catch (Exception ex)
            {
                Logger.WriteException($"GetAttachmentFieldValue failed. Object: {objectName} Id: {objectId} Field: {fieldName}", ex);
            }

            return null;
        }

        public override string ToString()
        {
            // Returns the localized dialog title.
            return Title;
        }

        /// <summary>
        /// Builds one summary per record first, then fills names and bodies with batch queries: one
        /// for product names, one for detail group names and one for attachments. disabledIds must
        /// not be null, because it is enumerated at once. disabledCount is only added to, never
        /// reset. The result is sorted by FragmentName.
        /// </summary>
        public static List<IEmailFragmentSummary> ToEmailFragmentSummary(IList<SObject> sobjs, IEnumerable<string> disabledIds, ref int disabledCount)
        {
            List<string> disabled = disabledIds.ToList();
            List<EmailFragmentSummary> resultList = new List<EmailFragmentSummary>();
            //create product id string to setup lookup and fragment object ids
            HashSet<string> productIds = new HashSet<string>();
            HashSet<string> detailGroupIds = new HashSet<string>();
            List<string> objectIds = new List<string>();
            Dictionary<string, string> languageLookup = new Dictionary<string, string>();

            foreach (SObject sobj in sobjs)
            {
                EmailFragmentSummary data = new EmailFragmentSummary();

                string productLookupId = sobj.GetValue("product__v") as string;
                productIds.Add(productLookupId);

                string detailGroupLookupId = sobj.GetValue("detail_group__v") as string;
                if (!string.IsNullOrEmpty(detailGroupLookupId))
                {
                    detailGroupIds.Add(detailGroupLookupId);
                    data.DetailGroupId = detailGroupLookupId;
                }

                objectIds.Add(sobj.id);
                // A missing language__v is treated as an empty code.
                // Language names are resolved once per distinct code through languageLookup.
                string sobjLanguage = sobj.GetValue("language__v")?.ToString() ?? string.Empty;
                if (!languageLookup.ContainsKey(sobjLanguage))
                    languageLookup.Add(sobjLanguage, LanguageCodeHelpers.CodeNameToLanguage("approved_document__v", sobj.object_type__v, sobjLanguage));
                data.Model = sobj as MApprovedDocument;
                data.Id = sobj.id;
                data.ProductID = productLookupId;
                data.Language = languageLookup[sobjLanguage];
                data.FragmentName = sobj.GetValue("name__v") as string;
                data.Description = sobj.GetValue("document_description__v") as string;
                // Fetches the fragment HTML synchronously, one service call per record; a failed
                // fetch leaves the value null.
                data.EmailFragmentHTML = AsyncHelpers.RunSync(() => {
                    return GetAttachmentFieldValue("approved_document__v", sobj.id, "email_fragment_html_file__v", sobj.GetValue("email_fragment_html_file__v") as string);
                });

                // The status label is resolved only for admins, in line with the HasStatus column.
                if (ApprovedEmailUtils.IsUserApprovedEmailAdmin())
                {
                    if (sobj is MApprovedDocument doc)
                    {
                        if (!string.IsNullOrEmpty(doc.approved_document_status__v))
                        {
                            string status = MetadataProvider.GetPicklistLabel(doc.approved_document_status__v, "approved_document__v", "approved_document_status__v");
                            data.Status = status;
                        }
                    }
                }

                // Fragments already on the email start selected and count toward disabledCount.
                // With disabledIds {F2} and records F1, F2 and F3, only F2 is selected and the
                // count grows by one.
                if (disabled.Contains(data.Id))
                {
                    data.Selected = true;
                    disabledCount++;
                }

                resultList.Add(data);
            }

            // Maps product id to name; a repeated id keeps the last name returned.
            Dictionary<string, string> productIdsLookup = new Dictionary<string, string>();

            if (productIds.Count > 0)
            {
                IDataService productSearch = DataServiceFactory.GetInstance();
                productSearch.ObjectName = "product__v";
                productSearch.SelectFields = new HashSet<string>() { "name__v" };
                productSearch.WhereClause = $"id in {StringUtils.ToCommaSeperated(productIds)}";
                productSearch.Execute(true);

                foreach (SObject currentProduct in productSearch.GetSObjects())
                {
                    string productName = currentProduct.GetValue("name__v") as string;

                    //update or add to lookup
                    if (productIdsLookup.ContainsKey(currentProduct.id))
                        productIdsLookup[currentProduct.id] = productName;
                    else
                        productIdsLookup.Add(currentProduct.id, productName);
                }
            }

            Dictionary<string, string> detailGroupIdsLookup = new Dictionary<string, string>();

            if (detailGroupIds.Count > 0)
            {
                // Detail group names are read from the product__v object as well, by id.
                var detailGroupsDataService = DataServiceFactory.GetInstance();
                detailGroupsDataService.ObjectName = "product__v";
                detailGroupsDataService.SelectFields = new HashSet<string>() { "name__v" };
                detailGroupsDataService.WhereClause = $"id in {StringUtils.ToCommaSeperated(detailGroupIds)}";
                detailGroupsDataService.Execute(true);

                foreach (var detailGroup in detailGroupsDataService.GetSObjects())
                {
                    var detailGroupName = detailGroup.GetValue("name__v") as string;

                    //update or add to lookup
                    if (detailGroupIdsLookup.ContainsKey(detailGroup.id))
                    {
                        detailGroupIdsLookup[detailGroup.id] = detailGroupName;
                    }
                    else
                    {
                        detailGroupIdsLookup.Add(detailGroup.id, detailGroupName);
                    }
                }
            }

            foreach (var item in resultList)
            {
                // Without a group the label is the product name; with one it is "Product | Group".
                // The indexers require each id to have come back from the name queries above.
                if (string.IsNullOrEmpty(item.DetailGroupId))
                {
                    //append product name
                    item.Product = productIdsLookup[item.ProductID];
                }
                else
                {
                    //append product name + group name
                    item.Product = string.Format("{0} | {1}",
                        productIdsLookup[item.ProductID],
                        detailGroupIdsLookup[item.DetailGroupId]);
                }
            }

            // Attachment Body values are base64 text, decoded as UTF-8 into the matching summary's
            // Body. Attachments whose parent is not in the list are ignored, and when a parent has
            // several attachments, the last one processed wins.
            if (objectIds.Count > 0)
            {
                IDataService productSearch = DataServiceFactory.GetInstance();
                productSearch.ObjectName = "attachment__sys";
                productSearch.SelectFields = new HashSet<string>() { "Body", "ParentId" };
                productSearch.WhereClause = $"ParentId in {StringUtils.ToCommaSeperated(objectIds)}";
                productSearch.Execute(true);

                foreach (SObject currentAttachment in productSearch.GetSObjects())
                {
                    string content = currentAttachment.GetValue("Body") as string;
                    string parentId = currentAttachment.GetValue("ParentId") as string;

                    if (!string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(parentId))
                    {
                        try
                        {
                            
                            EmailFragmentSummary currentEmail = resultList.FirstOrDefault(x => x.Id == parentId);

                            if (currentEmail != null)
                            {
                                // Text that is not valid base64 throws here; the catch below
                                // leaves that summary's Body unchanged.
                                byte[] decodedBytes = Convert.FromBase64String(content);
                                content = Encoding.UTF8.GetString(decodedBytes, 0, decodedBytes.Length);                                
                                currentEmail.Body = content;
                            }
                        }
                        catch (Exception ex)
                        {
                            //don't have to do anything here
                        }
                    }
                }
            }

            //sort by name
            resultList = resultList.OrderBy(x => x.FragmentName).ToList();

            return resultList.Cast<IEmailFragmentSummary>().ToList();
        }

        #endregion

        /// <summary>
        /// updates the properties that are dependent on the selected count for the ui
        /// </summary>
        public void UpdateSelectedCount()
        {
            // Counts Selected across the master list, including fragments hidden by filters. It
            // must be called after any code changes Selected, since the count is not recomputed
            // anywhere else.
            SelectedCount = _EmailFragments.Count(x => x.Selected);
            RaisePropertyChanged("StrAddSelected");
            RaisePropertyChanged("EnableAdd");
            RaisePropertyChanged("TotalTemplateCount");
            RaisePropertyChanged("IsFilterSelected");
        }

        /// <summary>
        /// Templates (count)
        /// </summary>
        public string TotalTemplateCount
        {
            get
            {
                // Shows the selected count, not the visible count; with two selected the default
                // gives "Documents (2)".
                return string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_DOCUMENTS, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Documents ({0})"), SelectedCount);
            }
        }

        public string SearchLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");
            }
        }

        /// <summary>
        /// Resets any selections to nothing being selected.
        /// </summary>
        public void CancelSelection()
        {
            // Clears every fragment, including those pre-selected from originalIds, and marks
            // their order as -1.
            foreach (var i in _EmailFragments)
            {
                i.Selected = false;
                i.SelectedOrder = -1;
            }

            UpdateSelectedCount();
        }

        /// <summary>
        /// Only the selectors are changed here; this method does not itself call ApplyFilters or
        /// raise IsFilterSelected.
        /// </summary>
        public void ResetFilter()
        {
            foreach (FilterSelector filter in Filters)
            {
                filter.SelectedItem = null;
            }
        }

        /// <summary>
        /// The service returns the updated bookmark, or null, in which case this returns false and
        /// nothing is saved. On success the bookmark is saved, all flags are restamped and the
        /// filters rerun, so a favorites-only view drops an entry that was just unmarked.
        /// </summary>
        public bool ToggleFavorite(EmailFragmentSummary fragment)
        {
            var bookmark = _aeFavoritesService.ToggleFavorite(fragment.FilterCriteriaEntry, _fragmentFavoritesBookmark, "approved_email_fragment_favorites__v");
            if (bookmark == null)
            {
                return false;
            }
            _fragmentFavoritesBookmark = bookmark;
            _aeFavoritesService.SaveBookmark(_fragmentFavoritesBookmark);

            StampFavoriteFlags();
            ApplyFilters();

            return true;
        }

        private void StampFavoriteFlags()
        {
            // Only EmailFragmentSummary instances are stamped. The bookmark comes from the
            // constructor or from ToggleFavorite.
            foreach (EmailFragmentSummary fragment in _EmailFragments.OfType<EmailFragmentSummary>())
            {
                fragment.IsFavorite = _aeFavoritesService.IsFavorited(fragment.FilterCriteriaEntry, _fragmentFavoritesBookmark);
            }
        }

        public void AttachCommand()
        {
            // Passes every fragment in the master list, selected or not, rather than
            // SelectedFragments.
            AttachEventHandler?.Invoke(this, _EmailFragments);
        }
    }
}
