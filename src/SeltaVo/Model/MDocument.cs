/*
 * Holds one document record as a set of observable properties and derives views from its raw
 * string fields: parsed version numbers, a document type, a list of custom reactions and, above
 * all, product assignments. Product data flows from product_group__v, detail_group__v and
 * detail_product__v through PopulateProductCollection into a private list of pairs. The product
 * helpers then resolve those pairs against RepoProducts and RepoCallReports. Most derived views
 * are computed lazily on first access and kept in private fields. The version caches reset
 * whenever their source string is set, but the product caches reset only through
 * ClearProductCache, so it must be called after the product fields change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Repository;

namespace SeltaVo.Model
{
    /// <summary>
    /// Derives from SObject and sets its object name in the constructor. Computed views such as
    /// MajorVersion, DocumentType and UserProducts carry JsonIgnore, so Newtonsoft.Json skips them
    /// while the stored fields round-trip through their property setters.
    /// </summary>
    public class MDocument : SObject
    {
        /// <summary>
        /// The four backing_field__x values are stored like the __v fields; nothing in this class
        /// derives them from other members.
        /// </summary>
        private string _website_backing_field__x;
        private string _keyword_backing_field__x;
        private string _shared_resource_backing_field__x;
        private bool _is_shared_resource_backing_field__x;
        /// <summary>
        /// version_id is the key HqSlideNotes passes to RepoSlideNotes when it loads the notes.
        /// </summary>
        private string _version_id;
        private string _document_id;
        private string _unversioned_mobile_id__v;
        private bool? _allow_pdf_download__v;
        private bool? _allow_remote_clm__v;
        private bool? _allow_source_download__v;
        private bool? _binder__v;
        private string _brand__v;
        private string _cdn_path__v;
        private string _cdn_processing_status__v;
        private string _cdn_status__v;
        private string _classification__v;
        private string _clm_id__v;
        private bool? _consent_required_for_sending__v;
        private string _content_group__v;
        private string _content_processing_error__v;
        private string _content_processing_status__v;
        private string _content_type__v;
        private string _country__v;
        private string _custom_reaction__v;
        private string _description__v;
        private string _detail_group__v;
        private string _detail_product__v;
        private string _directory__v;
        private string _disable_actions__v;
        private bool? _display_fax_header_page_numbers__v;
        private DateTime? _document_creation_date__v;
        private bool? _enable_survey_overlay__v;
        private DateTime? _end_date__v;
        private string _external_display_name__v;
        private string _fax_header_text__v;
        private string _filename__v;
        private string _format__v;
        private string _from_fax_number__v;
        private bool? _hidden__v;
        private string _indication__v;
        private string _ios_resolution__v;
        private string _keyword__v;
        private bool? _latest_version__v;
        private string _legacy_crm_id__v;
        private bool? _legacy_ipad_content_mode__v;
        private string _lifecycle__v;
        private string _major_version_number__v;
        /// <summary>
        /// Null means the major version string has not been parsed since it was last set; the
        /// major_version_number__v setter resets it to null.
        /// </summary>
        private int? _majorVersionParsed;
        private string _md5checksum__v;
        private string _media_file_crc__v;
        private string _media_file_name__v;
        private long _media_file_size__v;
        private string _media_type__v;
        private string _message_template__v;
        private string _minor_version_number__v;
        /// <summary>
        /// Same role as _majorVersionParsed, for the minor version string.
        /// </summary>
        private int? _minorVersionParsed;
        private int? _page_count__v;
        private string _presentation_id__v;
        private string _presentation_type__v;
        private string _product__v;
        private string _product_family__v;
        private string _product_group__v;
        private bool? _publish_for_tortenex_crm_fax__v;
        private string _rendition_md5__v;
        private string _segment__v;
        private bool? _share_as_engage_link__v;
        private string _size__v;
        private DateTime? _start_date__v;
        private string _subtype__v;
        private string _survey__v;
        private bool? _syncoffline__v;
        private string _target_platform__v;
        private string _title__v;
        private int? _total_slides__v;
        private bool? _training__v;
        private string _type__v;
        private string _url__v;
        private DateTime? _version_modified_date__v;
        private string _vexternal_id__v;
        private string _source_vault_external_id__v;
        private string _source_vault_guid__v;
        private string _source_vault_dns__v;
        private string _language__v;
        /// <summary>
        /// Built by PopulateProductCollection: the first element holds a product id and the second
        /// an optional group id, taken from a product group's product_catalog__v or from
        /// detail_group__v. Null means not built yet, while an empty list means built with no
        /// assignments.
        /// </summary>
        private List<(string Catalog, string? Detail)>? _productCollection;
        /// <summary>
        /// Cached result of GetAllProductDetails; an empty string counts as not cached, so an empty
        /// result is rebuilt on the next call.
        /// </summary>
        private string? _allDetails;

        public MDocument()
        {
            // Sets the SObject object name on every new instance, before any property is assigned.
            SObjName = "documents";
        }

        /// <summary>
        /// Compiled once and shared by all instances; it accepts three runs of digits joined by two
        /// underscores. For example, "101_3_1" matches, while "101_3" and "101_3_1x" do not; .NET's
        /// $ also accepts a single trailing newline.
        /// </summary>
        private static readonly Regex _documentIdRegex = new Regex(@"^\d+_\d+_\d+$", RegexOptions.Compiled);

        /// <summary>
        /// Null or empty input returns false without running the regex.
        /// </summary>
        public static bool IsDocumentId(string value)
            => !string.IsNullOrEmpty(value) && _documentIdRegex.IsMatch(value);

        public string website_backing_field__x { get => _website_backing_field__x; set => SetProperty(ref _website_backing_field__x, value); }
        public string keyword_backing_field__x { get => _keyword_backing_field__x; set => SetProperty(ref _keyword_backing_field__x, value); }
        public string shared_resource_backing_field__x { get => _shared_resource_backing_field__x; set => SetProperty(ref _shared_resource_backing_field__x, value); }
        public bool is_shared_resource_backing_field__x { get => _is_shared_resource_backing_field__x; set => SetProperty(ref _is_shared_resource_backing_field__x, value); }

        public string version_id { get => _version_id; set => SetProperty(ref _version_id, value); }
        public string document_id { get => _document_id; set => SetProperty(ref _document_id, value); }
        public string unversioned_mobile_id__v { get => _unversioned_mobile_id__v; set => SetProperty(ref _unversioned_mobile_id__v, value); }
        public bool? allow_pdf_download__v { get => _allow_pdf_download__v; set => SetProperty(ref _allow_pdf_download__v, value); }
        public bool? allow_remote_clm__v { get => _allow_remote_clm__v; set => SetProperty(ref _allow_remote_clm__v, value); }
        public bool? allow_source_download__v { get => _allow_source_download__v; set => SetProperty(ref _allow_source_download__v, value); }
        public bool? binder__v { get => _binder__v; set => SetProperty(ref _binder__v, value); }
        public string brand__v { get => _brand__v; set => SetProperty(ref _brand__v, value); }
        public string cdn_path__v { get => _cdn_path__v; set => SetProperty(ref _cdn_path__v, value); }
        public string cdn_processing_status__v { get => _cdn_processing_status__v; set => SetProperty(ref _cdn_processing_status__v, value); }
        public string cdn_status__v { get => _cdn_status__v; set => SetProperty(ref _cdn_status__v, value); }
        public string classification__v { get => _classification__v; set => SetProperty(ref _classification__v, value); }
        public string clm_id__v { get => _clm_id__v; set => SetProperty(ref _clm_id__v, value); }
        public bool? consent_required_for_sending__v { get => _consent_required_for_sending__v; set => SetProperty(ref _consent_required_for_sending__v, value); }
        public string content_group__v { get => _content_group__v; set => SetProperty(ref _content_group__v, value); }
        public string content_processing_error__v { get => _content_processing_error__v; set => SetProperty(ref _content_processing_error__v, value); }
        public string content_processing_status__v { get => _content_processing_status__v; set => SetProperty(ref _content_processing_status__v, value); }
        public string content_type__v { get => _content_type__v; set => SetProperty(ref _content_type__v, value); }
        public string country__v { get => _country__v; set => SetProperty(ref _country__v, value); }
        /// <summary>
        /// The setter keeps CustomReactions in step with this comma-separated string. For example,
        /// " a, ,b " yields ["a", "b"], while null or empty leaves the list empty.
        /// </summary>
        public string custom_reaction__v
        {
            get => _custom_reaction__v;
            set
            {
                // Assigning the current value again skips both the list rebuild and SetProperty.
                if (_custom_reaction__v != value)
                {
                    // Update list if value changes
                    _customReactions.Clear();
                    if (!string.IsNullOrEmpty(value))
                    {
                        _customReactions.AddAll(value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
                    }
                    // The list is refilled before the backing field is stored, so anything that
                    // runs inside SetProperty already sees the new entries.
                    SetProperty(ref _custom_reaction__v, value);
                }
            }
        }

        /// <summary>
        /// Always the same list instance; the custom_reaction__v setter clears and refills it in
        /// place, so references held by callers see later changes.
        /// </summary>
        private List<string> _customReactions = new List<string>();
        /// <summary>
        /// Excluded from JSON because it is derived; on deserialization it is filled through the
        /// custom_reaction__v setter instead.
        /// </summary>
        [JsonIgnore]
        public List<string> CustomReactions => _customReactions;
        public string description__v { get => _description__v; set => SetProperty(ref _description__v, value); }
        public string detail_group__v { get => _detail_group__v; set => SetProperty(ref _detail_group__v, value); }
        public string detail_product__v { get => _detail_product__v; set => SetProperty(ref _detail_product__v, value); }
        public string directory__v { get => _directory__v; set => SetProperty(ref _directory__v, value); }
        public string disable_actions__v { get => _disable_actions__v; set => SetProperty(ref _disable_actions__v, value); }
        public bool? display_fax_header_page_numbers__v { get => _display_fax_header_page_numbers__v; set => SetProperty(ref _display_fax_header_page_numbers__v, value); }
        public DateTime? document_creation_date__v { get => _document_creation_date__v; set => SetProperty(ref _document_creation_date__v, value); }
        public bool? enable_survey_overlay__v { get => _enable_survey_overlay__v; set => SetProperty(ref _enable_survey_overlay__v, value); }
        public DateTime? end_date__v { get => _end_date__v; set => SetProperty(ref _end_date__v, value); }
        public string external_display_name__v { get => _external_display_name__v; set => SetProperty(ref _external_display_name__v, value); }
        public string fax_header_text__v { get => _fax_header_text__v; set => SetProperty(ref _fax_header_text__v, value); }
        public string filename__v { get => _filename__v; set => SetProperty(ref _filename__v, value); }
        public string format__v { get => _format__v; set => SetProperty(ref _format__v, value); }
        public string from_fax_number__v { get => _from_fax_number__v; set => SetProperty(ref _from_fax_number__v, value); }
        public bool? hidden__v { get => _hidden__v; set => SetProperty(ref _hidden__v, value); }
        public string indication__v { get => _indication__v; set => SetProperty(ref _indication__v, value); }
        public string ios_resolution__v { get => _ios_resolution__v; set => SetProperty(ref _ios_resolution__v, value); }
        public string keyword__v { get => _keyword__v; set => SetProperty(ref _keyword__v, value); }
        public bool? latest_version__v { get => _latest_version__v; set => SetProperty(ref _latest_version__v, value); }
        public string legacy_crm_id__v { get => _legacy_crm_id__v; set => SetProperty(ref _legacy_crm_id__v, value); }
        public bool? legacy_ipad_content_mode__v { get => _legacy_ipad_content_mode__v; set => SetProperty(ref _legacy_ipad_content_mode__v, value); }
        public string lifecycle__v { get => _lifecycle__v; set => SetProperty(ref _lifecycle__v, value); }
        /// <summary>
        /// Clearing _majorVersionParsed before storing makes MajorVersion parse the new string on
        /// its next read. For example, "3" gives 3, while null, "" or "3a" give 0.
        /// </summary>
        public string major_version_number__v { get => _major_version_number__v; set { _majorVersionParsed = null; SetProperty(ref _major_version_number__v, value); } }

        /// <summary>
        /// Major version number as an integer for efficient numeric comparison.
        /// Cached on first access to avoid repeated string parsing.
        /// </summary>
        [JsonIgnore]
        public int MajorVersion
            => _majorVersionParsed ??= (int.TryParse(_major_version_number__v, out int val) ? val : 0);

        public string md5checksum__v { get => _md5checksum__v; set => SetProperty(ref _md5checksum__v, value); }
        public string media_file_crc__v { get => _media_file_crc__v; set => SetProperty(ref _media_file_crc__v, value); }
        public string media_file_name__v { get => _media_file_name__v; set => SetProperty(ref _media_file_name__v, value); }
        public long media_file_size__v { get => _media_file_size__v; set => SetProperty(ref _media_file_size__v, value); }
        public string media_type__v { get => _media_type__v; set => SetProperty(ref _media_type__v, value); }
        public string message_template__v { get => _message_template__v; set => SetProperty(ref _message_template__v, value); }
        /// <summary>
        /// Same reset as the major version. Parsing lets "10" compare above "9", which a plain
        /// string comparison would order the other way.
        /// </summary>
        public string minor_version_number__v { get => _minor_version_number__v; set { _minorVersionParsed = null; SetProperty(ref _minor_version_number__v, value); } }

        /// <summary>
        /// Minor version number as an integer for efficient numeric comparison.
        /// Cached on first access to avoid repeated string parsing.
        /// </summary>
        [JsonIgnore]
        public int MinorVersion
            => _minorVersionParsed ??= (int.TryParse(_minor_version_number__v, out int val) ? val : 0);

        public int? page_count__v { get => _page_count__v; set => SetProperty(ref _page_count__v, value); }
        public string presentation_id__v { get => _presentation_id__v; set => SetProperty(ref _presentation_id__v, value); }
        public string presentation_type__v { get => _presentation_type__v; set => SetProperty(ref _presentation_type__v, value); }
        public string product__v { get => _product__v; set => SetProperty(ref _product__v, value); }
        public string product_family__v { get => _product_family__v; set => SetProperty(ref _product_family__v, value); }
        public string product_group__v { get => _product_group__v; set => SetProperty(ref _product_group__v, value); }
        public bool? publish_for_tortenex_crm_fax__v { get => _publish_for_tortenex_crm_fax__v; set => SetProperty(ref _publish_for_tortenex_crm_fax__v, value); }
        public string rendition_md5__v { get => _rendition_md5__v; set => SetProperty(ref _rendition_md5__v, value); }
        public string segment__v { get => _segment__v; set => SetProperty(ref _segment__v, value); }
        public bool? share_as_engage_link__v { get => _share_as_engage_link__v; set => SetProperty(ref _share_as_engage_link__v, value); }
        public string size__v { get => _size__v; set => SetProperty(ref _size__v, value); }
        public DateTime? start_date__v { get => _start_date__v; set => SetProperty(ref _start_date__v, value); }
        public string subtype__v { get => _subtype__v; set => SetProperty(ref _subtype__v, value); }
        public string survey__v { get => _survey__v; set => SetProperty(ref _survey__v, value); }
        public bool? syncoffline__v { get => _syncoffline__v; set => SetProperty(ref _syncoffline__v, value); }
        public string target_platform__v { get => _target_platform__v; set => SetProperty(ref _target_platform__v, value); }
        public string title__v { get => _title__v; set => SetProperty(ref _title__v, value); }
        public int? total_slides__v { get => _total_slides__v; set => SetProperty(ref _total_slides__v, value); }
        public bool? training__v { get => _training__v; set => SetProperty(ref _training__v, value); }
        public string type__v { get => _type__v; set => SetProperty(ref _type__v, value); }
        public string url__v { get => _url__v; set => SetProperty(ref _url__v, value); }
        public DateTime? version_modified_date__v { get => _version_modified_date__v; set => SetProperty(ref _version_modified_date__v, value); }
        public string vexternal_id__v { get => _vexternal_id__v; set => SetProperty(ref _vexternal_id__v, value); }
        public string source_vault_external_id__v { get => _source_vault_external_id__v; set => SetProperty(ref _source_vault_external_id__v, value); }
        public string source_vault_guid__v { get => _source_vault_guid__v; set => SetProperty(ref _source_vault_guid__v, value); }
        public string source_vault_dns__v { get => _source_vault_dns__v; set => SetProperty(ref _source_vault_dns__v, value); }
        public string language__v { get => _language__v; set => SetProperty(ref _language__v, value); }

        /// <summary>
        /// Returns true when the presentation's presentation_type__v is custom__v (case-insensitive).
        /// Returns false for hq__v, configured, or null/empty values.
        /// </summary>
        [JsonIgnore]
        public bool IsCustomPresentation
        {
            get
            {
                // A null or empty type counts as not custom and is never compared.
                if (string.IsNullOrEmpty(presentation_type__v))
                {
                    return false;
                }
                return presentation_type__v.Equals("custom__v", StringComparison.OrdinalIgnoreCase);
            }
            // The setter writes only two values: true stores custom__v and false stores hq__v, so
            // assigning false to a configured presentation turns it into hq__v.
            set => presentation_type__v = value ? "custom__v" : "hq__v";
        }
        
        /// <summary>
        /// Gets the type of the document
        /// </summary>
        [JsonIgnore]
        public DocumentType DocumentType
        {
            get
            {
                // Matching is exact and case-sensitive, unlike IsCustomPresentation; any other
                // value, including null, maps to Unknown.
                switch (this.type__v)
                {
                    case "presentation__v":
                        return DocumentType.Presentation;
                    case "slide__v":
                        return DocumentType.Slide;
                    case "shared_resource__v":
                        return DocumentType.SharedResource;
                    default:
                        return DocumentType.Unknown;
                }
            }
        }

        /// <summary>
        /// Returns the document version as "major.minor" without hex conversion.
        /// </summary>
        [JsonIgnore]
        public string VersionString
            => this.major_version_number__v + "." + this.minor_version_number__v;

        // Transient cache for HQ slide notes -- populated from DB on first access,
        // not persisted (excluded from serialization).
        private string? _hqSlideNotes;
        /// <summary>
        /// HQ slide notes text, loaded from the database on first access.
        /// Returns empty string if no notes found.
        /// </summary>
        [JsonIgnore]
        public string HqSlideNotes
            => _hqSlideNotes ??= RepoSlideNotes.GetBySlideDocumentVersion(version_id)?.notes__v ?? string.Empty;

        /// <summary>
        /// Pre-populate the notes cache with an already-loaded value.
        /// </summary>
        public void SetHqSlideNotesCache(string? notes)
            => _hqSlideNotes = notes ?? string.Empty;

        /* Slide Products Helpers */

        // Cached user-authorised MProduct list, built on first access.
        private List<MProduct>? _userProducts;

        /// <summary>
        /// Returns the products this slide is authorised for, filtered to those the current
        /// user can view. Catalog products that the user is not authorised for are excluded.
        /// Cached on first access.
        /// </summary>
        [JsonIgnore]
        public List<MProduct> UserProducts
        {
            get
            {
                // A non-null list is returned as is, even when empty, so the repositories are
                // queried at most once until ClearProductCache runs.
                if (_userProducts != null) return _userProducts;

                _userProducts = new List<MProduct>();
                // Builds the pair list if no other product helper has built it yet.
                if (_productCollection == null)
                    PopulateProductCollection();

                // Each pair is checked with RepoProducts.IsProdViewable using both elements before
                // any lookup, so pairs the user may not view never reach GetCallProduct.
                foreach (var entry in _productCollection!)
                {
                    // Filter to products the current user is authorised to view
                    if (!RepoProducts.IsProdViewable(entry.Catalog, entry.Detail)) continue;

                    // A pair with a second element is resolved by the two-argument GetCallProduct,
                    // which receives that second element first and the first element second. Such
                    // pairs are dropped when their first element is empty.
                    if (StringExtensions.IsSomething(entry.Detail))
                    {
                        // Detail group identifies a specific product group record
                        if (StringExtensions.IsNothing(entry.Catalog)) continue;
                        var group = RepoCallReports.GetCallProduct(entry.Detail, entry.Catalog);
                        // Lookups that return null are skipped silently here and in the branch
                        // below, so the result can be shorter than the pair list.
                        if (group != null) _userProducts.Add(group);
                    }
                    else
                    {
                        // No detail group — catalog reference is the product ID
                        var product = RepoCallReports.GetCallProduct(entry.Catalog);
                        if (product != null) _userProducts.Add(product);
                    }
                }

                return _userProducts;
            }
        }

        /// <summary>
        /// Returns true when at least one authorised product resolved for this slide.
        /// </summary>
        public bool HasProducts() => UserProducts.Count > 0;

        /// <summary>
        /// Returns a comma-separated string of authorised product names for display.
        /// </summary>
        public string ProductNameString => string.Join(", ", UserProducts.Select(x => x.ToString()));

        /// <summary>
        /// Cache for product IDs
        /// </summary>
        private List<string>? _productIds;

        /// <summary>
        /// Cache for product names
        /// </summary>
        private List<string>? _productNames;

        /// <summary>
        /// Gets the list of product IDs for this slide.
        /// The list is cached on first access and can be cleared using ClearProductCache().
        /// </summary>
        /// <returns>List of product IDs. Never null.</returns>
        public List<string> GetProductIds()
        {
            // Returns the cached list on repeat calls, including an empty one.
            if (_productIds != null)
                return _productIds;

            if (_productCollection == null)
                PopulateProductCollection();

            // Keeps the distinct first elements in first-seen order; for example, pairs (P1,C1),
            // (P1,C2) and (P2,null) give [P1, P2]. Group ids are not included.
            _productIds = _productCollection!.Count > 0
                ? _productCollection.Select(x => x.Catalog).Distinct().ToList()
                : new List<string>();

            return _productIds;
        }

        /// <summary>
        /// Gets the list of product names for this slide.
        /// The list is cached on first access and can be cleared using ClearProductCache().
        /// </summary>
        /// <returns>List of product names. Never null.</returns>
        public List<string> GetProductNames()
        {
            if (_productNames != null)
                return _productNames;

            // Unlike the other product helpers, this list is built directly from
            // detail_product__v, not from the pair list, so products that come only from
            // product_group__v get no name here.
            _productNames = new List<string>();

            if (StringExtensions.IsSomething(detail_product__v))
            {
                var productIds = detail_product__v.Split([';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (productIds.Length > 0)
                {
                    // Ids missing from the repository result are left out. Names are sorted with
                    // the default string comparer, so their order follows the current culture
                    // rather than the order in detail_product__v.
                    var models = RepoProducts.GetProducts(productIds);
                    if (models?.Count > 0)
                    {
                        _productNames.AddRange(models.Values
                            .Select(x => x.name__v!)
                            .OrderBy(x => x));
                    }
                }
            }

            return _productNames;
        }

        /// <summary>
        /// Returns the ID of the first catalog product in this slide's product assignments,
        /// or <c>null</c> when the slide has no catalog products.
        /// </summary>
        public string? GetPrimaryProductId()
        {
            if (_productCollection == null)
                PopulateProductCollection();

            // When no pair has a non-empty first element, FirstOrDefault returns the default
            // tuple, whose Catalog is null, so the method returns null.
            return _productCollection?
                .FirstOrDefault(x => StringExtensions.IsSomething(x.Catalog))
                .Catalog;
        }

        /// <summary>
        /// Returns the ID of the first detail group in this slide's product assignments,
        /// or <c>null</c> when the slide has no detail groups.
        /// </summary>
        public string? GetPrimaryDetailGroupId()
        {
            if (_productCollection == null)
                PopulateProductCollection();

            // Same pattern on the second element: the first pair with a non-empty group id wins.
            // For example, (P1,null) and (P2,C2) return C2; with no such pair, the default tuple
            // yields null.
            return _productCollection?
                .FirstOrDefault(x => StringExtensions.IsSomething(x.Detail))
                .Detail;
        }

        /// <summary>
        /// Gets an encoded string of product and product group pairs.
        /// </summary>
        public string GetAllProductDetails()
        {
            // An empty cached value fails this check, so a document whose pairs resolve to nothing
            // repeats both repository queries on every call.
            if (StringExtensions.IsSomething(_allDetails))
                return _allDetails;

            _allDetails = string.Empty;

            if (_productCollection == null)
                PopulateProductCollection();

            // The lookups are batched: one query covers the distinct product ids and one covers
            // the distinct non-empty group ids, and each result is then probed by id.
            var products = RepoProducts.GetProducts(_productCollection!.Select(x => x.Catalog).Distinct())!;
            var productGroups = RepoProducts.GetProducts(_productCollection!.Where(x => StringExtensions.IsSomething(x.Detail)).Select(x => x.Detail).Distinct())!;

            var result = new List<string>();
            foreach (var entry in _productCollection!)
            {
                // A pair whose product is not found is dropped entirely, even if its group is
                // found; a group that is not found only drops the "|group" suffix.
                var product = StringExtensions.IsSomething(entry.Catalog) && products.TryGetValue(entry.Catalog, out var value) ? value : null;
                if (product == null) continue;

                var group = StringExtensions.IsSomething(entry.Detail) && productGroups.TryGetValue(entry.Detail, out var groupVal) ? groupVal : null;

                // Ids are taken from the loaded records. For example, pairs (P1,C1) and (P2,null),
                // both found, produce "P1|C1;P2".
                result.Add(group != null ? $"{product.id}|{group.id}" : product.id);
            }

            _allDetails = string.Join(";", result);
            return _allDetails;
        }

        /// <summary>
        /// Cache for detail products
        /// </summary>
        private string? _userProductsIdString;

        /// <summary>
        /// Gets an encoded string of product and product group pairs of only the viewable products.
        /// The string is cached on first access and can be cleared using ClearProductCache().
        /// </summary>
        /// <returns>List of encoded detail product strings available to the user. Never null.</returns>
        public string GetUserProductDetails()
        {
            // An empty result is not cached here either; since UserProducts stays cached, only the
            // join is repeated.
            if (StringExtensions.IsSomething(_userProductsIdString))
                return _userProductsIdString;

            List<string> result = new();
            foreach (var product in UserProducts)
            {
                if (!string.IsNullOrEmpty(product.id))
                {
                    // The group part comes from each resolved MProduct's ProductGroup rather than
                    // from the pair list, and products with an empty id are skipped.
                    result.Add(product.ProductGroup == null
                        ? product.id
                        : product.id + '|' + product.ProductGroup.id);
                }
            }
            _userProductsIdString = string.Join(";", result);
            return _userProductsIdString;
        }

        /// <summary>
        /// Checks whether any product group entry matches the given catalog product and detail group.
        /// When <paramref name="detailGroupId"/> is null or empty, matches only unscoped entries
        /// (catalog-only, no detail group).
        /// </summary>
        public bool MatchesProduct(string productId, string? detailGroupId)
        {
            if (_productCollection == null)
                PopulateProductCollection();

            // Both comparisons are ordinal and case-sensitive, and a blank detailGroupId matches
            // only pairs with a blank second element. For example, with pairs (P1,C1) and
            // (P1,null), ("P1", null) is true through the second pair and ("P1", "C2") is false.
            return _productCollection!.Any(entry => entry.Catalog == productId &&
                (string.IsNullOrWhiteSpace(detailGroupId)
                    ? string.IsNullOrWhiteSpace(entry.Detail)
                    : !string.IsNullOrWhiteSpace(entry.Detail) && entry.Detail.Equals(detailGroupId)));
        }

        /// <summary>
        /// Clears all cached product data. Call this if product__v, product_group__v, or detail_product__v
        /// fields are updated and you need fresh data. Cache will be rebuilt on next access.
        /// </summary>
        public void ClearProductCache()
        {
            // None of the property setters call this method, so after product_group__v,
            // detail_group__v or detail_product__v changes, every product helper keeps returning
            // old results until it runs. The version and slide-notes caches are left as they are.
            _userProducts = null;
            _productIds = null;
            _productNames = null;
            _allDetails = null;
            _userProductsIdString = null;
            // Resetting the pair list to null makes the next helper call rebuild it from the
            // current field values.
            _productCollection = null;
        }

        /// <summary>
        /// Builds the list of product and product group pairs from the product and product group fields.<br/>
        /// For slides, a product group whose catalog or product is not listed in the detail group and
        /// detail product fields leaves the list empty.
        /// </summary>
        private void PopulateProductCollection()
        {
            // Always leaves a non-null list, which every caller relies on through the
            // null-forgiving operator.
            _productCollection = new List<(string Catalog, string? Detail)>();

            // product_group__v takes precedence, and detail_group__v and detail_product__v then
            // serve as allow-lists plus extra products. Only when it is empty does
            // detail_product__v alone supply the products.
            if (StringExtensions.IsSomething(product_group__v))
            {
                var allowedProductGroups = StringExtensions.IsSomething(detail_group__v)
                    ? detail_group__v.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet()
                    : new HashSet<string>();

                var allowedProducts = StringExtensions.IsSomething(detail_product__v)
                    ? detail_product__v.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet()
                    : new HashSet<string>();

                // A group id repeated in product_group__v is looked up and added once.
                var seenGroupIds = new HashSet<string>();

                foreach (string group in product_group__v.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    if (!seenGroupIds.Add(group)) continue;

                    // Group ids with no repository record are skipped silently.
                    var productGroup = RepoProducts.GetProductGroup(group);
                    if (productGroup != null)
                    {
                        // Only slides are checked against the allow-lists; other document types
                        // accept every group that is found.
                        if (type__v == "slide__v")
                        {
                            // One group whose catalog is missing from detail_group__v, or whose
                            // product is missing from detail_product__v, empties the whole list.
                            // Groups already added are discarded, and the extra products below are
                            // skipped.
                            if (!allowedProductGroups.Contains(productGroup.product_catalog__v!) || !allowedProducts.Contains(productGroup.product__v!))
                            {
                                _productCollection = new();
                                return;
                            }
                        }
                        // The pair stores the group's product__v first and its product_catalog__v
                        // second; for example, group G1 with product P1 and catalog C1 becomes
                        // (P1, C1).
                        _productCollection.Add((productGroup.product__v!, productGroup.product_catalog__v));
                    }
                }

                // Products in detail_product__v that are not yet present become pairs with no
                // group. For example, "P1;P2" after (P1,C1) adds only (P2,null).
                if (StringExtensions.IsSomething(detail_product__v))
                {
                    var existingProductIds = _productCollection.Select(x => x.Catalog).ToHashSet();
                    foreach (string p in detail_product__v.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        if (existingProductIds.Add(p))
                            _productCollection.Add((p, null));
                    }
                }
            }
            else if (StringExtensions.IsSomething(detail_product__v))
            {
                // Without product groups, every detail product shares one group id, the first
                // entry of detail_group__v. For example, detail_group__v "C9;C8" with
                // detail_product__v "P1; P2;P1" gives (P1,C9) and (P2,C9).
                string? detailGroupId = null;
                if (StringExtensions.IsSomething(detail_group__v))
                {
                    detailGroupId = detail_group__v.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).FirstOrDefault();
                }

                var seenProductIds = new HashSet<string>();
                foreach (string p in detail_product__v.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    if (seenProductIds.Add(p))
                        _productCollection.Add((p, detailGroupId));
                }
            }
        }

        /// <summary>
        /// Returns true when the document has a valid product assignment (a catalog pair,
        /// a bare product, or has no product at all — unassigned documents are valid).
        /// </summary>
        public bool IsProductValid()
        {
            // True when at least one pair was built, or when all three product source fields are
            // empty. A slide rejected by the allow-list check counts as invalid, as do product
            // groups that resolve to no records with no detail products.
            if (_productCollection == null)
                PopulateProductCollection();

            return _productCollection!.Count > 0
                || (!StringExtensions.IsSomething(product_group__v)
                    && !StringExtensions.IsSomething(detail_product__v)
                    && !StringExtensions.IsSomething(detail_group__v));
        }
    }
}
