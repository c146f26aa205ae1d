/*
 * Account record model: it holds the account__v field values with change notices, derives display,
 * signee and sort names, and answers search, product-restriction, deletion, order and
 * inventory-monitoring questions from metadata and related records. Instance getters such as
 * OrderTypes, IMTypes, ObjectType, LookupLocation and HasRelatedAccounts compute their value on
 * first read and cache it in private fields, and the order-type setters drop that cache. The icon
 * tables, the email field set, the create-permission answer and the None/All placeholder accounts
 * are static and shared by every instance. The tables are built by Init once metadata can describe
 * object_type__v, and Clear empties them all so the next read rebuilds them. InitInstance fills
 * the salutation and display names from field values after base initialization, and those names
 * are not refreshed when the fields change later.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Media.Imaging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using SeltaVo.Localization;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.Model
{
    /// <summary>
    /// Account record built on SObject; setters go through SetProperty or RaisePropertyChanged so
    /// bound views see changes, and properties marked XmlIgnore are left out of XML serialization.
    /// </summary>
    [DataContract]
    public class MAccount : SObject
    {
        // The object (table) name, as the constructor sets SObjName.
        public const string objectName = "account__v";
        /// <summary>
        /// Further constants holding the same table name as objectName.
        /// </summary>
        public const string kObjectName = "account__v";
        public const string OBJECTNAME = "account__v";
        public const string SObjectTypeName = "account__v";
        public const string sObjectName = "account__v";
        /// <summary>
        /// Holds a field name, not a table name, unlike the constants above it.
        /// </summary>
        public const string country_code__v = "country_code__v";
        // Start of the account__v value of a sample record given to a sample room.
        public const string ACCOUNT_PREFIX_SAMPLEROOM = "SAMPLEROOM";

        // Field names of mapped account properties, read by name in select lists.
        public static class MAPPED_FIELDS
        {
            /// <summary>
            /// nameof ties each string to its property, so renaming a property also changes the
            /// field name handed to select lists.
            /// </summary>
            public const string formatted_name__v = nameof(MAccount.formatted_name__v);
            public const string do_not_call__v = nameof(MAccount.do_not_call__v);
            public const string account_identifier__v = nameof(MAccount.account_identifier__v);
            public const string ispersonaccount__v = nameof(MAccount.ispersonaccount__v);
        }

        /// <summary>
        /// The field name of the property the expression reads, e.g. () => account.salutation__v.
        /// </summary>
        public string ReflectiveGetFieldName<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            // Only a direct member access works; a body such as a method call is not a
            // MemberExpression, and the cast then throws InvalidCastException.
            return ((System.Linq.Expressions.MemberExpression)property.Body).Member.Name;
        }

        /// <summary>
        /// Lazily built placeholder accounts shared by all callers; Clear sets both back to null,
        /// so the next read rebuilds them with the current message text.
        /// </summary>
        private static MAccount _accountNone = null;
        private static MAccount _accountAll = null;

        public MAccount()
        {
            // Each new instance, the placeholders included, reports account__v as its object name.
            SObjName = "account__v";
        }

        public static MAccount AccountNone
        {
            get
            {
                // Built on first read with an empty id and the none text as both DisplayName and
                // name__v; later reads return the same instance, so a change one caller makes to
                // it is seen by all.
                if (MAccount._accountNone == null)
                {
                    MAccount._accountNone = new MAccount()
                    {
                        id = string.Empty,
                        DisplayName = MessageManager.StringNone,
                        name__v = MessageManager.StringNone,
                    };
                }

                return MAccount._accountNone;
            }
        }

        public static MAccount AccountAll
        {
            get
            {
                if (MAccount._accountAll == null)
                {
                    // Uses the fixed id "all" and a catalog message for name__v, with "<All>" when
                    // the catalog has none; DisplayName is never set here, so ToString on this
                    // instance returns null.
                    MAccount._accountAll = new MAccount()
                    {
                        id = "all",
                        name__v = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ALL,
                            MessageCatalogConstants.MSG_CAT_TABLET, "<All>")
                    };
                }

                return MAccount._accountAll;
            }
        }

        private string _customer_master_status__v;
        [XmlIgnore]
        public string customer_master_status__v { get => _customer_master_status__v; set => SetProperty(ref _customer_master_status__v, value); }

        /// <summary>
        /// The backing field is public, so code that writes it directly skips SetProperty and
        /// raises no change notice.
        /// </summary>
        public string _parentId;
        public string ParentId { get => _parentId; set => SetProperty(ref _parentId, value); }

        private string _formatted_name__v;
        public string formatted_name__v { get => _formatted_name__v; set => SetProperty(ref _formatted_name__v, value); }
        /// <summary>
        /// Reads the same backing field as formatted_name__v but returns empty text instead of
        /// null.
        /// </summary>
        public string FormattedName { get => _formatted_name__v ?? string.Empty; } // for the new widgets that use this property instead of formatted_name__v

        private string _furigana__v;
        public string furigana__v { get => _furigana__v; set => SetProperty(ref _furigana__v, value); }

        private string _first_name_cda__v = string.Empty;
        /// <summary>
        /// A null value is stored as empty text and the field starts empty, so this property never
        /// returns null.
        /// </summary>
        public string first_name_cda__v { get => _first_name_cda__v; set { if (value == null) { value = string.Empty;} SetProperty(ref _first_name_cda__v, value); } }

        private string _last_name_cda__v = string.Empty;
        /// <summary>
        /// Same null-to-empty rule as first_name_cda__v, so UpdateFormattedName always gets text
        /// for both name parts.
        /// </summary>
        public string last_name_cda__v { get => _last_name_cda__v; set { if (value == null) { value = string.Empty; } SetProperty(ref _last_name_cda__v, value); } }

        private string _middle_name_cda__v;
        public string middle_name_cda__v { get => _middle_name_cda__v; set => SetProperty(ref _middle_name_cda__v, value); }

        private string _suffix_cda__v;
        public string suffix_cda__v { get => _suffix_cda__v; set => SetProperty(ref _suffix_cda__v, value); }

        private string _preferred_name__v;
        public string preferred_name__v { get => _preferred_name__v; set => SetProperty(ref _preferred_name__v, value); }

        private string _gender__v;
        public string gender__v { get => _gender__v; set => SetProperty(ref _gender__v, value); }

        private string _group_specialty_1__v;
        public string group_specialty_1__v { get => _group_specialty_1__v; set => SetProperty(ref _group_specialty_1__v, value); }

        private string _group_specialty_2__v;
        public string group_specialty_2__v { get => _group_specialty_2__v; set => SetProperty(ref _group_specialty_2__v, value); }

        /// <summary>
        /// Starts as empty text, but unlike the name parts a null value is stored as null, which is
        /// why InitInstance and GetSigneeName test for null.
        /// </summary>
        private string _salutation__v = "";
        public string salutation__v { get => _salutation__v; set => SetProperty(ref _salutation__v, value); }

        private string _credentials__v;
        public string credentials__v { get => _credentials__v; set => SetProperty(ref _credentials__v, value); }

        /// <summary>
        /// Parsed form of segmentations__v, rebuilt only by that setter; it is a public mutable
        /// set, so entries added to it directly are lost the next time segmentations__v changes.
        /// </summary>
        public HashSet<String> Segmentations = new HashSet<string>();
        private string _segmentations__v;
        public string segmentations__v
        {
            get => _segmentations__v;
            set
            {
                // Setting the same value returns early and leaves Segmentations as it is.
                if (_segmentations__v != value)
                {
                    _segmentations__v = value;
                    RaisePropertyChanged(nameof(segmentations__v));

                    // Example: " a, b,,a " clears the set, splits into " a", " b", "" and "a ",
                    // trims them, skips the empty piece and adds "a" twice, so the set ends as {a,
                    // b}; null or empty text leaves it empty.
                    Segmentations.Clear();

                    if (!string.IsNullOrEmpty(value))
                    {
                        var groups = value.Split(',');
                        foreach (var group in groups)
                        {
                            var trimmed = group.Trim();
                            if (trimmed != string.Empty)
                            {
                                Segmentations.Add(trimmed);
                            }
                        }
                    }
                }
            }
        }

        private string _call_reminder__v;
        [XmlIgnore]
        public string call_reminder__v { get => _call_reminder__v; set => SetProperty(ref _call_reminder__v, value); }

        private string _office_phone_cda__v;
        [XmlIgnore]
        public string office_phone_cda__v { get => _office_phone_cda__v; set => SetProperty(ref _office_phone_cda__v, value); }

        private string _specialty_1__v;
        [XmlIgnore]
        public string specialty_1__v { get => _specialty_1__v; set => SetProperty(ref _specialty_1__v, value); }

        private string _specialty_2__v;
        [XmlIgnore]
        public string specialty_2__v { get => _specialty_2__v; set => SetProperty(ref _specialty_2__v, value); }

        private string _status__v;
        [XmlIgnore]
        public string status__v { get => _status__v; set => SetProperty(ref _status__v, value); }

        /// <summary>
        /// Product names separated by ";;", parsed by IsProductRestrictedForAccount.
        /// </summary>
        private string _restricted_products__v;
        public string restricted_products__v { get => _restricted_products__v; set => SetProperty(ref _restricted_products__v, value); }

        /// <summary>
        /// Picks the specialty fields in GetValue, triggers the name__v recompute in
        /// UpdateFormattedName and makes CalculateHasRelatedAccounts return false.
        /// </summary>
        private bool _ispersonaccount__v;
        [XmlIgnore]
        public bool ispersonaccount__v { get => _ispersonaccount__v; set => SetProperty(ref _ispersonaccount__v, value); }

        /// <summary>
        /// Parent account id, read by PrimaryParentNameNoAddress and passed to AppendParentName for
        /// business professionals.
        /// </summary>
        private string _primary_parent__v;
        public string primary_parent__v { get => _primary_parent__v; set => SetProperty(ref _primary_parent__v, value); }

        [XmlIgnore]
        public string PrimaryParentNameNoAddress
        {
            get
            {
                // The parent is looked up through LookupDataFetcher on every read, without
                // caching; the result is empty text when primary_parent__v is unset or no parent
                // is found, and can be null when the parent's formatted_name__v is null.
                string primaryParentNameAddress = string.Empty;

                if (!string.IsNullOrEmpty(primary_parent__v))
                {
                    var primaryParent = LookupDataFetcher.DataFetcher.GetMAccount(primary_parent__v);
                    if (primaryParent != null)
                    {
                        primaryParentNameAddress = primaryParent.formatted_name__v;
                    }
                }
                return primaryParentNameAddress;
            }
        }

        /// <summary>
        /// Read through DoNotCall, where only the value "yes__v" counts.
        /// </summary>
        private string _do_not_call__v;
        public string do_not_call__v { get => _do_not_call__v; set => SetProperty(ref _do_not_call__v, value); }

        private string _account_identifier__v;
        public string account_identifier__v { get => _account_identifier__v; set => SetProperty(ref _account_identifier__v, value); }

        private string _email_cda__v;
        [XmlIgnore]
        public string email_cda__v { get => _email_cda__v; set => SetProperty(ref _email_cda__v, value); }

        private string _country__v;
        [XmlIgnore]
        public string country__v { get => _country__v; set => SetProperty(ref _country__v, value); }

        private string _vcountry__v;
        [XmlIgnore]
        public string vcountry__v { get => _vcountry__v; set => SetProperty(ref _vcountry__v, value); }

        private string _alternate_name__v;
        public string alternate_name__v { get => _alternate_name__v; set => SetProperty(ref _alternate_name__v, value); }

        private string _signature_page_display_name__v;
        [XmlIgnore]
        public string signature_page_display_name__v { get => _signature_page_display_name__v; set => SetProperty(ref _signature_page_display_name__v, value); }

        private string _language__v;
        [XmlIgnore]
        public string language__v { get => _language__v; set => SetProperty(ref _language__v, value); }

        [XmlIgnore]
        public string approved_email_opt_type__v { get; set; }

        /// <summary>
        /// Used by search only when CJK matching is requested; SearchAccount selects these fields
        /// only in that case.
        /// </summary>
        [XmlIgnore]
        public string account_search_firstlast__v { get; set; }

        [XmlIgnore]
        public string account_search_lastfirst__v { get; set; }

        [XmlIgnore]
        public string account_search_business__v { get; set; }

        /// <summary>
        /// These derived names are plain properties filled by InitInstance; later changes to
        /// salutation__v, name__v or formatted_name__v do not update them.
        /// </summary>
        [XmlIgnore]
        public string NameWithSalutation { get; set; }

        [XmlIgnore]
        public string FormattedNameWithSalutation { get; set; }

        /// <summary>
        /// ToString returns this value, so any list that shows an account through its string shows
        /// DisplayName.
        /// </summary>
        [XmlIgnore]
        public string DisplayName { get; set; }

        [XmlIgnore]
        public string NASDisplayName { get; set; }

        [XmlIgnore]
        public bool IsBussinesProfessional { get; set; }

        [XmlIgnore]
        public string sample_default__v { get; set; }

        public string _territory__v;
        [XmlIgnore]
        public string territory__v { get => _territory__v; set => SetProperty(ref _territory__v, value); }

        private string _territoryName;
        [XmlIgnore]
        public string territoryName { get => _territoryName; set => SetProperty(ref _territoryName, value); }

        private string _persontitle__v = string.Empty;
        [XmlIgnore]
        public string persontitle__v { get => _persontitle__v; set => SetProperty(ref _persontitle__v, value); }

        private bool _exclude_from_zip_to_terr_processing__v;
        [XmlIgnore]
        public bool exclude_from_zip_to_terr_processing__v { get => _exclude_from_zip_to_terr_processing__v; set => SetProperty(ref _exclude_from_zip_to_terr_processing__v, value); }

        [XmlIgnore]
        public string OriginalPrimaryParent { get; set; }

        [XmlIgnore]
        public string external_id__v { get; set; }

        /// <summary>
        /// Feeds icon choice: in the CRM legacy mode a true value replaces the type icon with the
        /// kol icon.
        /// </summary>
        [XmlIgnore]
        public bool kol_cda__v { get; set; }

        [XmlIgnore]
        public bool pdrp_opt_out__v { get; set; }

        [XmlIgnore]
        public DateTime? pdrp_opt_out_date__v { get; set; }

        private BitmapImage _icon;
        [XmlIgnore]
        public virtual BitmapImage Icon
        {
            get
            {
                // Cached per instance on first read; changing object_type__v or kol_cda__v
                // afterwards leaves the cached icon in place.
                if (this._icon == null)
                    this._icon = GetAccountIcon(this.object_type__v, this.kol_cda__v);

                return this._icon;
            }
        }

        private Uri _iconUri;
        [XmlIgnore]
        public virtual Uri IconUri
        {
            get
            {
                // Same per-instance caching as Icon, using the URI table.
                if (this._iconUri == null)
                    this._iconUri = GetAccountIconUri(this.object_type__v, this.kol_cda__v);

                return this._iconUri;
            }
        }

        [XmlIgnore]
        public Microsoft.UI.Xaml.Media.Imaging.SvgImageSource? IconSource
        {
            get
            {
                // Init runs first so the shared tables exist; the table is still null when
                // metadata cannot yet describe object_type__v or the icon work has not run, and
                // null is returned then. A key missing from the table falls back to the "Unknown"
                // entry that InitAccountIconSources adds.
                MAccount.Init();
                if (MAccount.ListAccountIconSources == null) return null;
                
                string key = this.IconSourceKey;
                if (MAccount.ListAccountIconSources.ContainsKey(key))
                {
                    return MAccount.ListAccountIconSources[key];
                }

                if (MAccount.ListAccountIconSources.ContainsKey("Unknown"))
                {
                    return MAccount.ListAccountIconSources["Unknown"];
                }

                return null;
            }
        }

        [XmlIgnore]
        public Microsoft.UI.Xaml.Media.Imaging.SvgImageSource? IconOotSource
        {
            get
            {
                // Same lookup as IconSource against the out-of-territory table, whose "Unknown"
                // entry holds the out-of-territory generic person icon.
                MAccount.Init();
                if (MAccount.ListOutOfTerritoryAccountIconSources == null) return null;
                
                string key = this.IconSourceKey;
                if (MAccount.ListOutOfTerritoryAccountIconSources.ContainsKey(key))
                {
                    return MAccount.ListOutOfTerritoryAccountIconSources[key];
                }

                if (MAccount.ListOutOfTerritoryAccountIconSources.ContainsKey("Unknown"))
                {
                    return MAccount.ListOutOfTerritoryAccountIconSources["Unknown"];
                }

                return null;
            }
        }

        private string IconSourceKey
        {
            get
            {
                MAccount.Init();
                // In the CRM legacy mode a kol_cda__v account uses the "kol__v" entry the
                // icon-source tables always add; otherwise the key is object_type__v, matching
                // tables keyed by object type id.
                if (LegacySupport.LegacyApplicationType == LegacyApplicationType.CRM && this.kol_cda__v)
                    return "kol__v";

                return this.object_type__v;
            }
        }

        private MObjectType _objectType;

        [XmlIgnore]
        public MObjectType ObjectType => _objectType ??=
            (MObjectType)MetadataProvider.GetObjectTypeById(this.object_type__v, "account__v", ObjectTypeFilter.All);

        private string _clm_opt_type__v;
        [XmlIgnore]
        public string clm_opt_type__v { get => _clm_opt_type__v; set => SetProperty(ref _clm_opt_type__v, value); }

        private string _veevaid__v;
        [XmlIgnore]
        public string veevaid__v { get => _veevaid__v; set => SetProperty(ref _veevaid__v, value); }

        private string _matchid__v;
        [XmlIgnore]
        public string matchid__v { get => _matchid__v; set => SetProperty(ref _matchid__v, value); }

        private string _prefix_cda__v;
        [XmlIgnore]
        public string prefix_cda__v { get => _prefix_cda__v; set => SetProperty(ref _prefix_cda__v, value); }

        private bool? _prescriber_cda__v;
        [XmlIgnore]
        public bool? prescriber_cda__v { get => _prescriber_cda__v; set => SetProperty(ref _prescriber_cda__v, value); }

        private long? _year_of_birth_cda__v;
        [XmlIgnore]
        public long? year_of_birth_cda__v { get => _year_of_birth_cda__v; set => SetProperty(ref _year_of_birth_cda__v, value); }

        private bool? _target_cda__v;
        [XmlIgnore]
        public bool? target_cda__v { get => _target_cda__v; set => SetProperty(ref _target_cda__v, value); }

        private bool? _speaker_cda__v;
        [XmlIgnore]
        public bool? speaker_cda__v { get => _speaker_cda__v; set => SetProperty(ref _speaker_cda__v, value); }

        private string _mobile_phone_cda__v;
        [XmlIgnore]
        public string mobile_phone_cda__v { get => _mobile_phone_cda__v; set => SetProperty(ref _mobile_phone_cda__v, value); }

        private string _city_cda__v;
        [XmlIgnore]
        public string city_cda__v { get => _city_cda__v; set => SetProperty(ref _city_cda__v, value); }

        private string _postal_code_cda__v;
        [XmlIgnore]
        public string postal_code_cda__v { get => _postal_code_cda__v; set => SetProperty(ref _postal_code_cda__v, value); }

        private string _nhid_cda__v;
        [XmlIgnore]
        public string nhid_cda__v { get => _nhid_cda__v; set => SetProperty(ref _nhid_cda__v, value); }

        private bool _investigator_cda__v;
        [XmlIgnore]
        public bool investigator_cda__v { get => _investigator_cda__v; set => SetProperty(ref _investigator_cda__v, value); }

        private string _fax_cda__v;
        [XmlIgnore]
        public string fax_cda__v { get => _fax_cda__v; set => SetProperty(ref _fax_cda__v, value); }

        private string _hcp_type_cda__v;
        [XmlIgnore]
        public string hcp_type_cda__v { get => _hcp_type_cda__v; set => SetProperty(ref _hcp_type_cda__v, value); }

        private string _spec_1_cda__v;
        [XmlIgnore]
        public string spec_1_cda__v { get => _spec_1_cda__v; set => SetProperty(ref _spec_1_cda__v, value); }

        private string _all_spec_cda__v;
        [XmlIgnore]
        public string all_spec_cda__v { get => _all_spec_cda__v; set => SetProperty(ref _all_spec_cda__v, value); }

        private string _spec_group_1_cda__v;
        [XmlIgnore]
        public string spec_group_1_cda__v { get => _spec_group_1_cda__v; set => SetProperty(ref _spec_group_1_cda__v, value); }

        private string _all_spec_group_cda__v;
        [XmlIgnore]
        public string all_spec_group_cda__v { get => _all_spec_group_cda__v; set => SetProperty(ref _all_spec_group_cda__v, value); }

        private string _degree_1_cda__v;
        [XmlIgnore]
        public string degree_1_cda__v { get => _degree_1_cda__v; set => SetProperty(ref _degree_1_cda__v, value); }

        private string _all_degree_cda__v;
        [XmlIgnore]
        public string all_degree_cda__v { get => _all_degree_cda__v; set => SetProperty(ref _all_degree_cda__v, value); }

        private string _status_cda__v;
        [XmlIgnore]
        public string status_cda__v { get => _status_cda__v; set => SetProperty(ref _status_cda__v, value); }

        private string _level_cda__v;
        [XmlIgnore]
        public string level_cda__v { get => _level_cda__v; set => SetProperty(ref _level_cda__v, value); }

        private string _adopter_type_cda__v;
        [XmlIgnore]
        public string adopter_type_cda__v { get => _adopter_type_cda__v; set => SetProperty(ref _adopter_type_cda__v, value); }

        private string _age_range_cda__v;
        [XmlIgnore]
        public string age_range_cda__v { get => _age_range_cda__v; set => SetProperty(ref _age_range_cda__v, value); }

        private string _account_group__v;
        [XmlIgnore]
        public string account_group__v { get => _account_group__v; set => SetProperty(ref _account_group__v, value); }

        private string _default_order_type__v;
        [XmlIgnore]
        public string default_order_type__v
        {
            get => _default_order_type__v;
            set
            {
                if (_default_order_type__v != value)
                {
                    _default_order_type__v = value;
                    RaisePropertyChanged(nameof(default_order_type__v));
                    // Dropping _orderTypes makes the next OrderTypes or DefaultOrderType read
                    // rebuild the list from the new value.
                    _orderTypes = null;
                }
            }
        }

        /// <summary>
        /// Semicolon-separated order type api names, read by initOrderTypes.
        /// </summary>
        private string _order_type__v;
        [XmlIgnore]
        public string order_type__v
        {
            get => _order_type__v;

            set
            {
                if (_order_type__v != value)
                {
                    _order_type__v = value;
                    RaisePropertyChanged(nameof(order_type__v));

                    // Same cache reset as default_order_type__v.
                    _orderTypes = null;
                }
            }
        }

        /// <summary>
        /// Semicolon-separated api names read by InitImTypes; this setter leaves an already built
        /// IMTypes list in place.
        /// </summary>
        private string _inventory_monitoring_type__v;
        [XmlIgnore]
        public string inventory_monitoring_type__v { get => _inventory_monitoring_type__v; set => SetProperty(ref _inventory_monitoring_type__v, value); }

        private string _default_inventory_monitoring_type__v;
        [XmlIgnore]
        public string default_inventory_monitoring_type__v { get => _default_inventory_monitoring_type__v; set => SetProperty(ref _default_inventory_monitoring_type__v, value); }

        private string _no_orders__v;
        [XmlIgnore]
        public string no_orders__v
        {
            get => _no_orders__v;

            set
            {
                if (_no_orders__v != value)
                {
                    _no_orders__v = value;
                    RaisePropertyChanged(nameof(no_orders__v));

                    // A value of "yes__v" makes the next rebuild yield no order types.
                    _orderTypes = null;
                }
            }
        }


        /// <summary>
        /// Static field-name sets grouping account fields by use; they are shared, and their ISet
        /// type lets callers add to them, which would change them for every user.
        /// </summary>
        public static readonly System.Collections.Generic.ISet<string> OrderAccountFields = new System.Collections.Generic.HashSet<string>(new string[]
        {
            "id",
            "name__v",
            "formatted_name__v",
            "account_identifier__v",
            "account_group__v",
            "order_type__v",
            "default_order_type__v",
            "no_orders__v"
        });

        public static readonly System.Collections.Generic.ISet<string> OrderTypeFields = new System.Collections.Generic.HashSet<string>(new string[]
        {
            "order_type__v",
            "default_order_type__v",
            "no_orders__v",
            "default_inventory_monitoring_type__v",
            "inventory_monitoring_type__v"
        });

        public static readonly System.Collections.Generic.ISet<string> MyAccountsClassicViewFields = new System.Collections.Generic.HashSet<string>(new string[]
        {
            "formatted_name__v",
            "account_identifier__v",
            "primary_parent__v",
            "email_cda__v",
            "office_phone_cda__v"
        });

        /// <summary>
        /// GetValue("Specialties") reads these fields for person accounts and GroupSpecialtyFields
        /// for all others.
        /// </summary>
        public static readonly System.Collections.Generic.ISet<string> PersonSpecialtyFields = new System.Collections.Generic.HashSet<string>(new string[]
        {
            "specialty_1__v",
            "specialty_2__v"
        });

        public static readonly System.Collections.Generic.ISet<string> GroupSpecialtyFields = new System.Collections.Generic.HashSet<string>(new string[]
        {
            "group_specialty_1__v",
            "group_specialty_2__v"
        });

        [IgnoreDataMember, XmlIgnore]
        public string AccountType { get; set; }

        [XmlIgnore]
        public MObjectType DefaultOrderType
        {
            get
            {
                // initOrderTypes runs first, so the default is only known after the list is built;
                // it stays null when the account has no usable order types.
                initOrderTypes();
                return _defaultOrderType;
            }
        }

        [XmlIgnore]
        public List<MObjectType> OrderTypes
        {
            get
            {
                initOrderTypes();
                return _orderTypes;
            }
        }

        /// <summary>
        /// Builds the order types once and keeps the list, even an empty one, until a setter above
        /// resets _orderTypes. The list stays empty when order_type__v is empty, no_orders__v is
        /// "yes__v", or the user cannot create both order__v and order_line__v.
        /// </summary>
        private void initOrderTypes()
        {
            if (_orderTypes != null)
            {
                return;
            }

            _orderTypes = new List<MObjectType>();

            //empty order_type
            if (string.IsNullOrEmpty(order_type__v)
                || no_orders__v == "yes__v")
            {
                return;
            }

            if (MetadataProvider.CanCreate("order__v") == false
                || MetadataProvider.CanCreate("order_line__v") == false)
            {
                return;
            }

            var otApiNames = new HashSet<string>();

            // Example: "standard__v; ;return__v;standard__v" trims to standard__v, an empty piece
            // that is skipped, return__v and standard__v again, which the set collapses, so two
            // api names are looked up.
            foreach (var temp in order_type__v.Split(';'))
            {
                var otApiName = temp.Trim();
                if (otApiName.Length > 0)
                {
                    otApiNames.Add(otApiName);
                }
            }

            foreach (var otApiName in otApiNames)
            {
                // Only active order__v types are kept; a name without an active type is dropped
                // without notice.
                var objectType = MetadataProvider.GetObjectTypeByApiName(otApiName, "order__v", ObjectTypeFilter.Active);
                if (objectType != null)
                {
                    _orderTypes.Add((MObjectType)objectType);
                }
            }

            if (_orderTypes.Count > 0)
            {
                if (!string.IsNullOrEmpty(default_order_type__v))
                {
                    // The default is the type whose api name matches default_order_type__v; with
                    // no match or no default value it falls back to the first type found, chosen
                    // before the sort, so the fallback need not be first in the sorted list.
                    _defaultOrderType =
                        _orderTypes.FirstOrDefault(x => x.Api_Name__v == default_order_type__v);
                }

                if (_defaultOrderType == null)
                {
                    _defaultOrderType = _orderTypes[0];
                }

                _orderTypes.Sort(CompareByName);
            }
        }


        [XmlIgnore]
        public MObjectType DefaultImType
        {
            get
            {
                // InitImTypes returns at once when _imTypes is already built, so a built list
                // without a usable default keeps this null on later reads.
                if (_defaultImType == null)
                {
                    InitImTypes();
                }

                return _defaultImType;
            }
        }

        [XmlIgnore]
        public List<MObjectType> IMTypes
        {
            get
            {
                if (_imTypes == null)
                {
                    InitImTypes();
                }

                return _imTypes;
            }
        }

        private MObjectType _defaultOrderType;
        private List<MObjectType> _orderTypes;

        private MObjectType _defaultImType;
        private List<MObjectType> _imTypes;

        /// <summary>
        /// Builds the inventory monitoring types once; the list stays empty when the user lacks
        /// create rights on inventory_monitoring__v or its line object. A set
        /// inventory_monitoring_type__v is resolved like order_type__v; when it is empty but
        /// account__v has that field the list stays empty, and when the field does not exist every
        /// active inventory_monitoring__v type is offered with the metadata default type.
        /// </summary>
        private void InitImTypes()
        {
            if (_imTypes != null)
            {
                return;
            }

            _imTypes = new List<MObjectType>();

            if (MetadataProvider.CanCreate("inventory_monitoring__v") == false
                || MetadataProvider.CanCreate("inventory_monitoring_line__v") == false)
            {
                return;
            }

            var imApiNames = new HashSet<string>();
            //empty values
            if (string.IsNullOrEmpty(inventory_monitoring_type__v))
            {
                var field =
                    MetadataProvider.GetFieldDefn("account__v", "inventory_monitoring_type__v");

                if (field == null)
                {
                    var defaultImTypeId = MetadataProvider.GetDefaultObjectTypeId("inventory_monitoring__v");

                    // The metadata default id is used only when it is not null and differs from
                    // the fixed id in this comparison, the same id GetNewIMParameters skips.
                    if (defaultImTypeId != null && defaultImTypeId !=
                        "012000000000000AAA")
                    {
                        var defaultImType =
                            MetadataProvider.GetObjectTypeById(defaultImTypeId, "inventory_monitoring__v", ObjectTypeFilter.All);
                        _defaultImType = (MObjectType)defaultImType;
                    }

                    var allImTypes = MetadataProvider.GetObjectTypes("inventory_monitoring__v", ObjectTypeFilter.Active);

                    foreach (var temp in allImTypes)
                    {
                        _imTypes.Add((MObjectType)temp);
                    }
                }
            }
            else
            {
                foreach (string temp in inventory_monitoring_type__v.Split(';'))
                {
                    var imApiName = temp.Trim();
                    if (imApiName.Length > 0)
                    {
                        imApiNames.Add(imApiName);
                    }
                }

                foreach (string imApiName in imApiNames)
                {
                    var objectType =
                        MetadataProvider.GetObjectTypeByApiName(imApiName, "inventory_monitoring__v", ObjectTypeFilter.Active);

                    if (objectType != null)
                    {
                        _imTypes.Add((MObjectType)objectType);
                    }
                }
            }

            if (_imTypes.Count > 0)
            {
                // A default already taken from metadata is kept; otherwise
                // default_inventory_monitoring_type__v is matched by api name. The sort runs
                // before the fallback, so here, unlike order types, the fallback default is the
                // first type after CompareByName orders the list.
                if (!string.IsNullOrEmpty(default_inventory_monitoring_type__v) &&
                    _defaultImType == null)
                {
                    _defaultImType =
                        _imTypes.FirstOrDefault(x => x.Api_Name__v == default_inventory_monitoring_type__v);
                }

                _imTypes.Sort(CompareByName);

                if (_defaultImType == null)
                {
                    _defaultImType = _imTypes[0];
                }
            }
        }

        /// <summary>
        /// Summary record shared by LookupLocation and LookupAddress, found by scanning
        /// GetAccountsSummaries for this id; while not found it is searched again on each read.
        /// </summary>
        private LookupData _lookupData;
        public string LookupLocation
        {
            get
            {
                // The summary is looked up by id and cached once found. An account that is not in
                // the summaries gives a null location.
                if (_lookupData == null)
                {
                    _lookupData = LookupDataFetcher.DataFetcher.GetAccountsSummaries()
                        .FirstOrDefault(x => x.MAcct.id == id);
                }

                return _lookupData?.PreferredLocation;
            }
        }

        private string _preferedAddress = null;
        public string LookupAddress
        {
            get
            {
                // A null address is not cached, so each call reads _lookupData again; the summary
                // itself is reused once found.
                if (_preferedAddress == null)
                {
                    if (_lookupData == null)
                    {
                        _lookupData = LookupDataFetcher.DataFetcher.GetAccountsSummaries()
                            .FirstOrDefault(x => x.MAcct.id == id);
                    }
                    _preferedAddress = _lookupData?.PreferredAddress;
                }
                return _preferedAddress;
            }
        }

        public string LookupSortName
        {
            get
            {
                // The furigana key applies only when OrderedByFurigana holds, which queries
                // metadata on every read; an account without furigana then has a null key, which
                // the default string ordering puts first.
                if (OrderedByFurigana())
                {
                    return furigana__v;
                }
                return formatted_name__v;
            }
        }

        public string LookupImageId
        {
            get
            {
                // Joins the type id and the flag as text; object type "T1" with kol_cda__v false
                // gives "T1_False".
                return string.Format("{0}_{1}", object_type__v, kol_cda__v);
            }
        }

        /// <summary>
        /// Process-wide state: the flag and lock guard Init, and the tables below are filled by
        /// Init and its helpers and emptied by Clear.
        /// </summary>
        static bool _isInitialized = false;
        static readonly object _initializeLock = new object();

        static ISet<string> _acctEmailFields = null;
        static Dictionary<string, BitmapImage> _listAccountIcons = null;
        static Dictionary<string, Microsoft.UI.Xaml.Media.Imaging.SvgImageSource> _listAccountIconSources = null;
        static Dictionary<string, Uri> _listAccountIconUris = null;
        static Dictionary<string, BitmapImage> _listOutOfTerritoryAccountIcons = null;
        static Dictionary<string, Microsoft.UI.Xaml.Media.Imaging.SvgImageSource> _listOutOfTerritoryAccountIconSources = null;
        static Dictionary<string, Uri> _listOutOfTerritoryAccountIconUris = null;

        /// <summary>
        /// Blank product names are never restricted. The account's tsf__vr children are narrowed to
        /// those whose territory_name__v matches a territory the user holds for this account, and
        /// IntersectBy keeps only the first record per territory name. Without tsf__vr children an
        /// empty list is passed, so only restricted_products__v decides.
        /// </summary>
        public bool IsProductRestrictedForAccount(string productName)
        {
            if (productName.IsNothing())
            {
                return false;
            }

            // Get territories
            List<MTSF> tsfObjs = GetChild("tsf__vr").OfType<MTSF>().ToList();
            if (tsfObjs.Count > 0)
            {
                // With tsf__vr children but none in the user's territories, the filtered list is
                // empty and the allowed-product check below is skipped.
                List<ITerritoryObject> userTerrs = RepoTerritory.GetAccountUserTerrs(id, false);
                var tsfObjsFiltered = tsfObjs
                    .IntersectBy(userTerrs.Select(x => x.Name), x => x.territory_name__v)
                    .ToList();

                // Keep only the tsf__v records of the user's territories
                return IsProductRestrictedForAccount(productName, tsfObjsFiltered);
            }

            // Assume all users have access to the account (i.e. no territory restriction)
            return IsProductRestrictedForAccount(productName, new List<MTSF>());
        }

        /// <summary>
        /// Restricted when the product is listed in restricted_products__v, or when the given
        /// records name allowed products and it is not among them. Example: "Alpha;;Beta ;;" splits
        /// on ";;" with trimming into Alpha and Beta, so " Beta" is restricted after its own trim;
        /// the match is exact and case-sensitive.
        /// </summary>
        public bool IsProductRestrictedForAccount(string productName, List<MTSF> tsfObjs)
        {
            if (productName.IsNothing())
            {
                return false;
            }

            if (!string.IsNullOrEmpty(restricted_products__v)
                && restricted_products__v
                    .Split(new string[] { ";;" }, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                    .Contains(productName.Trim()))
            {
                // Product belongs to the "restricted product" list
                return true;
            }
            else if (tsfObjs?.Count > 0)
            {
                // Get allowed products
                var allowedProducts = MTSF.GetAllowedProducts(tsfObjs);

                // An empty allowed list sets no limit, so the product stays unrestricted.
                if (allowedProducts.Count > 0 && !allowedProducts.Contains(productName.Trim()))
                {
                    // Allowed product list not empty and does not contain the target product
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the backing field directly, so no property-changed notice is raised and bound
        /// views keep the old formatted name until something else refreshes them.
        /// </summary>
        public void SetForrmatedNameSilent(string NewFormattedName)
        {
            _formatted_name__v = NewFormattedName;
        }

        /// <summary>
        /// With appendFormattedName the result is furigana followed by the formatted name, e.g.
        /// "abc" and "Lee, Ann" give "abcLee, Ann", or a single space when there is no furigana;
        /// without it the raw furigana, possibly null, is returned.
        /// </summary>
        public string AlternateSortName(bool appendFormattedName)
        {
            if (appendFormattedName)
            {
                if (!string.IsNullOrEmpty(furigana__v))
                {
                    return furigana__v + formatted_name__v;
                }
                else
                {
                    return " ";
                }
            }
            return furigana__v;
        }

        /// <summary>
        /// base.InitInstance runs first; the derived names below read the field values present
        /// after it returns.
        /// </summary>
        public override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);

            // The raw salutation__v value is prefixed, not its picklist label: "dr__v" and name
            // "Ann Lee" give "dr__v Ann Lee".
            if (this.salutation__v != null && this.salutation__v.Length > 0)
            {
                NameWithSalutation = this.salutation__v + " " + this.name__v;
            }
            else
            {
                NameWithSalutation = this.name__v;
            }

            if (this.salutation__v != null && this.salutation__v.Length > 0)
            {
                FormattedNameWithSalutation = this.salutation__v + " " + this.formatted_name__v;
            }
            else
            {
                FormattedNameWithSalutation = this.formatted_name__v;
            }

            // The flag is set when the object type equals the metadata's active business
            // professional type id; it is only ever set true here, never cleared.
            if (!string.IsNullOrEmpty(this.object_type__v) &&
                this.object_type__v == MetadataProvider.GetActiveBusinessProfessionalObjectTypeId())
            {
                IsBussinesProfessional = true;
            }

            DisplayName = this.formatted_name__v;
            // A business professional with a loaded primary_parent__vr reference shows its name
            // with the parent's name in parentheses, e.g. "Ann Lee (City Clinic)"; otherwise
            // DisplayName is the formatted name.
            if (IsBussinesProfessional && References.ContainsKey("primary_parent__vr"))
            {
                DisplayName = this.name__v + " (" + this.References["primary_parent__vr"].name__v + ")";
            }

            // AccountType keeps its previous value when the object type cannot be found.
            var objectType = MetadataProvider.GetObjectTypeById(this.object_type__v, "account__v", ObjectTypeFilter.All);
            if (objectType != null)
            {
                AccountType = objectType.ApiName ?? string.Empty;
            }
        }

        public string AccountCredentialsLabel
        {
            get
            {
                // Picklist label for the stored value, or empty text when no value is stored;
                // AccountSalutationLabel follows the same rule.
                if (!string.IsNullOrEmpty(_credentials__v))
                {
                    return MetadataProvider.GetPicklistLabel(_credentials__v, "account__v", "credentials__v");
                }
                return string.Empty;
            }
        }

        public string AccountSalutationLabel
        {
            get
            {
                if (!string.IsNullOrEmpty(_salutation__v))
                {
                    return MetadataProvider.GetPicklistLabel(_salutation__v, "account__v", "salutation__v");
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// A filled signature_page_display_name__v wins only if account__v metadata has that field.
        /// Otherwise the name is salutation label, name, comma and credentials label, each label
        /// falling back to the raw value; labels "Dr." and "MD" with name "Ann Lee" give "Dr. Ann
        /// Lee, MD".
        /// </summary>
        public string GetSigneeName()
        {
            if (MetadataProvider.GetObjectField("signature_page_display_name__v", "account__v") != null && !string.IsNullOrEmpty(signature_page_display_name__v))
            {
                return signature_page_display_name__v;
            }

            StringBuilder sb = new StringBuilder();

            if (this._salutation__v != null && this._salutation__v.Length > 0)
            {
                string label = MetadataProvider.GetPicklistLabel(_salutation__v, "account__v", "salutation__v");
                if (!string.IsNullOrEmpty(label))
                {
                    sb.Append(label).Append(" ");
                }
                else
                {
                    sb.Append(this._salutation__v).Append(" ");
                }
            }

            sb.Append(this.name__v);

            if (this._credentials__v != null && this._credentials__v.Length > 0)
            {
                string label = MetadataProvider.GetPicklistLabel(_credentials__v, "account__v", "credentials__v");
                if (!string.IsNullOrEmpty(label))
                {
                    sb.Append(", ").Append(label);
                }
                else
                {
                    sb.Append(", ").Append(this._credentials__v);
                }
            }

            return sb.ToString();
        }

        public bool DoNotCall()
        {
            // Null or any value other than "yes__v" means this check allows calls.
            return _do_not_call__v == "yes__v";
        }

        public bool IsDoNotCallWithRecordTypeChecking()
        {
            // Also counts as do-not-call when metadata has no default call object type for the
            // account's object type.
            return DoNotCall() || MetadataProvider.GetDefaultCallObjectTypeId(object_type__v) == null;
        }

        /// <summary>
        /// Extends the base rule: an account that any call2__v record refers to cannot be deleted,
        /// and the call query runs only when the base allows deletion.
        /// </summary>
        public override bool IsDeleteable()
        {
            bool deleteable = base.IsDeleteable();
            if (deleteable == true)
            {
                string query = string.Empty;
                string escapedId = this.id?.Replace("'", "''");
                // Single quotes in the id are doubled for the query text. An id longer than 20
                // characters also matches calls whose account__v holds the id of an account whose
                // mobile_id__v equals this id.
                if (!string.IsNullOrEmpty(id) && id.Length > 20)
                {
                    query = string.Format("account__v = '{0}' or account__v = (select id from {1} where {2} = '{0}')", escapedId, "account__v", "mobile_id__v");
                }
                else
                {
                    query = "account__v = '" + escapedId + "'";
                }

                IDataServiceUtilsAgent dsUtilsAgent = ServiceLocator.Current.GetInstance<IDataServiceUtilsAgent>();
                var objects = dsUtilsAgent.GetObjectsByQuery("call2__v", new HashSet<string>() { "id" }, query);

                if (objects != null && objects.Count > 0)
                {
                    //Account has a call, do NOT remove this account!
                    return false;
                }
            }

            return deleteable;
        }

        public void UpdateFormattedName()
        {
            // Builds "last, first": "Lee" and "Ann" give "Lee, Ann", and only one part gives that
            // part alone.
            string formattedName = this.last_name_cda__v;
            if (string.IsNullOrEmpty(formattedName))
            {
                formattedName = this.first_name_cda__v;
            }
            else if (!string.IsNullOrEmpty(this.first_name_cda__v))
            {
                formattedName = formattedName + ", " + this.first_name_cda__v;
            }

            // Person accounts recompute name__v before the fallback below, so with both parts
            // empty the formatted name takes the new name__v.
            if (this.ispersonaccount__v == true)
            {
                //Person accounts computes its own name from firstname and lastname fields
                this.name__v = AccountNameHelpers.GetProperName(this.first_name_cda__v, this.last_name_cda__v);
            }

            //Formatted Name
            if (this.IsBussinesProfessional == true)
            {
                // For business professionals the parent id is handed to AppendParentName along
                // with the name built so far.
                formattedName = AccountNameHelpers.AppendParentName(this.primary_parent__v, formattedName);
            }

            if (string.IsNullOrEmpty(formattedName))
            {
                formattedName = this.name__v;
            }

            // Assigning through the property raises the change notice, unlike
            // SetForrmatedNameSilent.
            this.formatted_name__v = formattedName;
        }

        public bool IsSearchHit(string[] searchSplit, bool isCJK)
        {
            // A null or empty token list matches every account.
            if (searchSplit == null || searchSplit.Length == 0)
            {
                return true;
            }

            // With two or more tokens only the first two are tried, each alone, against formatted,
            // last and first name, and either match is enough; "Ann Lee Smith" tries only "Ann"
            // and "Lee". A single token is also tried against the two account_search fields when
            // isCJK is set.
            if (searchSplit.Length >= 2)
            {
                if (IsSearchHit(searchSplit[0], new string[] { this.formatted_name__v, this.last_name_cda__v, this.first_name_cda__v }))
                {
                    return true;
                }
                if (IsSearchHit(searchSplit[1], new string[] { this.formatted_name__v, this.last_name_cda__v, this.first_name_cda__v }))
                {
                    return true;
                }
            }
            else
            {
                if (IsSearchHit(searchSplit[0], new string[] { this.formatted_name__v, this.last_name_cda__v, this.first_name_cda__v }))
                {
                    return true;
                }
                if (isCJK && IsSearchHit(searchSplit[0], new string[] { this.account_search_firstlast__v, this.account_search_lastfirst__v }))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsSearchHit(string searchString, bool cjk)
        {
            // The whole text is tried first; only on a miss is it split on spaces. Example: "Ann
            // Lee" against formatted name "Lee, Ann" misses as a whole, then the token "Ann"
            // matches first_name_cda__v.
            if (IsSearchHit(searchString, new string[] { formatted_name__v, last_name_cda__v, first_name_cda__v }))
            {
                return true;
            }

            var searchVarients = searchString.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return IsSearchHit(searchVarients, cjk);
        }

        /// <summary>
        /// Search text that is blank after trimming counts as a hit for any fields, while null or
        /// blank fields never match.
        /// </summary>
        private bool IsSearchHit(string searchString, params string[] fields)
        {
            searchString = searchString?.Trim();
            if (string.IsNullOrWhiteSpace(searchString))
            {
                return true;
            }
            foreach (var field in fields)
            {
                // Use StringComparison.OrdinalIgnoreCase so that CJK substrings are found reliably.
                if(!string.IsNullOrWhiteSpace(field) && field.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// name__v and formatted_name__v are dereferenced without a null check, so both must be
        /// set. The CJK fields are matched case-sensitively and skipped when null; SearchAccount
        /// selects them only when cjk is true.
        /// </summary>
        public bool IsSearchHitWExtraFields(string searchString, bool cjk)
        {
            // First check name, formatted name, furigana and account identifier
            if (this.name__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) != -1
                 || this.formatted_name__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) != -1 ||
                 (this.furigana__v != null && this.furigana__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) != -1 ||
                 (this.account_identifier__v != null && this.account_identifier__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) != -1)))
            {
                return true;
            }

            if (cjk == true)
            {
                // These two fields are only tried when cjk is true.
                if (this.account_search_firstlast__v?.Contains(searchString) == true || this.account_search_lastfirst__v?.Contains(searchString) == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the initParams for a new order__v: SObjName, the account id and a References map
        /// holding this account under account__vr. The map is added to initParams before the
        /// default type goes into it, which works because initParams holds that same map instance.
        /// No object_type__v is set when the account has no default order type.
        /// </summary>
        public Dictionary<string, object> GetNewOrderParameters()
        {
            Dictionary<string, object> initParams = new Dictionary<string, object>();
            var references = new Dictionary<string, SObject>();
            initParams.Add("SObjName", "order__v");
            //Pre-Set the Account, so we don't need to set the account in the order layout.
            initParams.Add("account__v", this.id);
            references.Add("account__vr", this);
            initParams.Add("References", references);

            //Preset the default Order Type in the Order.
            if (this.DefaultOrderType != null)
            {
                initParams.Add("object_type__v", this.DefaultOrderType.id);
                references.Add("object_type__v", this.DefaultOrderType);
            }

            return initParams;
        }

        /// <summary>
        /// Same shape for inventory_monitoring__v. Without an account default type it falls back to
        /// the metadata default id, skipping null and the fixed id compared below; that fallback
        /// sets only object_type__v, with no entry in References.
        /// </summary>
        public Dictionary<string, object> GetNewIMParameters()
        {
            Dictionary<string, object> initParams = new Dictionary<string, object>();
            var references = new Dictionary<string, SObject>();
            initParams.Add("SObjName", "inventory_monitoring__v");
            //Pre-Set the Account, so we don't need to set the account in the inventory monitoring layout.
            initParams.Add("account__v", this.id);
            references.Add("account__vr", this);
            initParams.Add("References", references);

            //Preset the default type in the Inventory Monitoring.
            if (this.DefaultImType != null)
            {
                initParams.Add("object_type__v", this.DefaultImType.id);
                references.Add("object_type__v", this.DefaultImType);
            }
            else
            {
                var defaultImType = MetadataProvider.GetDefaultObjectTypeId("inventory_monitoring__v");
                if (defaultImType != null && defaultImType != "012000000000000AAA")
                {
                    initParams["object_type__v"] = defaultImType;
                }
            }

            return initParams;
        }

        /// <summary>
        /// Requires create rights on both objects, a non-empty IMTypes when account__v has the
        /// inventory_monitoring_type__v field, and an inventory_monitoring__v related section in
        /// the layout for the account's object type. An account__v that has only
        /// default_inventory_monitoring_type__v is refused outright.
        /// </summary>
        public bool CanNewInventoryMonitoring()
        {
            //Support Inventory Monitoring: Check if user has create access on inventory_monitoring__v and inventory_monitoring_line__v.
            if (MetadataProvider.CanCreate("inventory_monitoring__v") == false)
            {
                return false;
            }
            if (MetadataProvider.CanCreate("inventory_monitoring_line__v") == false)
            {
                return false;
            }

            var imDefaultType = MetadataProvider.GetObjectField("default_inventory_monitoring_type__v", "account__v");

            var imType = MetadataProvider.GetObjectField("inventory_monitoring_type__v", "account__v");
            if (imType == null && imDefaultType != null)
            {
                //Only has default field, which hold the type.
                return false;
            }

            if (imType != null)
            {
                if (IMTypes == null || IMTypes.Count == 0)
                {
                    return false;
                }
            }

            var layout = MetadataProvider.GetDescribeLayout("account__v", this.object_type__v);
            if (layout != null)
            {
                if (layout.RelatedObjectSections.Any(x => x.RelatedObject == "inventory_monitoring__v"))
                {
                    return true;
                }
            }

            return false;
        }

        public override object GetValue(string fieldName)
        {
            // Two computed pseudo-fields are answered here; any other name goes to base.GetValue.
            if (fieldName == "PrimaryParent")
            {
                // The parent's name, followed on the next line by its full address with country
                // when it has a primary address; empty text when the parent reference is not an
                // MAccount.
                MAccount primaryParent = this.GetParent("primary_parent__vr") as MAccount;
                if (primaryParent != null)
                {
                    MAddress primaryAddress = primaryParent.GetPrimaryAddress();
                    if (primaryAddress != null)
                    {
                        return string.Join("\n", primaryParent.name__v, primaryAddress.getFullAddressWithCountry());
                    }
                    else
                    {
                        return primaryParent.name__v;
                    }
                }
                return string.Empty;
            }
            else if (fieldName == "Specialties")
            {
                List<string> specialties = new List<string>();
                // Each non-empty value is formatted for the current culture and the results are
                // joined, e.g. labels "Cardiology" and "Oncology" give "Cardiology, Oncology".
                ISet<string> specialtyFields = this.ispersonaccount__v ? PersonSpecialtyFields : GroupSpecialtyFields;
                foreach (string specialtyFieldApiName in specialtyFields)
                {
                    if (base.GetValue(specialtyFieldApiName) is string specialtyApiName
                        && !string.IsNullOrEmpty(specialtyApiName))
                    {
                        var displayName = ValueFormatterAPI.ValueToFormatString(specialtyApiName,
                            MetadataProvider.GetFieldDefn("account__v", specialtyFieldApiName), LocalizationUtils.Culture);

                        if (!string.IsNullOrEmpty(displayName))
                        {
                            specialties.Add(displayName);
                        }
                    }
                }

                return string.Join(", ", specialties);
            }

            return base.GetValue(fieldName);
        }

        /// <summary>
        /// Loads the account's addresses into Children["address__vr"] only when that key is absent,
        /// so an existing child list, even an empty one, is used as is. Each child is cast to
        /// MAddress, and the first flagged primary_cda__v is returned, or null.
        /// </summary>
        private MAddress GetPrimaryAddress()
        {
            if (!Children.ContainsKey("address__vr"))
            {
                Children["address__vr"] = new List<SObject>();

                var addresses = RepoAddress.GetAccountAddresses(this.id, null, true);
                foreach (var address in addresses)
                {
                    Children["address__vr"].Add(address);
                }
            }

            return Children["address__vr"].FirstOrDefault(x => ((MAddress)x).primary_cda__v) as MAddress;
        }

        public override string ToString()
        {
            // Null until InitInstance sets DisplayName or a placeholder sets it directly.
            return DisplayName;
        }

        /// <summary>
        /// True only when account__v has a furigana__v field and the user's language starts with JA
        /// in any case, e.g. "ja" or "ja_JP"; missing user info or language gives false.
        /// </summary>
        public static bool OrderedByFurigana()
        {
            var metadataProvider = GetMetadataProvider();
            if (metadataProvider.GetObjectField("furigana__v", "account__v") is null)
            {
                return false;
            }

            // And the user's language is Japanese
            if (metadataProvider.GetUserInfo()?.userLanguage?.StartsWith("JA", StringComparison.OrdinalIgnoreCase) == true)
            {
                return true;
            }

            return false;
        }

        public static IEnumerable<MAccount> Sort(IEnumerable<MAccount> accounts)
        {
            // OrderBy defers the sort until the result is enumerated, and each key read calls
            // OrderedByFurigana.
            return accounts.OrderBy(x => x.LookupSortName);
        }

        public static int CompareByFormattedName(MAccount x, MAccount y)
        {
            // A null x returns 1 and a null y returns -1, placing null accounts after the others;
            // otherwise the formatted names are compared with String.CompareTo.
            if (x == null)
            {
                return 1;
            }
            else if (y == null)
            {
                return -1;
            }
            else
            {
                return x.formatted_name__v.CompareTo(y.formatted_name__v);
            }
        }

        public static int CompareByFurigana(MAccount x, MAccount y)
        {
            //Bubble up nulls and do them by name
            if ((x == null || x.furigana__v.IsNothing()) && (y == null || y.furigana__v.IsNothing()))
            {
                return string.Compare(x?.DisplayName, y?.DisplayName);
            }

            // When at least one side has furigana, string.Compare puts null before any text, so an
            // account without furigana comes before one with it.
            return string.Compare(x?.furigana__v, y?.furigana__v);
        }

        /// <summary>
        /// Returns ids of matching accounts plus each match's mobile_id__v when set, so one account
        /// can add two entries. Null or blank search text returns an empty set without a query.
        /// Every account passing the where clause is loaded with the name fields and filtered in
        /// memory in LookupSortName order.
        /// </summary>
        public static HashSet<string> SearchAccount(string searchString, bool isCJK, bool personOnly = false, int limit = 0, bool extraFields = false, string extraWhere = null)
        {
            var Ids = new HashSet<string>();

            if (searchString == null)
            {
                return Ids;
            }

            searchString = searchString.Trim();
            if (searchString.Length == 0)
            {
                return Ids;
            }

            IDataService ds = DataServiceFactory.GetInstance();

            ds.ObjectName = "account__v";
            ds.SelectFields = new HashSet<string>() { "id", "name__v", "first_name_cda__v", "last_name_cda__v", "formatted_name__v", "furigana__v", "account_identifier__v" };
            if (isCJK == true)
            {
                ds.SelectFields.Add("account_search_firstlast__v");
                ds.SelectFields.Add("account_search_lastfirst__v");
            }

            if (personOnly == true)
            {
                // personOnly and extraWhere are joined with " and ", and extraWhere is inserted
                // into the clause as given.
                ds.WhereClause = "ispersonaccount__v='true'";
            }

            if (!string.IsNullOrWhiteSpace(extraWhere))
            {
                if (string.IsNullOrWhiteSpace(ds.WhereClause))
                {
                    ds.WhereClause = extraWhere;
                }
                else
                {
                    ds.WhereClause += " and " + extraWhere;
                }
            }

            ds.Execute(true);

            var accts = ds.GetSObjects().Cast<MAccount>().OrderBy(x => x.LookupSortName);

            foreach (MAccount acct in accts.ToList())
            {
                if (extraFields)
                {
                    if (acct.IsSearchHitWExtraFields(searchString, isCJK))
                    {
                        Ids.Add(acct.id);
                        if (!string.IsNullOrEmpty(acct.mobile_id__v))
                        {
                            Ids.Add(acct.mobile_id__v);
                        }
                    }
                }
                else
                {
                    if (acct.IsSearchHit(searchString, isCJK))
                    {
                        Ids.Add(acct.id);
                        if (!string.IsNullOrEmpty(acct.mobile_id__v))
                        {
                            Ids.Add(acct.mobile_id__v);
                        }
                    }
                }

                // The limit is checked after an account adds its ids, so it can be passed by one:
                // with limit 3 and each match having a mobile id, the second match takes the count
                // from 2 to 4 before the loop stops. A limit of 0 or less sets no limit.
                if (limit > 0 && Ids.Count >= limit)
                {
                    break;
                }
            }

            return Ids;
        }

        public static ISet<string> AcctEmailFields
        {
            get
            {
                // Each static table getter calls Init first, so reading any of them builds the
                // shared state on first use; the tables read as null until metadata can describe
                // object_type__v.
                Init();
                return _acctEmailFields;
            }
        }

        public static Dictionary<string, BitmapImage> ListAccountIcons
        {
            get
            {
                Init();
                return _listAccountIcons;
            }
        }

        public static Dictionary<string, Microsoft.UI.Xaml.Media.Imaging.SvgImageSource> ListAccountIconSources
        {
            get
            {
                Init();
                return _listAccountIconSources;
            }
        }

        public static Dictionary<string, Uri> ListAccountIconUris
        {
            get 
            {
                Init();
                return _listAccountIconUris;
            }
        }

        public static Dictionary<string, BitmapImage> ListOutOfTerritoryAccountIcons
        {
            get
            {
                Init();
                return _listOutOfTerritoryAccountIcons;
            }
        }

        public static Dictionary<string, Microsoft.UI.Xaml.Media.Imaging.SvgImageSource> ListOutOfTerritoryAccountIconSources
        {
            get
            {
                Init();
                return _listOutOfTerritoryAccountIconSources;
            }
        }

        public static Dictionary<string, Uri> ListOutOfTerritoryAccountIconUris
        {
            get
            {
                Init();
                return _listOutOfTerritoryAccountIconUris;
            }
        }

        /// <summary>
        /// recType is looked up as a key of the table, which is keyed by object type id. In the CRM
        /// legacy mode a kol account gets the kol icon in place of the type icon, and when neither
        /// is found the generic person icon is used.
        /// </summary>
        public static BitmapImage GetAccountIcon(string recType, bool isKol = false)
        {
            BitmapImage icon = null;
            if (!string.IsNullOrEmpty(recType) && ListAccountIcons != null)
            {
                ListAccountIcons.TryGetValue(recType, out icon);
            }

            if (LegacySupport.LegacyApplicationType == LegacyApplicationType.CRM && isKol)
                icon = GetThemedAccountIconBitmap(AccountIconType.Kol, false);

            return icon ?? GetThemedAccountIconBitmap(AccountIconType.GenericPerson, false);
        }

        /// <summary>
        /// Same rules as GetAccountIcon for SVG sources; this table also holds the "kol__v" and
        /// "Unknown" entries, so either name passed as recType finds them.
        /// </summary>
        public static Microsoft.UI.Xaml.Media.Imaging.SvgImageSource GetAccountIconSource(string recType, bool isKol = false)
        {
            Microsoft.UI.Xaml.Media.Imaging.SvgImageSource? source = null;
            if (!string.IsNullOrEmpty(recType) && ListAccountIconSources != null)
            {
                ListAccountIconSources.TryGetValue(recType, out source);
            }

            if (LegacySupport.LegacyApplicationType == LegacyApplicationType.CRM && isKol)
                source = ResourceLookup.GetAccountIconSource(AccountIconType.Kol, false);

            return source ?? ResourceLookup.GetAccountIconSource(AccountIconType.GenericPerson, false);
        }

        /// <summary>
        /// Same rules as GetAccountIcon, returning the image URI.
        /// </summary>
        public static Uri GetAccountIconUri(string recType, bool isKol = false)
        {
            Uri imageUri = null;
            if (!string.IsNullOrEmpty(recType) && ListAccountIconUris != null)
            {
                ListAccountIconUris.TryGetValue(recType, out imageUri);
            }

            if (LegacySupport.LegacyApplicationType == LegacyApplicationType.CRM && isKol)
                imageUri = GetThemedAccountIconUri(AccountIconType.Kol, false);

            return imageUri ?? GetThemedAccountIconUri(AccountIconType.GenericPerson, false);
        }

        /// <summary>
        /// The out-of-territory versions of the three lookups above read the out-of-territory
        /// tables and pass true for isOot to the resource helpers.
        /// </summary>
        public static BitmapImage GetOutOfTerritoryAccountIcon(string recType, bool isKol = false)
        {
            BitmapImage icon = null;
            if (!string.IsNullOrEmpty(recType) && ListOutOfTerritoryAccountIcons != null)
            {
                ListOutOfTerritoryAccountIcons.TryGetValue(recType, out icon);
            }

            if (LegacySupport.LegacyApplicationType == LegacyApplicationType.CRM && isKol)
                icon = GetThemedAccountIconBitmap(AccountIconType.Kol, true);

            return icon ?? GetThemedAccountIconBitmap(AccountIconType.GenericPerson, true);
        }

        public static Microsoft.UI.Xaml.Media.Imaging.SvgImageSource GetOutOfTerritoryAccountIconSource(string recType, bool isKol = false)
        {
            Microsoft.UI.Xaml.Media.Imaging.SvgImageSource? source = null;
            if (!string.IsNullOrEmpty(recType) && ListOutOfTerritoryAccountIconSources != null)
            {
                ListOutOfTerritoryAccountIconSources.TryGetValue(recType, out source);
            }

            if (LegacySupport.LegacyApplicationType == LegacyApplicationType.CRM && isKol)
                source = ResourceLookup.GetAccountIconSource(AccountIconType.Kol, true);

            return source ?? ResourceLookup.GetAccountIconSource(AccountIconType.GenericPerson, true);
        }

        public static Uri GetOutOfTerritoryAccountIconUri(string recType, bool isKol = false)
        {
            Uri imageUri = null;
            if (!string.IsNullOrEmpty(recType) && ListOutOfTerritoryAccountIconUris != null)
            {
                ListOutOfTerritoryAccountIconUris.TryGetValue(recType, out imageUri);
            }

            if (LegacySupport.LegacyApplicationType == LegacyApplicationType.CRM && isKol)
                imageUri = GetThemedAccountIconUri(AccountIconType.Kol, true);

            return imageUri ?? GetThemedAccountIconUri(AccountIconType.GenericPerson, true);
        }

        /// <summary>
        /// Resets every shared cache, including the placeholder accounts and the
        /// CreateAccountObject answer, and clears the flag so the next Init rebuilds; per-instance
        /// caches such as Icon, ObjectType and OrderTypes on existing accounts keep their values.
        /// </summary>
        public static void Clear()
        {
            _listAccountIcons = null;
            _listAccountIconUris = null;
            _listAccountIconSources = null;
            _listOutOfTerritoryAccountIcons = null;
            _listOutOfTerritoryAccountIconUris = null;
            _listOutOfTerritoryAccountIconSources = null;

            _createAccountObject = null;
            _accountAll = null;
            _accountNone = null;
            _acctEmailFields = null;
            _isInitialized = false;
        }

        public static void Init()
        {
            if (_isInitialized)
            {
                return;
            }
            // While metadata has no describe for object_type__v, Init returns without marking
            // itself done, so it is retried on each later read until the describe exists.
            var metadataProvider = (IMetadataProviderCommon)SObject.GetMetadataProvider();
            if (metadataProvider.GetDescribeObjectResult("object_type__v", null) == null)
            {
                return;
            }

            if (_isInitialized == false)
            {
                // Checked again under _initializeLock so only one caller builds the tables. The
                // flag is set before the work, so a concurrent caller returns at once and may read
                // tables that are still null.
                lock (_initializeLock)
                {
                    if (_isInitialized == false)
                    {
                        _isInitialized = true;
                        InitAcctEmailFields();
                         // The image tables are built through
                         // DispatcherHelper.CheckBeginInvokeOnUi, as BitmapImage and
                         // SvgImageSource belong to the UI; a reader can find these tables still
                         // null right after Init returns.
                         DispatcherHelper.CheckBeginInvokeOnUi(() =>
                         {
                             InitAccountIconUris();
                             InitOutOfTerritoryAccountIconUris();
                             InitAccountIcons();
                             InitAccountIconSources();
                             InitOutOfTerritoryAccountIcons();
                             InitOutOfTerritoryAccountIconSources();
                         });
                    }
                }
            }
        }

        /// <summary>
        /// Collects account__v fields flagged IsEmail, minus those listed for account__v in the
        /// email exclusions. The set is created before the describe is read, so a missing describe
        /// leaves an empty set that is kept until Clear.
        /// </summary>
        private static void InitAcctEmailFields()
        {
            if (_acctEmailFields != null)
            {
                return;
            }

            _acctEmailFields = new HashSet<string>();

            DescribeObjectResult acctDescribe = GetMetadataProvider().GetDescribeObjectResult("account__v", null);
            if (acctDescribe == null) return;

            List<Field> emailFields = acctDescribe.Fields.Where(x => x.IsEmail == true).ToList();
            if (emailFields.Count == 0) return;

            var emailExclusions = EmailFieldHelpers.GetEmailFieldExclusions();
            foreach (Field field in emailFields)
            {
                if (emailExclusions.ContainsKey("account__v")
                        && emailExclusions["account__v"].Contains(field.Name))
                {
                    continue;
                }

                if (!_acctEmailFields.Contains(field.Name))
                    _acctEmailFields.Add(field.Name);
            }
        }

        /// <summary>
        /// Several api names share one icon kind; any other name gives null, and
        /// ResolveAccountIconType then picks a generic icon.
        /// </summary>
        private static AccountIconType? GetAccountIconType(string apiName)
        {
            switch (apiName)
            {
                case "organization__v":
                case "board__v":
                    return AccountIconType.Board;

                case "business_professional__v":
                    return AccountIconType.BusinessProfessional;

                case "distributor__v":
                case "distributor_branch__v":
                    return AccountIconType.Distributor;

                case "employer__v":
                    return AccountIconType.Employer;

                case "extendedcare__v":
                    return AccountIconType.ExtendedCare;

                case "government_agency__v":
                    return AccountIconType.GovernmentAgency;

                case "health_system__v":
                    return AccountIconType.HealthSystem;

                case "hospital__v":
                    return AccountIconType.Hospital;

                case "hospitaldepartment__v":
                    return AccountIconType.HospitalDepartment;

                case "institution__v":
                    return AccountIconType.Institution;

                case "kol__v":
                    return AccountIconType.Kol;

                case "laboratory__v":
                    return AccountIconType.Laboratory;

                case "mco__v":
                case "mcoplan__v":
                    return AccountIconType.Mco;

                case "pharmacy__v":
                    return AccountIconType.Pharmacy;

                case "practice__v":
                    return AccountIconType.Practice;

                case "professional__v":
                    return AccountIconType.Professional;

                case "publication__v":
                    return AccountIconType.Publication;

                case "wholesaler__v":
                    return AccountIconType.Wholesaler;

                default:
                    return null;
            }   

        }

        /// <summary>
        /// Null when the resource path is empty; a path that is not an absolute URI makes new Uri
        /// throw, and the Init loops catch that and store null for the type.
        /// </summary>
        private static BitmapImage GetThemedAccountIconBitmap(AccountIconType type, bool isOot)
        {
            string imagePath = ResourceLookup.GetAccountIconPath(type, isOot);
            if (!string.IsNullOrEmpty(imagePath))
                return new BitmapImage(new Uri(imagePath));
            else
                return null;
        }

        protected static Uri GetThemedAccountIconUri(AccountIconType type, bool isOot)
        {
            string imagePath = ResourceLookup.GetAccountIconPath(type, isOot);
            if (!string.IsNullOrEmpty(imagePath))
                return new Uri(imagePath);
            else
                return null;
        }

        /// <summary>
        /// Example: "hospital__v" gives Hospital, while an unlisted "clinic_x__c" gives
        /// GenericPerson for a person type and GenericBusiness otherwise.
        /// </summary>
        protected static AccountIconType ResolveAccountIconType(string apiName, bool personType)
        {
            AccountIconType? type = GetAccountIconType(apiName);
            if(type == null)
            {
                return personType
                    ? AccountIconType.GenericPerson
                    : AccountIconType.GenericBusiness;
            }

            return (AccountIconType)type;
        }

        /// <summary>
        /// For each configured pair, the key naming a custom record type and the value naming the
        /// type whose icon it takes, the icon stored under the value's id is copied to the key's
        /// id. A pair is skipped unless both api names are known and both ids already have entries;
        /// e.g. custom_hcp__c paired with professional__v gets the Professional icon.
        /// </summary>
        private static void RemapCustomRecordTypeIcons<T>(
            Dictionary<string, T> icons,
            Dictionary<string, string> mapNameId)
        {
            // remap any icons for custom record types (which are orphaned)
            foreach (var iconMapping in TortenexSettings.AccountRecordTypeIconMap)
            {
                if (mapNameId.TryGetValue(iconMapping.Key, out string? customRecordTypeId) &&
                    mapNameId.TryGetValue(iconMapping.Value, out string snappedRecordTypeId))
                {
                    if (icons.ContainsKey(customRecordTypeId) && icons.ContainsKey(snappedRecordTypeId))
                        icons[customRecordTypeId] = icons[snappedRecordTypeId];
                }
            }
        }

        /// <summary>
        /// A non-empty table is kept as it is; otherwise every account__v object type, active or
        /// not, gets an entry keyed by its id. An exception while resolving or loading stores null
        /// for that id, so lookups fall back to the generic icon. nameIdMap records api name to id
        /// for the remap step.
        /// </summary>
        private static void InitAccountIcons()
        {
            if (_listAccountIcons != null && _listAccountIcons.Count > 0)
            {
                return;
            }
            _listAccountIcons = new Dictionary<string, BitmapImage>();
            Dictionary<string, string> nameIdMap = new Dictionary<string, string>();
            var objectTypes = SObject.GetMetadataProvider().GetObjectTypes("account__v", ObjectTypeFilter.All);
            foreach (var objectType in objectTypes)
            {
                nameIdMap[objectType.ApiName] = objectType.Id;
                try
                {
                    AccountIconType type = MAccount.ResolveAccountIconType(objectType.ApiName, objectType.PersonType);
                    _listAccountIcons[objectType.Id] = GetThemedAccountIconBitmap(type, isOot:false);
                }
                catch (Exception)
                {
                    _listAccountIcons[objectType.Id] = null;
                }
            }

            RemapCustomRecordTypeIcons(_listAccountIcons, nameIdMap);
        }

        /// <summary>
        /// Same steps as InitAccountIcons, storing SVG sources.
        /// </summary>
        private static void InitAccountIconSources()
        {
            if (_listAccountIconSources != null && _listAccountIconSources.Count > 0)
            {
                return;
            }
            _listAccountIconSources = new Dictionary<string, Microsoft.UI.Xaml.Media.Imaging.SvgImageSource>();
            Dictionary<string, string> nameIdMap = new Dictionary<string, string>();
            var objectTypes = SObject.GetMetadataProvider().GetObjectTypes("account__v", ObjectTypeFilter.All);
            foreach (var objectType in objectTypes)
            {
                nameIdMap[objectType.ApiName] = objectType.Id;
                try
                {
                    AccountIconType type = MAccount.ResolveAccountIconType(objectType.ApiName, objectType.PersonType);
                    _listAccountIconSources[objectType.Id] = ResourceLookup.GetAccountIconSource(type, isOot:false);
                }
                catch (Exception)
                {
                    _listAccountIconSources[objectType.Id] = null;
                }
            }

            // The "kol__v" and "Unknown" entries added after the remap are keyed by name, not by
            // id, and serve IconSourceKey's kol key and IconSource's fallback.
            RemapCustomRecordTypeIcons(_listAccountIconSources, nameIdMap);
            
            // Ensure fallback icons exist
            if(!_listAccountIconSources.ContainsKey("kol__v")) 
               _listAccountIconSources["kol__v"] = ResourceLookup.GetAccountIconSource(AccountIconType.Kol, false);
            if(!_listAccountIconSources.ContainsKey("Unknown")) 
               _listAccountIconSources["Unknown"] = ResourceLookup.GetAccountIconSource(AccountIconType.GenericPerson, false);
        }
        
        /// <summary>
        /// Same steps as InitAccountIcons, storing URIs, without the named fallback entries.
        /// </summary>
        private static void InitAccountIconUris()
        {
            if (_listAccountIconUris != null && _listAccountIconUris.Count > 0)
            {
                return;
            }
            _listAccountIconUris = new Dictionary<string, Uri>();
            Dictionary<string, string> nameIdMap = new Dictionary<string, string>();
            var objectTypes = SObject.GetMetadataProvider().GetObjectTypes("account__v", ObjectTypeFilter.All);
            foreach (var objectType in objectTypes)
            {
                nameIdMap[objectType.ApiName] = objectType.Id;
                try
                {
                    AccountIconType type = MAccount.ResolveAccountIconType(objectType.ApiName, objectType.PersonType);
                    _listAccountIconUris[objectType.Id] = GetThemedAccountIconUri(type, isOot: false);
                }
                catch (Exception)
                {
                    _listAccountIconUris[objectType.Id] = null;
                }
            }

            RemapCustomRecordTypeIcons(_listAccountIconUris, nameIdMap);
        }

        /// <summary>
        /// Same steps as InitAccountIcons with isOot true.
        /// </summary>
        private static void InitOutOfTerritoryAccountIcons()
        {
            if (_listOutOfTerritoryAccountIcons != null && _listOutOfTerritoryAccountIcons.Count > 0)
            {
                return;
            }
            _listOutOfTerritoryAccountIcons = new Dictionary<string, BitmapImage>();
            Dictionary<string, string> nameIdMap = new Dictionary<string, string>();
            var objectTypes = SObject.GetMetadataProvider().GetObjectTypes("account__v", ObjectTypeFilter.All);
            foreach (var objectType in objectTypes)
            {
                nameIdMap[objectType.ApiName] = objectType.Id;
                try
                {
                    AccountIconType type = MAccount.ResolveAccountIconType(objectType.ApiName, objectType.PersonType);
                    _listOutOfTerritoryAccountIcons[objectType.Id] = GetThemedAccountIconBitmap(type, isOot: true);
                }
                catch (Exception)
                {
                    _listOutOfTerritoryAccountIcons[objectType.Id] = null;
                }
            }

            RemapCustomRecordTypeIcons(_listOutOfTerritoryAccountIcons, nameIdMap);
        }

        /// <summary>
        /// Same steps as InitAccountIconSources with isOot true, including the named kol and
        /// Unknown entries.
        /// </summary>
        private static void InitOutOfTerritoryAccountIconSources()
        {
            if (_listOutOfTerritoryAccountIconSources != null && _listOutOfTerritoryAccountIconSources.Count > 0)
            {
                return;
            }
            _listOutOfTerritoryAccountIconSources = new Dictionary<string, Microsoft.UI.Xaml.Media.Imaging.SvgImageSource>();
            Dictionary<string, string> nameIdMap = new Dictionary<string, string>();
            var objectTypes = SObject.GetMetadataProvider().GetObjectTypes("account__v", ObjectTypeFilter.All);
            foreach (var objectType in objectTypes)
            {
                nameIdMap[objectType.ApiName] = objectType.Id;
                try
                {
                    AccountIconType type = MAccount.ResolveAccountIconType(objectType.ApiName, objectType.PersonType);
                    _listOutOfTerritoryAccountIconSources[objectType.Id] = ResourceLookup.GetAccountIconSource(type, isOot: true);
                }
                catch (Exception)
                {
                    _listOutOfTerritoryAccountIconSources[objectType.Id] = null;
                }
            }

            RemapCustomRecordTypeIcons(_listOutOfTerritoryAccountIconSources, nameIdMap);
            
            if(!_listOutOfTerritoryAccountIconSources.ContainsKey("kol__v")) 
               _listOutOfTerritoryAccountIconSources["kol__v"] = ResourceLookup.GetAccountIconSource(AccountIconType.Kol, true);
            if(!_listOutOfTerritoryAccountIconSources.ContainsKey("Unknown")) 
               _listOutOfTerritoryAccountIconSources["Unknown"] = ResourceLookup.GetAccountIconSource(AccountIconType.GenericPerson, true);
        }

        /// <summary>
        /// Same steps as InitAccountIconUris with isOot true.
        /// </summary>
        private static void InitOutOfTerritoryAccountIconUris()
        {
            if (_listOutOfTerritoryAccountIconUris != null && _listOutOfTerritoryAccountIconUris.Count > 0)
            {
                return;
            }
            _listOutOfTerritoryAccountIconUris = new Dictionary<string, Uri>();
            Dictionary<string, string> nameIdMap = new Dictionary<string, string>();
            var objectTypes = SObject.GetMetadataProvider().GetObjectTypes("account__v", ObjectTypeFilter.All);
            foreach (var objectType in objectTypes)
            {
                nameIdMap[objectType.ApiName] = objectType.Id;
                try
                {
                    AccountIconType type = MAccount.ResolveAccountIconType(objectType.ApiName, objectType.PersonType);
                    _listOutOfTerritoryAccountIconUris[objectType.Id] = GetThemedAccountIconUri(type, isOot: true);
                }
                catch (Exception)
                {
                    _listOutOfTerritoryAccountIconUris[objectType.Id] = null;
                }
            }

            RemapCustomRecordTypeIcons(_listOutOfTerritoryAccountIconUris, nameIdMap);
        }

        private static bool? _createAccountObject = null;
        public static bool CreateAccountObject
        {
            get
            {
                if (_createAccountObject == null)
                {
                    // Asked once and cached until Clear, so later permission changes are seen only
                    // after Clear.
                    _createAccountObject = SObject.GetMetadataProvider().CanCreate("account__v", false);
                }

                return (bool)_createAccountObject;
            }
        }

        /// <summary>
        /// Cached after the first HasRelatedAccounts read; a false answer is cached too, so
        /// children loaded later are not noticed through that property.
        /// </summary>
        private bool? _hasRelatedAccounts;

        /// <summary>
        /// Whether account has related accounts, i.e. other objects that refer to it via parent_account__vr field.
        /// </summary>
        public bool HasRelatedAccounts
        {
            get
            {
                if (_hasRelatedAccounts == null)
                {
                    _hasRelatedAccounts = CalculateHasRelatedAccounts();
                }

                return (bool)_hasRelatedAccounts;
            }
        }

        /// <summary>
        /// This property needs to be set if HasRelatedAccounts needs to be calculated
        /// via AccountDataService.
        /// </summary>
        public IDataService AccountDataService { get; set; }

        /// <summary>
        /// Person accounts, and metadata without a child_account__v describe, give false. Children
        /// already under parent_account__vr give true without a query. Otherwise
        /// AccountDataService, when set, gets a map from this id to this account to attach its
        /// parent_account__vr children, and the children are counted again; without that service
        /// the answer is false.
        /// </summary>
        public bool CalculateHasRelatedAccounts()
        {
            if (ispersonaccount__v || MetadataProvider.GetDescribeObjectResult("child_account__v", null) == null)
            {
                return false;
            }

            if (GetChild("parent_account__vr")?.Count > 0)
            {
                return true;
            }

            var idChildMap = new Dictionary<string, SObject>()
            {
                { id, this }
            };

            AccountDataService?.GetChild("parent_account__vr")?.BuildSObjectsChildren(idChildMap, "parent_account__vr");

            return GetChild("parent_account__vr")?.Count > 0;
        }
    }
}
