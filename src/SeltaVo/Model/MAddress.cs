/*
 * Models one address record as an object that reports its own changes. Most field setters store a
 * value and raise PropertyChanged only when it differs, and the constructor's own handler turns
 * changes to name, city and state into notices for the derived AddrLine and AddrStateCity texts.
 * Display, comparison and search strings are built from the stored fields. State and country
 * picklist values are turned into labels through the metadata provider, except in
 * ToStringWithRawPicklistValues, which keeps the raw values. Checks cover license, DEA, CDS,
 * sample and state-distributor fields, including a DEA number checksum. Static members cache
 * metadata answers until Clear resets them, and two comparer classes expose alternate sort orders.
 */
using AutoMapper;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel;

namespace SeltaVo.Model
{
    /// <summary>
    /// Natural sort order comes from CompareTo, which sorts by name.
    /// MAddressComparerByPrimaryAndName and MAddressComparerByFullStringWithCountry at the end of
    /// the file give the other two orders.
    /// </summary>
    public class MAddress : SObject, IComparable<MAddress> , IAddress
    {
        // The object (table) name, as the constructor sets SObjName.
        public const string objectName = "address__v";

        public MAddress()
        {
            // The object subscribes to its own PropertyChanged so the field setters can stay
            // simple, while PropertyHasChanged maps base fields to derived display properties. The
            // derived notices it raises come back through this same handler but match no case
            // there, so they do not loop.
            this.PropertyChanged += (_, args) =>
            {
                this.PropertyHasChanged(args.PropertyName);
            };
            // CountryLabel passes SObjName to the metadata lookup, so this value must stay equal
            // to the object name used elsewhere in the class.
            this.SObjName = "address__v";
        }

        private String _customer_master_status__v;
        /// <summary>
        /// Setters in this pattern compare with != (ordinal equality for strings, value equality
        /// for bools and decimals) and raise PropertyChanged only on a real change, so assigning
        /// the same value again is silent.
        /// </summary>
        public String customer_master_status__v
        {
            get { return _customer_master_status__v; }
            set { if (_customer_master_status__v != value) { _customer_master_status__v = value; this.RaisePropertyChanged("customer_master_status__v"); } }
        }

        private String _state;
        public String state_province__v
        {
            get { return _state; }
            // SetProperty's boolean result gates the extra StateProvinceLabel notice, so the label
            // is re-announced only when the stored state value actually changes.
            set { if (this.SetProperty(ref this._state, value, "state_province__v")) this.RaisePropertyChanged("StateProvinceLabel"); }
        }

        public String StateProvinceLabel
        {
            get
            {
                // The label is looked up on every read and nothing is cached. The object name is
                // written out here rather than taken from SObjName.
                return MetadataProvider.GetPicklistLabel(state_province__v, "address__v", "state_province__v");
            }
        }

        private string _street_address_1_cda__v;
        /// <summary>
        /// getFullAddress and ToStringWithRawPicklistValues do not use this field; they start from
        /// name__v instead. IsSearchHit does scan it.
        /// </summary>
        public string street_address_1_cda__v
        {
            get { return (_street_address_1_cda__v ); }
            set { if (_street_address_1_cda__v != value) { _street_address_1_cda__v = value; this.RaisePropertyChanged("street_address_1_cda__v"); } }
        }

        private string _street_address_2_cda__v;
        public string street_address_2_cda__v
        {
            get { return _street_address_2_cda__v; }
            set { if (_street_address_2_cda__v != value) { _street_address_2_cda__v = value; this.RaisePropertyChanged("street_address_2_cda__v"); } }
        }

        private bool _sample_shipping_cda__v;
        public bool sample_shipping_cda__v
        {
            get { return _sample_shipping_cda__v; }
            set { if (_sample_shipping_cda__v != value) { _sample_shipping_cda__v = value; this.RaisePropertyChanged("sample_shipping_cda__v"); } }
        }

        private string _status_cda__v;
        public string status_cda__v
        {
            get { return _status_cda__v; }
            set { if (_status_cda__v != value) { _status_cda__v = value; this.RaisePropertyChanged("status_cda__v"); } }
        }

        private string _city_cda__v;
        public string city_cda__v
        {
            get { return _city_cda__v; }
            set { if (_city_cda__v != value) { _city_cda__v = value; this.RaisePropertyChanged("city_cda__v"); } }
        }

        private string _postal_code_cda__v;
        public string postal_code_cda__v
        {
            get { return _postal_code_cda__v; }
            set { if (_postal_code_cda__v != value) { _postal_code_cda__v = value; this.RaisePropertyChanged("postal_code_cda__v"); } }
        }

        private decimal? _latitude_cda__v;
        /// <summary>
        /// Lifted != on decimal? treats null versus a value as a change and two nulls as equal, so
        /// clearing an already empty coordinate raises nothing.
        /// </summary>
        public decimal? latitude_cda__v
        {
            get { return _latitude_cda__v; }
            set { if (_latitude_cda__v != value) { _latitude_cda__v = value; this.RaisePropertyChanged("latitude_cda__v"); } }
        }

        private decimal? _longitude_cda__v;
        public decimal? longitude_cda__v
        {
            get { return _longitude_cda__v; }
            set { if (_longitude_cda__v != value) { _longitude_cda__v = value; this.RaisePropertyChanged("longitude_cda__v"); } }
        }

        private String _zip4;
        public string zip_4__v
        {
            get { return _zip4; }
            set { if (_zip4 != value) { _zip4 = value; this.RaisePropertyChanged("zip_4__v"); } }
        }

        private String _country;
        public String country__v
        {
            get { return _country; }
            set
            {
                // As with the state field, CountryLabel is re-announced only when SetProperty
                // reports that the country value changed.
                if (this.SetProperty(ref this._country, value, "country__v")) this.RaisePropertyChanged("CountryLabel");
            }
        }

        public String CountryLabel
        {
            get
            {
                // This uses SObjName, which the constructor sets to "address__v", so it reads the
                // same picklist as GetCountryLabel and getFullAddress.
                return MetadataProvider.GetPicklistLabel(country__v, SObjName, "country__v");
            }
        }

        private bool _primary_cda__v;
        public bool primary_cda__v
        {
            get { return _primary_cda__v; }
            set { if (_primary_cda__v != value) { _primary_cda__v = value; this.RaisePropertyChanged("primary_cda__v"); } }
        }

        private string _fax_cda__v;

        public string fax_cda__v
        {
            get { return _fax_cda__v; }
            set { if (_fax_cda__v != value) { _fax_cda__v = value; this.RaisePropertyChanged("fax_cda__v"); } }
        }

        private string _phone_cda__v;
        public string phone_cda__v
        {
            get { return _phone_cda__v; }
            set { if (_phone_cda__v != value) { _phone_cda__v = value; this.RaisePropertyChanged("phone_cda__v"); } }
        }

        private string _account__v;
        public string account__v
        {
            get { return _account__v; }
            set { if (_account__v != value) { _account__v = value; this.RaisePropertyChanged("account__v"); } }
        }

        /// <summary>
        /// This is a plain auto-property, so changing it raises no PropertyChanged and bound views
        /// will not refresh.
        /// </summary>
        public string external_id__v { get; set; }

        private string _controlling_address__v;
        public string controlling_address__v
        {
            get { return _controlling_address__v; }
            set { if (_controlling_address__v != value) { _controlling_address__v = value; this.RaisePropertyChanged("controlling_address__v"); } }
        }

        private string _DEAstatus;
        public string dea_status__v
        {
            get { return _DEAstatus; }
            set { if (_DEAstatus != value) { _DEAstatus = value; this.RaisePropertyChanged("dea_status__v"); } }
        }


        private DateTime? _DEAExpiration;
        public DateTime? dea_expiration_date__v
        {
            get { return _DEAExpiration; }
            set
            {
                // The test raises the event only when the null-ness differs or both sides hold
                // different dates. Null to null, or the same date again, stays silent. The license
                // and CDS expiration setters below follow the same rule.
                if ((_DEAExpiration.HasValue != value.HasValue) || (_DEAExpiration.HasValue && value.HasValue && (_DEAExpiration.Value != value.Value)))
                {
                    _DEAExpiration = value;
                    this.RaisePropertyChanged("dea_expiration_date__v");
                }
            }
        }

        private string _DEASchedule;
        public string dea_schedule__v
        {
            get { return _DEASchedule; }
            set { if (_DEASchedule != value) { _DEASchedule = value; this.RaisePropertyChanged("dea_schedule__v"); } }
        }

        private string _ASSMCA;
        public string assmca__v
        {
            get { return _ASSMCA; }
            set { if (_ASSMCA != value) { _ASSMCA = value; this.RaisePropertyChanged("assmca__v"); } }
        }


        private bool _controlled;
        public bool controlled_address__v
        {
            get { return _controlled; }
            set { if (_controlled != value) { _controlled = value; this.RaisePropertyChanged("controlled_address__v"); } }
        }

        private string _license;
        public string license__v
        {
            get { return _license; }
            set { if (_license != value) { _license = value; this.RaisePropertyChanged("license__v"); } }
        }


        private DateTime? _licenseExpiration;
        public DateTime? license_expiration_date__v
        {
            get { return _licenseExpiration; }
            set
            {
                if ((_licenseExpiration.HasValue != value.HasValue) || (_licenseExpiration.HasValue && value.HasValue && (_licenseExpiration.Value != value.Value)))
                {
                    _licenseExpiration = value;
                    this.RaisePropertyChanged("license_expiration_date__v");
                }

            }
        }

        private string _licenseStatus;
        public string license_status__v
        {
            get { return _licenseStatus; }
            set { if (_licenseStatus != value) { _licenseStatus = value; this.RaisePropertyChanged("license_status__v"); } }
        }

        private bool _inactive;

        public bool inactive__v
        {
            get { return _inactive; }
            set { if (_inactive != value) { _inactive = value; this.RaisePropertyChanged("inactive__v"); } }
        }

        private string _licenseValidToSample;
        public string license_valid_to_sample__v
        {
            get { return _licenseValidToSample; }
            set { if (_licenseValidToSample != value) { _licenseValidToSample = value; this.RaisePropertyChanged("license_valid_to_sample__v"); } }
        }

        private string _sampleStatus;
        public string sample_status__v
        {
            get { return _sampleStatus; }
            set { if (_sampleStatus != value) { _sampleStatus = value; this.RaisePropertyChanged("sample_status__v"); } }
        }

        private string _sampleSendStatus;
        public string sample_send_status__v
        {
            get { return _sampleSendStatus; }
            set { if (_sampleSendStatus != value) { _sampleSendStatus = value; this.RaisePropertyChanged("sample_send_status__v"); } }
        }


        private String _DEA;
        public string dea__v
        {
            get { return _DEA; }
            set { if (_DEA != value) { _DEA = value; this.RaisePropertyChanged("dea__v"); } }
        }


        private Boolean _DEAaddress;
        public bool dea_address__v
        {
            get { return _DEAaddress; }
            set { if (_DEAaddress != value) { _DEAaddress = value; this.RaisePropertyChanged("dea_address__v"); } }
        }

        private string _Network_License_Entity_ID;
        public string network_license_entity_id__v
        {
            get { return _Network_License_Entity_ID; }
            // Unlike most setters, the three network ID setters raise PropertyChanged on every
            // assignment, even when the new value equals the old one.
            set { _Network_License_Entity_ID = value; this.RaisePropertyChanged("network_license_entity_id__v"); }
        }

        private string _Network_Sample_Eligibility;
        public string network_sample_eligibility__v
        {
            get { return _Network_Sample_Eligibility; }
            set { _Network_Sample_Eligibility = value; this.RaisePropertyChanged("network_sample_eligibility__v"); }
        }


        private string _Network_DEA_Entity_ID;
        public string network_dea_entity_id__v
        {
            get { return _Network_DEA_Entity_ID; }
            set { _Network_DEA_Entity_ID = value; this.RaisePropertyChanged("network_dea_entity_id__v"); }
        }

        private Boolean _showSampleSendStatus;
        public Boolean ShowSampleSendStatus
        {
            get { return _showSampleSendStatus; }
            // No PropertyChanged is raised here. The value is normally set through
            // SetShowSampleSendStatus.
            set { if (_showSampleSendStatus != value) { _showSampleSendStatus = value; } }
        }

        string CDS;
        public string cds__v
        {
            get { return CDS; }
            set { if (CDS != value) { CDS = value; this.RaisePropertyChanged("cds__v"); } }
        }

        private string _CDSStatus;
        public string cds_status__v
        {
            get { return _CDSStatus; }
            set { if (_CDSStatus != value) { _CDSStatus = value; this.RaisePropertyChanged("cds_status__v"); } }
        }

        private DateTime? _CDSExpiration;
        public DateTime? cds_expiration_date__v
        {
            get { return _CDSExpiration; }
            set
            {
                if ((_CDSExpiration.HasValue != value.HasValue) || (_CDSExpiration.HasValue && value.HasValue && (_CDSExpiration.Value != value.Value)))
                {
                    _CDSExpiration = value;
                    this.RaisePropertyChanged("cds_expiration_date__v");
                }
            }
        }

        
        private string _best_times__v;
        public string best_times__v
        {
            get { return _best_times__v; }
            set { if (_best_times__v != value) { _best_times__v = value; this.RaisePropertyChanged("best_times__v"); } }
        }

        private bool _lock;
        public bool lock__v
        {
            get { return _lock; }
            // This flag is stored without any change notification.
            set { if (_lock != value) { _lock = value; } }
        }

        private bool _displayAsPreferredAddress;
        public bool _DisplayAsPreferredAddress
        {
            get { return _displayAsPreferredAddress; }
            // This is a plain flag with no comparison and no notification.
            set { _displayAsPreferredAddress = value; }
        }

        /// <summary>
        /// The flags and state-distributor fields from here down are auto-properties, so none of
        /// them raise PropertyChanged when they change.
        /// </summary>
        public bool shipping_cda__v { get; set; }

        public bool billing_cda__v { get; set; }

        public bool home_cda__v { get; set; }

        public bool business_cda__v { get; set; }

        public bool mailing__v { get; set; }

        public bool TSFPreferred { get; set; }
        public bool include_in_territory_assignment__v { get; set; }

        public string state_distributor__v { get; set; }
        public DateTime? state_distributor_expiration_date__v { get; set; }
        public string state_distributor_status__v { get; set; }
        public string state_distributor_category__v { get; set; }
        public bool state_distributor_license_exempt__v { get; set; }

        /// <summary>
        /// The set stays null until cds_schedule__v is first assigned. It then holds the trimmed
        /// schedule entries and compares them without regard to case.
        /// </summary>
        private HashSet<string> _cdsHashSet;

        private string _cdsSchedule;
        public string cds_schedule__v
        {
            get { return _cdsSchedule; }
            set
            {
                // The set is rebuilt on every assignment, even when SetProperty finds the value
                // unchanged, so it always mirrors the current text.
                this.SetProperty(ref this._cdsSchedule, value);
                _cdsHashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (_cdsSchedule.IsSomething())
                {
                    // Import sends us a comma-and-space-separated list.
                    foreach (string s in _cdsSchedule.Split(',', StringSplitOptions.TrimEntries))
                    {
                        // TrimEntries trims but keeps empty pieces. "a, B,,c" splits into "a",
                        // "B", "" and "c", and this check drops the "" so the set becomes {a, B,
                        // c}. ContainsCdsSchedule("b") then returns true.
                        if (!string.IsNullOrEmpty(s))
                        {
                            _cdsHashSet.Add(s);
                        }
                    }
                }
            }
        }


        public bool IsCdsLicenseExpired()
        {
            // A missing date counts as expired. A date before today is expired, while today or
            // later is not. Unlike IsLicenseExpired, this check has no bypass setting.
            if (this.cds_expiration_date__v != null)
            {
                return this.cds_expiration_date__v.Value.CompareTo(DateTime.Today) < 0;
            }
            return true;
        }

        public bool IsLicenseExpired()
        {
            // The bypass is checked first, so when it is on even a missing expiration date is
            // reported as not expired.
            if (TortenexSettings.GetExpDateBypass())
            {
                return false;
            }
            return (this.license_expiration_date__v == null || this.license_expiration_date__v.Value.CompareTo(DateTime.Today) < 0);
        }

        public bool IsDEAExpired()
        {
            // A missing DEA expiration date counts as expired, and a date equal to today does not.
            return (this.dea_expiration_date__v == null || this.dea_expiration_date__v.Value.CompareTo(DateTime.Today) < 0);
        }

        public string AddrLine
        {
            get
            {
                // The result starts empty, so AddrLine returns "" rather than null when name__v is
                // empty.
                String result = "";
                if (!string.IsNullOrEmpty(name__v))
                {
                    result += name__v;
                }
                return result;
            }
        }

        public string AddrStateCity
        {
            get
            {
                String result = "";

                if(!string.IsNullOrEmpty(_city_cda__v))
                {
                    result += _city_cda__v;

                }

                // With city "Springfield" and a state whose label is "Ohio", the result is
                // "Springfield, Ohio". A state alone gives just the label with no leading comma,
                // and neither field gives "".
                if(!string.IsNullOrEmpty(_state))
                {
                    if(!string.IsNullOrEmpty(result))
                    {
                        result += ", ";
                    }

                    result += GetStateLabel(_state);
                }

                return result;
            }
        }

        //immediately below this are the details to get the verbose state name and make it appear on app
        public static string GetStateLabel(string state)
        {
            // The raw value is returned unchanged when the state_province__v field definition
            // cannot be found.
            string label = state;
            Field field = GetMetadataProvider().GetObjectField("state_province__v", "address__v");
            if (field != null)
            {
                label = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToPicklistLabel(state, field);
            }
            return label;
        }

        public string entity_reference_id__v { get; set; }

        /// <summary>
        /// Names listed twice here, cds__v and cds_expiration_date__v, are stored once because the
        /// collection is a HashSet.
        /// </summary>
        public static ISet<string> CallAddrFields = new HashSet<string>() {
            //base fields from iPad code
            "id",
            "name__v",
            "street_address_2_cda__v",
            "city_cda__v",
            "state_province__v",
            "postal_code_cda__v",
            "zip_4__v",
            "primary_cda__v",

            // controlled 
            "license__v",
            "license_status__v",
            "license_expiration_date__v",
            "license_valid_to_sample__v",
            "sample_status__v",
            "sample_send_status__v",
            "dea_address__v",
            "dea__v",
            "dea_expiration_date__v",
            "dea_schedule__v",
            "dea_status__v",
            "cds__v",
            "cds_expiration_date__v",
            "assmca__v",
            "controlling_address__v",
            "country__v",
            "lock__v",
            "cds__v",
            "cds_expiration_date__v",
            "cds_status__v",
            "network_dea_entity_id__v",
            "network_license_entity_id__v",
            "account__v",
            "inactive__v",
            "status__v",
            // State Distributor Fields
            "state_distributor__v",
            "state_distributor_expiration_date__v",
            "state_distributor_status__v",
            "state_distributor_category__v",
            "state_distributor_license_exempt__v",
            "created_date__v",
            "modified_date__v",
            "cds_schedule__v"
        };



        /// <summary>
        /// Unlike CallAddrFields, this set adds shipping_cda__v and billing_cda__v and leaves out
        /// the license, DEA and CDS fields.
        /// </summary>
        public static ISet<string> OrderAddrFields = new HashSet<string>() {
            "id",
            "name__v",
            "street_address_2_cda__v",
            "city_cda__v",
            "shipping_cda__v",
            "billing_cda__v",
            "primary_cda__v",
            "state_province__v",
            "postal_code_cda__v",
            "zip_4__v",
            "country__v",
        };

        public static ISet<string> MyAccountsClassicViewFields = new HashSet<string>()
        {
            // We assume that physician__v and healthcare_organization__v have the same fields on address__v (city, name, etc.)
            "city_cda__v",
            "name__v",
            "street_address_2_cda__v",
            "state_province__v",
            "postal_code_cda__v",
            "inactive__v",
            "primary_cda__v"
        };

        /// <summary>
        /// The set is built on first read and then reused. EnsureInitialized may run the loader
        /// more than once under contention but keeps a single result. An empty set returned because
        /// metadata was missing is cached too, until Clear resets the field.
        /// </summary>
        public static ISet<string> AddrEmailFields => LazyInitializer.EnsureInitialized(ref _addrEmailFields, LoadAddrEmailFields);

        private static ISet<string> _addrEmailFields = null;

        private static HashSet<string> LoadAddrEmailFields()
        {
            var emailFields = new HashSet<string>();
            // A direct cast is used, so a provider of another type throws InvalidCastException.
            // The ?. below handles only a null provider.
            var context = (Tortenex.CrmDesktop.Common.Interfaces.Providers.IMetadataProviderCommon)GetMetadataProvider();
            var result = context?.GetDescribeObjectResult("address__v");
            if (result == null)
            {
                return emailFields;
            }

            // Only fields that the object description flags as email fields are candidates.
            var addrFields = result.Fields.Where(x => x.IsEmail).ToList();

            if (addrFields.Count == 0)
            {
                return emailFields;
            }

            var exclusions = EmailFieldHelpers.GetEmailFieldExclusions();

            foreach (var field in addrFields)
            {
                // The exclusions map is keyed by object name. A field is kept unless an address__v
                // entry exists and lists that field.
                if (!exclusions.ContainsKey("address__v") || !exclusions["address__v"].Contains(field.Name))
                {
                    if (!emailFields.Contains(field.Name))
                    {
                        emailFields.Add(field.Name);
                    }
                }
            }

            return emailFields;
        }



        private string _text;
        /// <summary>
        /// When Text has content, ToString returns it instead of the composed address. AddressNone
        /// relies on this to show its placeholder text.
        /// </summary>
        public string Text
        {
            set
            {
                if (_text != value)
                {
                    _text = value;
                    this.RaisePropertyChanged("Text");
                }
            }
            get
            {
                return _text;
            }
        }



        /// <summary>
        /// These caches back SearchText and SearchTextCountry. They are filled on first read and
        /// are not cleared when address fields change later.
        /// </summary>
        string _searchText;
        string _searchTextCountry;
        public string AddressStringNoCountry
        {
            get
            {
                return getFullAddress(false, false);
            }
        }


        public void PropertyHasChanged(string propertyName)
        {
            // Only name, city and state feed derived texts. AddrLine depends on the name, and
            // AddrStateCity depends on city and state.
            switch (propertyName)
            {
                case "name__v":
                    this.RaisePropertyChanged("AddrLine");
                    break;
                case "city_cda__v":
                case "state_province__v":
                    this.RaisePropertyChanged("AddrStateCity");
                    break;
            }
        }

        public override string ToString()
        {
            // A Text holding content wins. Otherwise the single-line address without country is
            // used, which also seeds SearchText.
            return !this.Text.IsSomething(true) ? getFullAddress(false, false) : this.Text;
        }

        private string getFullAddressWithoutAddrLine2()
        {
            return this.getFullAddress(false, false, false);
        }

        private string getFullAddress(bool multiLine, bool withCountry)
        {
            return this.getFullAddress(multiLine, withCountry, true);
        }

        private string getFullAddress(bool multiLine, bool withCountry, bool withAddressLine2)
        {
            var newLine = multiLine ? "\n" : ", ";
            // The text starts from name__v. A null or empty name leaves the builder empty, so the
            // output then begins with the separator.
            var sb = new System.Text.StringBuilder(this.name__v);
            if (withAddressLine2)
                if (!String.IsNullOrEmpty(this._street_address_2_cda__v))
                    sb.Append(newLine).Append(this.street_address_2_cda__v);
            if (!String.IsNullOrEmpty(this.city_cda__v))
                sb.Append(newLine).Append(this.city_cda__v);
            if (!String.IsNullOrEmpty(this.state_province__v))
            {
                sb.Append(newLine);
                // The raw state value is converted to its picklist label using the address__v
                // field definition.
                var state = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToPicklistLabel(this.state_province__v, this.MetadataProvider.GetFieldDefn("address__v", "state_province__v", true));
                sb.Append(state);
            }
            // The postal code is joined with a plain space rather than the separator, so even in
            // multi-line mode it stays on the state line.
            if (!String.IsNullOrEmpty(this.postal_code_cda__v))
                sb.Append(" ").Append(this.postal_code_cda__v);
            
            // The country label is appended with a space only when it is requested and a raw
            // country value is present.
            if (withCountry && !string.IsNullOrEmpty(this.country__v))
            {
                var country = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToPicklistLabel(this.country__v, this.MetadataProvider.GetFieldDefn("address__v", "country__v", true));
                sb.Append(" ").Append(country); 
            }

            return sb.ToString();
        }


        public string PrintAddress
        {
            // This is the multi-line form: each part goes on its own line, and country is left
            // out.
            get { return getFullAddress(true, false); }
        }

        public String getFullAddressWithCountry()
        {
            // This is the single-line form with the country label appended.
            return this.getFullAddress(false, true);
        }

        //This is necessary for DEA, the results list view and the tooltip need to look different.
        //The result list view uses raw picklist values (no country label) because new eQMS calculations return country value as input
        //hence these calculations need match up to address in DB else DEA doesn't work.
        public String ToStringWithRawPicklistValues()
        {
            // Unlike getFullAddress, this form makes no metadata calls. It writes raw state and
            // country values and always adds the country when one is present.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(this.name__v);
            if (!String.IsNullOrEmpty(this._street_address_2_cda__v))
                sb.Append(", ").Append(this.street_address_2_cda__v);
            if (!String.IsNullOrEmpty(this.city_cda__v))
                sb.Append(", ").Append(this.city_cda__v);
            if (!String.IsNullOrEmpty(this.state_province__v))
                sb.Append(", ").Append(this.state_province__v);
            if (!String.IsNullOrEmpty(this.postal_code_cda__v))
                sb.Append(" ").Append(this.postal_code_cda__v);
            if (!String.IsNullOrEmpty(this.country__v))
                sb.Append(" ").Append(this.country__v);

            return sb.ToString();
        }



        public String MAddressStringWithCountry
        {
            get
            {
                // This is the same text as getFullAddressWithCountry, exposed as a property for
                // binding.
                return this.getFullAddressWithCountry();
            }
        }

        public String SearchText
        {
            get
            {
                // The first non-empty ToString result is kept. An empty result is recomputed on
                // every read because the test checks for empty rather than null.
                if (string.IsNullOrEmpty(_searchText))
                    _searchText = this.ToString();
                return _searchText;
            }
        }

        public String SearchTextCountry
        {
            get
            {
                if (string.IsNullOrEmpty(_searchTextCountry))
                {
                    // The raw-value form is cached here, so later field changes do not alter this
                    // text.
                    _searchTextCountry = this.ToStringWithRawPicklistValues();
                }
                return _searchTextCountry;
            }
        }

        ///<summary>
        /// The state distributor authorization must be valid or
        /// the address needs to be marked as being license-exempt.
        ///</summary>
        public bool IsValidStateDistrib
        {
            // The status comparison is ordinal and case-sensitive. An exempt flag makes the
            // address valid whatever the status says.
            get { return (this.state_distributor_status__v == "valid__v" || this.state_distributor_license_exempt__v); }
        }
        

        public override string GetNewName()
        {
            // This override always returns null, so the base class gets no generated name for
            // addresses.
            return null;
        }

        public bool IsSampleSendStatusValid()
        {
            // An empty or null send status counts as valid here.
            return (string.IsNullOrEmpty(_sampleSendStatus) || _sampleSendStatus == "valid__v");
        }

        public void SetShowSampleSendStatus(bool showSampleSendConfigured)
        {
            // This check requires an explicit "valid__v", so an empty send status hides the status
            // even though IsSampleSendStatusValid would call it valid.
            ShowSampleSendStatus = (showSampleSendConfigured && _sampleSendStatus == "valid__v");
        }
        public int CompareTo(MAddress other)
        {
            return SObject.CompareByName(this, other);
        }
        public bool SameText(MAddress addr2)
        {
            // Both sides go through ToString, so an address whose Text is set compares by that
            // Text. The comparison ignores case, and a null argument gives false.
            return (addr2 != null && String.Compare(this.ToString(), addr2.ToString(), StringComparison.OrdinalIgnoreCase) == 0);
        }

        public bool SameTextWithoutAddressLine2(MAddress addr2)
        {
            return (addr2 != null && String.Compare(this.getFullAddressWithoutAddrLine2(), addr2.getFullAddressWithoutAddrLine2(), StringComparison.OrdinalIgnoreCase) == 0);
        }
        public bool IsSearchHit(string searchString)
        {
            return IsSearchHit(searchString, 
                this.Name, this.name__v, this.street_address_1_cda__v, 
                this.city_cda__v, this.state_province__v, this.zip_4__v);
        }

        private bool IsSearchHit(string searchString, params string[] fields)
        {
            searchString = searchString?.Trim();

            // A blank search, after trimming, matches every address.
            if (String.IsNullOrWhiteSpace(searchString))
                return true;

            foreach(var field in fields)
            {
                // A match is any case-insensitive substring. The search "spring" hits the city
                // "Springfield".
                if (!String.IsNullOrWhiteSpace(field) && field.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public bool IsLicenseValidToSample()
        {
            // This compares with the exact, case-sensitive string "Valid", not the "valid__v" form
            // used by the status checks above.
            return license_valid_to_sample__v == "Valid";
        }

        private bool _isEnabled = true;
        /// <summary>
        /// New addresses start enabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { this.SetProperty(ref this._isEnabled, value); }
        }

        public bool IsSampleStatusValid()
        {
            // This uses the same exact "Valid" comparison as IsLicenseValidToSample.
            return sample_status__v == "Valid";
        }

        private bool? _isValidDEA;
        public bool IsValidDEA
        {
            get
            {
                // The checksum runs on the first read, and its result is kept in _isValidDEA and
                // returned on every later read.
                if(_isValidDEA is null)
                {
                    _isValidDEA = ValidateDEA();
                }
                return _isValidDEA.Value;
            }
        }

        public bool ContainsCdsSchedule(string schedule)
        {
            // This returns false when cds_schedule__v has never been assigned, because the set is
            // still null.
            return (this._cdsHashSet != null ? _cdsHashSet.Contains(schedule) : false);
        }


        private bool ValidateDEA()
        {
            //From DEA Documents
            //https://www.deadiversion.usdoj.gov/pubs/docs/drug_code_vb.htm
            //https://www.deadiversion.usdoj.gov/pubs/docs/dea_numbers_vb3.htm
            //Check Sum Verification
            //1) The number starts with two letters, the first one being A, B, F, M or X, followed by seven digits.
            //2) Add the first, third and fifth digits.
            //3) Add the second, fourth and sixth digits and multiply that sum by two.
            //4) The last digit of the sum of 2) and 3) must equal the seventh digit.
            // (DEA number = AB2374565)


            if (string.IsNullOrEmpty(dea__v))
            {
                return false;
            }

            // charIndex counts only non-whitespace characters, so spaces anywhere in the number
            // are ignored. For example, "AB 1234563" validates the same as "AB1234563".
            var charIndex = 0;
            var currSum = 0;
            var isValid = false;


            //Go through each char
            for (int i = 0; i < dea__v.Length; i++)
            {
                //below call will not throw index out of bounds exception
                var c = dea__v[i];

                //FOr all the checks its ok to trim spaces, sometimes we may get these accidentally
                if (char.IsWhiteSpace(c))
                {
                    continue;
                }
                //Count the non-whitespace characters
                charIndex++;

                // Positions 1 and 2 are the letters, 3 to 8 are the six weighted digits, and 9 is
                // the check digit. Anything past 9 fails in the default branch.
                switch (charIndex)
                {
                    case 1:
                        //Check that it starts with a valid character
                        if (c != 'A' && c != 'B' && c != 'F' && c != 'M' && c != 'X')
                        {
                            return false;
                        }
                        break;
                    case 2:
                        // The second character is accepted without any check, whatever it is.
                        break;
                    case 9:
                        //Last required character is the check digit
                        if (!char.IsNumber(c))
                        {
                            return false;
                        }

                        //Last digit of the weighted sum must match the check digit
                        var lastCharInt = c - '0';

                        // For AB1234563, the running sum reaches 33 by position 8, so the check
                        // digit must be 3, and it is.
                        var checkDigit = currSum % 10;

                        //Mismatch found no need to keep going
                        if (lastCharInt != checkDigit)
                        {
                            return false;
                        }
                        else
                        {
                            isValid = true;
                        }
                        break;
                    default:
                        // Position 9 is handled by its own case, so reaching here with an index
                        // above 9 means an extra character, which fails at once.
                        if (charIndex > 9)
                        {
                            //Too long, can abort
                            return false;
                        }

                        if (!char.IsNumber(c))
                        {
                            //Not a number, can abort
                            return false;
                        }

                        //Parse the int
                        var num = c - '0';

                        // Even positions 4, 6 and 8 hold the second, fourth and sixth digits,
                        // which are doubled. For AB1234563 this gives 1 + 4 + 3 + 8 + 5 + 12 = 33.
                        if (charIndex % 2 == 0)
                        {
                            //Double the even
                            currSum += (2 * num);
                        }
                        else
                        {
                            //Leave alone the odds
                            currSum += num;
                        }
                        break;

                }

            }

            // isValid is set only at position 9. A number with fewer than nine non-space
            // characters therefore ends here as false.
            return isValid;
        }

        public static string JoinNonBlanks(string separator, params string[] values)
        {
            // Null, empty and whitespace values are dropped before joining. JoinNonBlanks(", ",
            // "a", " ", null, "b") gives "a, b".
            return string.Join(separator, values.Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        public static string FormatAddress(string street1, string street2, string city, string state, string zip, string country, string objectName, string stateFieldName)
        {
            var metaProvider = GetMetadataProvider();
            var streetStr = JoinNonBlanks(", ", street1?.Trim(), street2?.Trim());
            var cityStr = city?.Trim();

            var zipStr = zip?.Trim();
            var stateStr = state?.Trim();
            //To prevent code smell, (e.g: Analysis_Address_And_State_Line) we are checking param objectName and stateFieldName along with state.
            if (!string.IsNullOrWhiteSpace(stateStr) && !string.IsNullOrWhiteSpace(objectName) && !string.IsNullOrWhiteSpace(stateFieldName))
            {
                var label = metaProvider.GetPicklistLabel(stateStr, objectName, stateFieldName);
                if (label != null)
                {
                    // A null label leaves the trimmed raw state value in place.
                    stateStr = label;
                }
            }

            var countryStr = country?.Trim();


            var stateCountryStr = JoinNonBlanks(" ", stateStr, zipStr, countryStr);

            var cityStateCountryStr = JoinNonBlanks(", ", cityStr, stateCountryStr);

            // Parts are joined in three levels. Street "1 Main", city "Town", state label "Ohio",
            // zip "123" and country "XX" give "1 Main; Town, Ohio 123 XX", and blank parts vanish
            // along with their separators.
            var fullAddr = JoinNonBlanks("; ", streetStr, cityStateCountryStr);


            return fullAddr;
        }

        public static string GetCountryLabel(MAddress addr)
        {
            // A null address or a null country gives null, without touching metadata.
            if (addr?.country__v == null)
            {
                return null;
            }

            try
            {
                var metaProvider = SObject.GetMetadataProvider();
                var field = metaProvider.GetFieldDefn("address__v", "country__v", true);
                // Only active picklist values are searched, and the raw country must match a
                // value's Name exactly.
                var label = field?.ActivePicklistValues.FirstOrDefault(x => addr.country__v.Equals(x.Name))?.Label;
                // An empty string means a country value was set but no active picklist entry
                // matched it. Null means there was no country, or the lookup threw.
                return label ?? string.Empty;
            }
            catch (Exception ex)
            {
                // Any exception from the metadata lookup is logged and swallowed, and the method
                // then returns null.
                Logger.WriteException("GetCountryLabel", ex);
            }

            return null;
        }


        private static MAddress _addressNone;
        public static MAddress AddressNone
        {
            get
            {
                if (_addressNone == null)
                {
                    // The placeholder is built once and shared until Clear. Its empty id and its
                    // Text both come from MessageManager.StringNone, so ToString shows that text.
                    _addressNone = new MAddress
                    {
                        id = string.Empty,
                        name__v = MessageManager.StringNone,
                        Text = MessageManager.StringNone
                    };
                }
                return _addressNone;
            }
        }

        /// <summary>
        ///  This function will verify that DEA is setup correctly in Vault.
        ///  If dea__v and dea_address__v are configured, then dea_expiration_date__v and dea_schedule__v must be configured too, else we return false.
        /// </summary>
        /// <returns></returns>
        public static bool ValidDEAConfig()
        {
            // This returns false only when both dea__v and dea_address__v exist on address__v and
            // either the expiration or the schedule field is missing. Every other combination
            // returns true.
            var metaProvider = SObject.GetMetadataProvider();
            var dea = metaProvider.GetObjectField("dea__v", "address__v", true);
            var addressDEA = metaProvider.GetObjectField("dea_address__v", "address__v", true);
            if (dea != null && addressDEA != null)
            {
                var expDate = metaProvider.GetObjectField("dea_expiration_date__v", "address__v", true);
                if (expDate == null)
                {
                    return false;
                }
                var schedule = metaProvider.GetObjectField("dea_schedule__v", "address__v", true);
                if (schedule == null)
                {
                    return false;
                }
            }
            //we can still continue if dea and address dea are not configured, plenty of users will not be using DEA
            return true;
        }

        /// <summary>
        /// Primary wins: a primary address sorts before a non-primary one. Name
        /// order applies when both or neither are primary. Null arguments are not checked.
        /// </summary>
        public static int CompareByPrimaryAndName(MAddress addr1, MAddress addr2)
        {
            if (addr1.primary_cda__v && !addr2.primary_cda__v)
                return -1;

            if (addr2.primary_cda__v && !addr1.primary_cda__v)
                return 1;

            return SObject.CompareByName(addr1, addr2);
        }

        private static bool? _createAddressObject;

        /// <summary>
        /// Verify that the user can create address__v records. We will not allow direct edit of a view mode instance of address__v,
        /// however we do allow direct creation of address__v via a button;
        /// edit of address__v is only allowed indirectly via edit record type functionality.
        /// </summary>
        public static bool CreateAddressObject
        {
            get
            {
                //we are only interested whether user has create permissions since address create is only allowed via the buton and no other way
                if (!_createAddressObject.HasValue)
                {
                    // The create permission is read from metadata once and cached until Clear.
                    _createAddressObject = GetMetadataProvider().CanCreate("address__v", false);
                }
                return _createAddressObject.Value;
            }
        }

        public static void Clear()
        {
            // All three static caches reset, so the next read of each queries metadata again. The
            // per-instance caches such as SearchText and IsValidDEA are not touched.
            _createAddressObject = null;
            _addressNone = null;
            _addrEmailFields = null;
        }

        /// <summary>
        /// Both properties return the raw stored values, with no picklist label applied.
        /// </summary>
        public string City => city_cda__v;
        public string StateProvince => state_province__v;

    }

    /// <summary>
    /// This comparer orders addresses by their raw-value text, which starts with the name and ends
    /// with the country, ignoring case.
    /// </summary>
    public class MAddressComparerByFullStringWithCountry : IComparer<MAddress>
    {
        public int Compare(MAddress x, MAddress y)
        {
            // ToStringWithRawPicklistValues is rebuilt on each call here, rather than read from
            // the SearchTextCountry cache.
            return String.Compare(x.ToStringWithRawPicklistValues(), y.ToStringWithRawPicklistValues(), StringComparison.OrdinalIgnoreCase);
        }

    }
    public class MAddressComparerByPrimaryAndName : IComparer<MAddress>
    {
        public int Compare(MAddress x, MAddress y)
        {
            // This delegates to CompareByPrimaryAndName, so primary addresses sort first and name
            // order breaks ties.
            return MAddress.CompareByPrimaryAndName(x, y);
        }
    }
}
