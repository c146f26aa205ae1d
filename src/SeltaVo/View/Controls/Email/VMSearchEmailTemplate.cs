/*
 * A view model for searching email templates. It loads every template once, keeps only templates
 * that allow documents and are not email-builder ones when CLM short links are present, and stamps
 * favorite flags from the bookmark. The two GetEmailTemplates overloads each store part of the
 * filter state, product, language and content type in one and text in the other, and both run
 * PerformFilterings. That method combines all stored criteria and refills one shared collection,
 * then sets EntryCount, which fires EntryCountChanged. ToggleFavorite saves the updated bookmark,
 * restamps the flags and drops the row when only favorites are shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Location;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Email;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.Email
{
    internal class VMSearchEmailTemplate : TortenexObservableObject
    {
        private SearchEmailTemplate _searchTemplate;

        /// <summary>
        /// Stored filter criteria; null or empty means that filter is not applied.
        /// </summary>
        IEnumerable<ProductAndItsGroup> _filterByProducts;
        IEnumerable<ContentTypeDescription> _filterByContentType;

        private readonly IAEFavoritesService _aeFavoritesService;
        /// <summary>
        /// Loaded only when favorites are enabled, otherwise left null.
        /// </summary>
        private MBookmark _templateFavoritesBookmark;

        public bool IsFavoritesEnabled { get; private set; }

        private bool _onlyShowFavorites;

        /// <summary>
        /// Setting this does not re-run filtering; the next GetEmailTemplates call applies it.
        /// </summary>
        public bool OnlyShowFavorites
        {
            get => _onlyShowFavorites;
            set
            {
                _onlyShowFavorites = value;
                RaisePropertyChanged(nameof(OnlyShowFavorites));
                RaisePropertyChanged(nameof(IsNoAvailableTemplatesVisible));
            }
        }

        public string OnlyShowFavoritesLabel => MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_APPROVEDEMAIL_ONLY_SHOW_FAVORITES,
            MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
            def: "Only Show Favorites");

        public event EventHandler<int>? EntryCountChanged;
        private int _entryCount;

        private bool _isLanguageFieldOnPageLayout;
        public bool IsNoAvailableTemplatesVisible => EntryCount == 0;

        public string NoAvailableTemplatesLabel => MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_APPROVEDEMAIL_NO_TEMPLATES_AVAILABLE,
            MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
            def: "No email templates available");

        /// <summary>
        /// The one collection instance every GetEmailTemplates call returns, cleared and refilled
        /// in place so bound views follow the changes.
        /// </summary>
        private ObservableCollection<EmailTemplateSummary> _filteredResult = new();
        private string _filterByText = string.Empty;
        private string _filterByLanguage = string.Empty;
        /// <summary>
        /// Null until GetAllEmailTemplates is first read, then cached.
        /// </summary>
        private List<EmailTemplateSummary>? _allTemplateSummary = null;
        public VMSearchEmailTemplate(SearchEmailTemplate searchTemplate)
        {
            _searchTemplate = searchTemplate;

            ProductsDataFromMySetup = new SearchProductData(false, false);
            // Asks the owning control for its entry module to decide whether the language filter
            // field is shown.
            IsLanguageFieldOnPageLayout = ApprovedEmailUtils.IsLanguageFieldOnPageLayout(_searchTemplate.GetEntryPointModule());

            _aeFavoritesService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAEFavoritesService>();
            IsFavoritesEnabled = _aeFavoritesService.IsFavoritesEnabled();
            if (IsFavoritesEnabled)
            {
                _templateFavoritesBookmark = _aeFavoritesService.LoadFavoritesBookmark("approved_email_template_favorites__v");
            }
        }

        /// <summary>
        /// A null result from the service means nothing changed, so false is returned and the
        /// bookmark is kept. Otherwise the new bookmark is stored, saved and used to restamp every
        /// row. In favorites-only mode, a row that is no longer a favorite is removed and the count
        /// updated without re-running the other filters.
        /// </summary>
        public bool ToggleFavorite(EmailTemplateSummary template)
        {
            MBookmark? updated = _aeFavoritesService.ToggleFavorite(
                template.FilterCriteriaEntry,
                _templateFavoritesBookmark,
                "approved_email_template_favorites__v");
            if (updated is null)
            {
                return false;
            }
            _templateFavoritesBookmark = updated;
            _aeFavoritesService.SaveBookmark(_templateFavoritesBookmark);
            StampFavoriteFlags();
            if (_onlyShowFavorites && !template.IsFavorite)
            {
                _filteredResult.Remove(template);
                EntryCount = _filteredResult.Count;
            }
            return true;
        }

        // Reflect current bookmark state onto EmailTemplateSummary rows.
        private void StampFavoriteFlags()
        {
            // Before the templates are loaded there is nothing to stamp; the loader stamps them
            // itself.
            if (_allTemplateSummary is null)
            {
                return;
            }
            foreach (EmailTemplateSummary t in _allTemplateSummary)
            {
                t.IsFavorite = _aeFavoritesService.IsFavorited(t.FilterCriteriaEntry, _templateFavoritesBookmark);
            }
        }

        public SearchProductData ProductsDataFromMySetup { get; private set; }
    
        /// <summary>
        /// Each set raises the count label, the empty-state visibility and EntryCountChanged, even
        /// when the value is unchanged.
        /// </summary>
        public int EntryCount
        {
            get { return _entryCount; }
            set
            {
                _entryCount = value;
                RaisePropertyChanged(nameof(EntryCount));
                RaisePropertyChanged(nameof(TotalTemplateCount));

                RaisePropertyChanged(nameof(IsNoAvailableTemplatesVisible));

                EntryCountChanged?.Invoke(this, _entryCount);
            }
        }

        /// <summary>
        /// Formats the catalog text with the count, for example "Email Templates (12)" with the
        /// default.
        /// </summary>
        public string TotalTemplateCount => string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_TEMPLATES, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, def: "Email Templates ({0})"), EntryCount);

        public string SearchLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, def: "Search");

        public bool IsLanguageFieldOnPageLayout
        {
            get
            {
                return _isLanguageFieldOnPageLayout;
            }
            set
            {
                _isLanguageFieldOnPageLayout = value;
                RaisePropertyChanged(nameof(IsLanguageFieldOnPageLayout));
            }
        }

        public string ResetLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_RESET, MessageCatalogConstants.MSG_CAT_COMMON, def: "Reset");
        public string FilterOptionTitle => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_FILTERS_LABEL, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, def: "Filters");
        public ObservableCollection<EmailTemplateSummary> GetEmailTemplates(IEnumerable<ProductAndItsGroup> filters, string languageFilter, IEnumerable<ContentTypeDescription> contentTypes)
        {
            // A blank language, the undefined-language text or "All_vod" clears the language
            // filter; anything else is trimmed, so " en " becomes "en". The stored text filter is
            // kept.
            _filterByLanguage = string.IsNullOrWhiteSpace(languageFilter) || languageFilter == ApprovedEmailUtils.UndefinedLanguageText || languageFilter == "All_vod" ? string.Empty : languageFilter.Trim();
            _filterByContentType = contentTypes;
            _filterByProducts = filters;
            return PerformFilterings();
        }

        public ObservableCollection<EmailTemplateSummary> GetEmailTemplates(string filterText)
        {
            // Only the text changes; the product, language and content type filters stay as the
            // last call left them.
            _filterByText = filterText;
            return PerformFilterings();
        }

        /// <summary>
        /// With this method, different filtering will have an AND relation
        /// If it doesn't have any parameter, all email templates will get returned
        /// </summary>
        private ObservableCollection<EmailTemplateSummary> PerformFilterings()
        {
            List<EmailTemplateSummary> all = GetAllEmailTemplates;
            List<EmailTemplateSummary> result = new();
            // Product filter: a union over the chosen products in first-match order, with Contains
            // keeping a template that matches several products from appearing twice.
            if (_filterByProducts != null && _filterByProducts.Count() > 0)
            {
                foreach (var currentProduct in _filterByProducts)
                {
                    var tmp = all.Where(x => x.IsMatchId(currentProduct));
                    foreach (var summary in tmp)
                    {
                        if (!result.Contains(summary))
                        {
                            result.Add(summary);
                        }
                    }
                }
            }
            else
            {
                result.AddRange(all);
            }

            // Exact, case-sensitive match on LanguageCode.
            if (!string.IsNullOrEmpty(_filterByLanguage))
            {
                List<EmailTemplateSummary> languageFiltered = result.Where(x => x.LanguageCode == _filterByLanguage).ToList();
                result.Clear();
                result = languageFiltered;
            }

            // Content types: the matches for each type are appended in the order the types are
            // given.
            if (_filterByContentType != null && _filterByContentType.Count() > 0)
            {
                List<EmailTemplateSummary> contentTmp = new List<EmailTemplateSummary>();

                foreach (ContentTypeDescription ct in _filterByContentType)
                {
                    contentTmp.AddRange(result.Where(x => x.ContentTypeId == ct.Id).ToList());
                }

                result = contentTmp;
            }

            // The query is lowercased and split on spaces. A row is kept when every word is in its
            // Description, or every word is in its TemplateName. For example, "flu update" matches
            // the name "Flu Vaccine Update", but not a row with "flu" only in the name and
            // "update" only in the description.
            if (!string.IsNullOrEmpty(_filterByText))
            {
                string lowerCase = _filterByText.ToLower();
                string[] queryWords = lowerCase.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                List<EmailTemplateSummary> textFiltered = result
                    .Where(x =>
                        queryWords.All(word => x.Description.ToLower().Contains(word))
                        ||
                        queryWords.All(word => x.TemplateName.ToLower().Contains(word))
                    )
                    .ToList();
                result.Clear();
                result = textFiltered;
            }

            // "Only Show Favorites" toggle narrows the page to bookmarked rows.
            // Applied last so the toggle composes with product/language/text/
            // content-type filters rather than bypassing them.
            if (IsFavoritesEnabled && _onlyShowFavorites)
            {
                result = result.Where(t => t.IsFavorite).ToList();
            }

            // The shared collection is refilled item by item instead of being replaced, so
            // existing bindings stay attached.
            _filteredResult.Clear();
            AddRange(result);

            // Set after the refill so listeners see the final count.
            EntryCount = _filteredResult.Count;

            return _filteredResult;
        }


        private void AddRange(IEnumerable<EmailTemplateSummary> summaries)
        {
            foreach (EmailTemplateSummary summary in summaries)
            {
                _filteredResult.Add(summary);
            }
        }

        /// <summary>
        /// Loads and caches on the first read. The CLM narrowing and the favorite stamping apply to
        /// that first load only.
        /// </summary>
        public List<EmailTemplateSummary> GetAllEmailTemplates
        {
            get
            {
                if (_allTemplateSummary != null)
                {
                    return _allTemplateSummary;
                }

                _allTemplateSummary = ApprovedEmailUtils.GetAllEmailTemplates(_searchTemplate.GetEntryPointModule());

                // With CLM short links present, only templates that allow documents and are not
                // email-builder ones are kept.
                if (_searchTemplate.ClmPresentationShortLinks != null && _searchTemplate.ClmPresentationShortLinks.Any())
                {
                    _allTemplateSummary = _allTemplateSummary.Where(x => x.AllowDocuments && !x.IsEmailBuilder).ToList();
                }

                // Runs after the cache is assigned, because StampFavoriteFlags does nothing while
                // the cache is null.
                if (IsFavoritesEnabled)
                {
                    StampFavoriteFlags();
                }

                return _allTemplateSummary;
            }
        }

    }
}
