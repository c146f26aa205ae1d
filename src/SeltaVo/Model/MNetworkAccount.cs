/*
 * An account subclass holds network search results: network ids, parent and address lists, plus
 * its own icon and two computed display values. Icons come from a static map built once from the
 * metadata record types plus HCO and HCP entries, then adjusted by the icon-remap setting.
 * Specialty and preview field-name sets are likewise built lazily from network field mappings or
 * settings and cached in static fields until ClearUp nulls them. Parents and addresses are held in
 * small separate classes, and addresses sort by ordinal with unordered ones last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model.Network;
using SeltaVo.Repository;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using System.Diagnostics;
namespace SeltaVo.Model
{
    public class MNetworkAccount : MAccount
    {
        public string NetworkId { get; set; }
        public string CRMId { get; set; }
        public string NWAccountType { get; set; }
        public string ImportLink { get; set; }
        public string Parent { get; set; }
        public string ParentAddress { get; set; }
        public string Relevance { get; set; }
        public bool IsLocalAccount { get; set; }

        /// <summary>
        /// These get-only lists are created with the instance, so they are never null and callers
        /// fill them in place.
        /// </summary>
        List<MNetworkAddress> _addresses = new List<MNetworkAddress>();
        public List<MNetworkAddress> Addresses { get { return _addresses; } }

        List<string> _parentHCOs = new List<string>();
        public List<string> ParentHCOs { get { return _parentHCOs; } }

        List<MNetworkAccountParent> _accountParents = new List<MNetworkAccountParent>();
        public List<MNetworkAccountParent> AccountParents { get { return _accountParents; } }

        private Uri _iconUri;
        /// <summary>
        /// Computed once per instance and then cached. Later changes to IsLocalAccount,
        /// object_type__v or NWAccountType do not alter an icon that has already been read.
        /// </summary>
        public override Uri IconUri
        {
            get
            {
                if (_iconUri == null)
                {
                    // Local accounts skip the static map and use the icon MAccount derives from
                    // the record type and kol_cda__v.
                    if (IsLocalAccount)
                    {
                        _iconUri = MAccount.GetAccountIconUri(this.object_type__v, this.kol_cda__v);
                        return _iconUri;
                    }

                    // GET account results
                    if (!string.IsNullOrWhiteSpace(this.object_type__v)) // use network account's local rt
                    {
                        // TryGetValue writes null into _iconUri on a miss, which is what lets the
                        // next check fall through to NWAccountType.
                        RecordTypeIdToICon.TryGetValue(this.object_type__v, out _iconUri);
                    }
                    // This check rejects only null or empty, so a whitespace-only type is still
                    // looked up and simply misses.
                    if (_iconUri == null && !string.IsNullOrEmpty(this.NWAccountType)) // fallback to hco/hcp to icon
                    {
                        RecordTypeIdToICon.TryGetValue(this.NWAccountType, out _iconUri);
                    }
                    if (_iconUri == null)
                    {
                        // The final default scenario is a Person
                        _iconUri = MAccount.GetThemedAccountIconUri(AccountIconType.GenericPerson, false);
                    }
                }

                return _iconUri;
            }
        }

        /// <summary>
        /// Resolves the settings provider on every access instead of caching the flag. The sets
        /// below read it only when they are rebuilt.
        /// </summary>
        static bool _isNAS => ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().IsNetworkAccountSearchEnabled;

        public override object GetValue(string fieldName)
        {
            switch (fieldName)
            {
                case "PrimaryParent":
                    // An empty Parent gives empty text whatever the address. Parent "P" with
                    // address "A" gives "P\nA", and without an address just "P".
                    if (string.IsNullOrEmpty(this.Parent))
                        return string.Empty;
                    else if (!string.IsNullOrEmpty(this.ParentAddress))
                        return string.Join("\n", Parent, ParentAddress);
                    else
                        return this.Parent;
                case "Specialties":
                    List<string> s = new List<string>();
                    // Only an exact "HCO" selects the HCO mapping. "HCP", null and "hco" all use
                    // the HCP set.
                    foreach (var sField in this.NWAccountType == "HCO" ? MappedSpecialtiesHCOFields : MappedSpecialtiesHCPFields)
                    {
                        // Values that are not strings come back null from the as cast and are
                        // skipped, as are empty strings.
                        var sValue = base.GetValue(sField) as string;
                        if (!string.IsNullOrEmpty(sValue))
                        {
                            // Each raw value is formatted with the account__v field definition and
                            // the current culture. An empty formatted result is also dropped.
                            var sFormatted = ValueFormatterAPI.ValueToFormatString(
                                sValue,
                                MetadataProvider.GetFieldDefn("account__v", sField),
                                LocalizationUtils.Culture);
                            if (!string.IsNullOrEmpty(sFormatted))
                                s.Add(sFormatted);
                        }
                    }
                    // Values are joined in the order the set enumerates them, for example "A, B".
                    // If nothing is found, the result is empty text.
                    return string.Join(", ", s);
            }
            return base.GetValue(fieldName);
        }

        private static Dictionary<string, Uri> _recordTypeIdToIcon = null;
        public static Dictionary<string, Uri> RecordTypeIdToICon
        {
            get { InitAccountIcons(); return _recordTypeIdToIcon; }
        }

        private static void InitAccountIcons()
        {
            // The map is built once; after that only ClearUp can force a rebuild.
            if (_recordTypeIdToIcon != null)
                return;

            _recordTypeIdToIcon = new Dictionary<string, Uri>();

            // If the themed icon for the specific type throws, a generic business icon is tried
            // instead.
            try
            {
                _recordTypeIdToIcon["HCO"] = MAccount.GetThemedAccountIconUri(AccountIconType.Institution, false);
            }
            catch (Exception)
            {
                _recordTypeIdToIcon["HCO"] = MAccount.GetThemedAccountIconUri(AccountIconType.GenericBusiness, false);
            }

            try
            {
                _recordTypeIdToIcon["HCP"] = MAccount.GetThemedAccountIconUri(AccountIconType.Professional, false);
            }
            catch (Exception)
            {
                _recordTypeIdToIcon["HCP"] = MAccount.GetThemedAccountIconUri(AccountIconType.GenericPerson, false);
            }

            // Maps each record type's API name to its id, so the remap setting, which is keyed by
            // names, can be applied to the id-keyed icon map.
            Dictionary<String, String> nameToIdMap = new Dictionary<string, string>();
            foreach (var rt in (SObject.GetMetadataProvider().GetObjectTypes("account__v")))
            {
                nameToIdMap[rt.ApiName] = rt.Id;
                try
                {
                    // The icon type comes from the record type's API name and person flag. If that
                    // throws, PersonType alone selects the generic person or business icon.
                    _recordTypeIdToIcon[rt.Id] = MAccount.GetThemedAccountIconUri(MAccount.ResolveAccountIconType(rt.ApiName, rt.PersonType), false);
                }
                catch (Exception)
                {
                    _recordTypeIdToIcon[rt.Id] = MAccount.GetThemedAccountIconUri(rt.PersonType ?
                                                                    AccountIconType.GenericPerson :
                                                                    AccountIconType.GenericBusiness, false);
                }
            }
            // Each remap entry copies the icon of its value's record type onto its key's record
            // type, provided both names are known and both have icons. For ids 1 and 2 this sets
            // icon[1] = icon[2]. Entries apply in enumeration order, so X to Y followed by Y to Z
            // leaves X with Y's earlier icon.
            foreach (var map in TortenexSettings.AccountRecordTypeIconMap)
            {
                string key = null, value = null;
                if ((nameToIdMap.TryGetValue(map.Key, out key)) &&
                    (nameToIdMap.TryGetValue(map.Value, out value)) &&
                    (_recordTypeIdToIcon.ContainsKey(key)) &&
                    (_recordTypeIdToIcon.ContainsKey(value))
                )
                {
                    _recordTypeIdToIcon[key] = _recordTypeIdToIcon[value];
                }
            }
        }

        /// <summary>
        /// Nulls every static cache through DispatcherHelper, so each property rebuilds on its next
        /// access from the current login user's country and settings. Icons already cached on
        /// individual instances are not reset.
        /// </summary>
        public static void ClearUp()
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() => {
                _recordTypeIdToIcon = null;
                _specialtiesHCO = null;
                _specialtiesHCP = null;
                _localPersonDetails = null;
                _localGroupDetails = null;
            });
        }

        private static ISet<string> _specialtiesHCO = null;
        public static ISet<string> MappedSpecialtiesHCOFields
        {
            get
            {
                if (_specialtiesHCO == null)
                {
                    // The mapping query filters by the specialties field group, account__v, type
                    // HCO and the login user's country. Only the CRM field names are kept, and
                    // repeats collapse in the set.
                    _specialtiesHCO = new HashSet<string>();
                    // avoid repeatedly getting all mappings for hco and hcp and waste memory and performance
                    foreach (MNetworkFieldMapping mapping in RepoNetwork.GetNetworkFieldMappings
                        (NetworkSpecialtiesFieldGroup, "account__v", "HCO", MUser.LoginUser.country_code__v))
                        _specialtiesHCO.Add(mapping.crm_field_api_name__v);
                }
                return _specialtiesHCO;
            }
        }

        private static ISet<string> _specialtiesHCP = null;
        public static ISet<string> MappedSpecialtiesHCPFields
        {
            get
            {
                if (_specialtiesHCP == null)
                {
                    // Built the same way as the HCO set, but from the HCP mappings.
                    _specialtiesHCP = new HashSet<string>();
                    // avoid repeatedly getting all mappings for hco and hcp and waste memory and performance
                    foreach (MNetworkFieldMapping mapping in RepoNetwork.GetNetworkFieldMappings
                        (NetworkSpecialtiesFieldGroup, "account__v", "HCP", MUser.LoginUser.country_code__v))
                        _specialtiesHCP.Add(mapping.crm_field_api_name__v);
                }
                return _specialtiesHCP;
            }
        }

        private static ISet<string> _localPersonDetails = null;
        public static ISet<string> LocalPersonDetails
        {
            get
            {
                if (_localPersonDetails == null)
                {
                    _localPersonDetails = new HashSet<string>();
                    // The source list is chosen by _isNAS at build time, so a later change to that
                    // setting takes effect only after ClearUp.
                    foreach (string @field in _isNAS ? TortenexSettings.NASPersonResultFields : TortenexSettings.GASPreviewFields)
                    {
                        // The single "Specialties" entry expands into the person specialty @field
                        // set rather than being added as a @field name.
                        if (@field == "Specialties") // specially handling specialties because the two *_1..10 fields would confuse us
                            _localPersonDetails.UnionWith(PersonSpecialtyFields);
                        else
                            _localPersonDetails.Add(@field);
                    }
                }
                return _localPersonDetails;
            }
        }

        private static ISet<string> _localGroupDetails = null;
        public static ISet<string> LocalGroupDetails
        {
            get
            {
                if (_localGroupDetails == null)
                {
                    _localGroupDetails = new HashSet<string>();
                    // Group counterpart of LocalPersonDetails: business result fields when NAS is
                    // on and preview fields otherwise, with Specialties replaced by the contents
                    // of GroupSpecialtyFields.
                    foreach (var @field in _isNAS ? TortenexSettings.NASBusinessResultFields : TortenexSettings.GASPreviewFields)
                    {
                        if (@field == "Specialties")
                            _localGroupDetails.UnionWith(GroupSpecialtyFields);
                        else
                            _localGroupDetails.Add(@field);
                    }

                }
                return _localGroupDetails;
            }
        }

        // Specialties fields:  will handle Specialties manually in the result model
        public static ISet<string> NetworkSpecialtiesFieldGroup = new HashSet<string>() { "specialty_1__v", "specialty_2__v", "specialty_3__v",
            "specialty_4__v", "specialty_5__v", "specialty_6__v", "specialty_7__v", "specialty_8__v", "specialty_9__v", "specialty_10__v", "specialty" };
    }

    /// <summary>
    /// The DebuggerDisplay string names properties by their exact spelling, including
    /// RelationshhipCrmId, so renaming any of them means changing the string too.
    /// </summary>
    [DebuggerDisplay("MNetworkAccountParent - {Name}, NetworkID: {NetworkID}, RelationshhipCrmId: {RelationshhipCrmId}")]
    public class MNetworkAccountParent
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string NetworkID { get; set; }
        public string CrmID { get; set; }
        public string RelationshipNetworkId { get; set; }
        public string RelationshhipCrmId { get; set; }
    }

    public class MNetworkAddress : IComparable<MNetworkAddress>
    {
        public Int64? Ordinal { get; set; }
        public string Address { get; set; }
        public double? GeoDistance { get; set; }
        public string DisplayGeoDistance { get; set; }
                
        /// <summary>
        /// Addresses with an ordinal sort before those without, two addresses without one compare
        /// equal, and ordinals otherwise compare as numbers. Ordinals 2, none and 1 therefore sort
        /// as 1, 2, none. A null other throws at the other.Ordinal access.
        /// </summary>
        public int CompareTo(MNetworkAddress other)
        {
            if (!this.Ordinal.HasValue)
            {
                if (!other.Ordinal.HasValue)
                    return 0;
                else
                    return 1;
            }
            if (!other.Ordinal.HasValue)
                return -1;
            return this.Ordinal.Value.CompareTo(other.Ordinal.Value);
        }
    }
}
