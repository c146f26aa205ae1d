/*
 * Wraps one affiliation record for binding in the sphere-of-influence view, and answers most
 * display properties in one of two ways. Items flagged out of territory are answered from the
 * affiliation's own denormalised to_account fields. All other items are answered from the attached
 * SOI_AccountPersonLocation. Role and influence labels, the out-of-territory icon and FilterPassed
 * all read the parent VMSOI, so ParentVM must be set before those properties are read, and
 * in-territory items need AccountPersonLocation set. FilterPassed folds the parent's active
 * filters and territory toggles into one yes/no answer. The badge count, text-placement and
 * selection flags raise change notifications so bound controls refresh when layout code sets them.
 */
using System;
using System.Linq;

using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Picklist;
using SeltaVo.Model;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.ViewModel.SphereOfInfluence
{
    /// <summary>
    /// A custom affiliation wrapper object
    /// </summary>
    public class SOI_Affiliation : TortenexObservableObject, IAffiliation
    {
        bool _hasRelatedAccounts;
        /// <summary>
        /// Seeded by the constructor from the record's affiliation count, with a null count stored
        /// as 0.
        /// </summary>
        int _countBadge;
        bool _showTextRight;
        bool _showTextLeft;
        bool _showTextTop;
        bool _showTextBottom;
        bool _showSelected;

        /// <summary>
        /// Affiliation object
        /// </summary>
        public MAffiliation Affiliation { get; set; }

        /// <summary>
        /// Parent
        /// </summary>
        public VMSOI ParentVM { get; set; }

        /// <summary>
        /// Composition of Account Detail and Affiliation
        /// </summary>
        public SOI_AccountPersonLocation AccountPersonLocation { get; set; }

        /// <summary>
        /// Account context, in territory
        /// </summary>
        public bool IsAccount
        {
            get
            {
                // The territory check comes first so out-of-territory items are always reported as
                // accounts without touching AccountPersonLocation, which holds no account or
                // person for them.
                if (IsOutofTerritory)
                {
                    return true;
                }
                return AccountPersonLocation.IsAccount;
            }
        }

        /// <summary>
        /// Person context, in territory
        /// </summary>
        public bool IsPerson
        {
            get
            {
                if (IsOutofTerritory)
                {
                    // Mirrors IsAccount: an out-of-territory item is never a person. This also
                    // keeps FilterPassed's record-type branch from rejecting it as a person.
                    return false;
                }
                return AccountPersonLocation.IsPerson;
            }
        }

        /// <summary>
        /// Account location, in territory
        /// </summary>
        public bool HasLocation
        {
            get
            {
                if (IsOutofTerritory)
                {
                    // Out-of-territory items carry only name, identifier and record type from the
                    // affiliation, so no location is reported for them.
                    return false;
                }
                return AccountPersonLocation.HasLocation;
            }
        }

        /// <summary>
        /// Has Account identifier
        /// </summary>
        public bool HasIdentifier
        {
            get
            {
                if (IsOutofTerritory)
                {
                    // Goes through Identifier, which for out-of-territory items reads
                    // to_account_identifier__v from the affiliation.
                    return !string.IsNullOrEmpty(Identifier);
                }
                return AccountPersonLocation.HasIdentifier;
            }
        }

        /// <summary>
        /// Has child affiliations
        /// </summary>
        public bool HasRelatedAccounts
        {
            get { return _hasRelatedAccounts; }
            // Raises the notification on every set, even when the value is unchanged.
            set { _hasRelatedAccounts = value; RaisePropertyChanged("HasRelatedAccounts"); }
        }
       
        /// <summary>
        /// flag to indicate whether the affiliation object is in/out-of territory.
        /// </summary>
        public bool IsOutofTerritory { get; set; }

        /// <summary>
        /// flag to indicate the affiliation object is existing (old) or new
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Role Label
        /// </summary>
        public string RoleLabel
        {
            get
            {
                // Looks up the first active entry in the parent's role picklist whose name equals
                // role__v and returns its label. If there is no match, or the label is empty, the
                // raw role__v value is returned instead, so a role "x" with no active entry shows
                // "x".
                return SOI_Utils.GetPicklistLabel(ParentVM.Affiliation_picklist_Role, Affiliation.role__v);
            }
        }
      
        /// <summary>
        /// Influence Label
        /// </summary>
        public string InfluenceLabel
        {
            get
            {
                return SOI_Utils.GetPicklistLabel(ParentVM.Affiliation_picklist_Influence, Affiliation.influence__v);
            }
        }

        /// <summary>
        /// role
        /// </summary>
        public string Role
        {
            get
            {
                return Affiliation.role__v ?? string.Empty;
            }
        }

        /// <summary>
        /// influence
        /// </summary>
        public string Influence
        {
            get
            {
                // Normalised to an empty string so ShowMainArrow and ShowChildArrow can call
                // Equals on it without a null check.
                return Affiliation.influence__v ?? string.Empty;
            }
        }

        /// <summary>
        /// relationship_strength
        /// </summary>
        public string RelationshipStrength
        {
            // Returned as stored, so this can be null, unlike Role, Influence and Comment.
            get { return Affiliation.relationship_strength__v; }
        }

        /// <summary>
        /// therapeutic_area
        /// </summary>
        public string TherapeuticArea
        {
            get { return Affiliation.therapeutic_area__v; }
        }

        /// <summary>
        /// comments__v
        /// </summary>
        public string Comment
        {
            get
            {
                return Affiliation.comments__v ?? string.Empty;
            }
        }

        /// <summary>
        /// Name string
        /// </summary>
        public string Name
        {
            get
            {
                if (IsOutofTerritory)
                {
                    // Out-of-territory items use the account name copied onto the affiliation
                    // record.
                    return Affiliation.to_account_name__v;
                }
                return AccountPersonLocation.Name;
            }
        }

        /// <summary>
        /// prepare full address name string to show in hover.
        /// </summary>
        /// <returns>Full adress name string</returns>
        public string NameAndLocation
        {
            get
            {
                if (IsOutofTerritory)
                {
                    // For out-of-territory items there is no location suffix, so this gives the
                    // same text as Name.
                    return Affiliation.to_account_name__v;
                }
                return AccountPersonLocation.NameAndLocation;
            }
        }

        /// <summary>
        /// The Icon
        /// </summary>
        public SvgImageSource Icon
        {
            get
            {
                SvgImageSource icon;
                // Out-of-territory items get the record-type-specific out-of-territory icon only
                // when the parent has access to the account record type. Otherwise they get the
                // generic out-of-territory icon that is requested with a null record type.
                if (IsOutofTerritory)
                {
                    if (ParentVM.HasAccessToAccountRecordType)
                    {
                        icon = MAccount.GetOutOfTerritoryAccountIconSource(Affiliation.to_account_record_type__v);
                    }
                    else
                    {
                        icon = MAccount.GetOutOfTerritoryAccountIconSource(null);
                    }
                }
                else
                {
                    icon = AccountPersonLocation.Icon;
                    // AccountPersonLocation.Icon is null for person rows, so persons and rows
                    // without an account fall back to the generic account icon.
                    if (icon == null)
                    {
                        icon = MAccount.GetAccountIconSource(null);
                    }
                }
                return icon;
            }
        }

        /// <summary>
        /// String value
        /// Account ID
        /// </summary>
        public string Identifier
        {
            get
            {
                if (IsOutofTerritory)
                {
                    return Affiliation.to_account_identifier__v;
                }
                return AccountPersonLocation.Identifier;
            }
        }       

        /// <summary>
        /// Item border color
        /// </summary>
        public SolidColorBrush ItemBorderBrush
        {
            get
            {
                // Picks one of two application resources by key. The "as" cast yields null if the
                // resource is missing or is not a SolidColorBrush.
                if (IsOutofTerritory)
                {
                    return Application.Current.Resources["ColorD"] as SolidColorBrush;
                }
                return Application.Current.Resources["ColorV"] as SolidColorBrush;
            }
        }

        /// <summary>
        /// Count Badge = Sum of Graph Child PLUS Collapse-Count - if 2 or more
        /// </summary>
        public int CountBadge
        {
            get
            {
                return _countBadge;
            }
            set
            {
                _countBadge = value;
                RaisePropertyChanged("CountBadge");
                // ShowCountBadge is derived from CountBadge, so it is notified here as well, or
                // the badge visibility would not refresh.
                RaisePropertyChanged("ShowCountBadge");
            }
        }

        /// <summary>
        /// ShowCountBadge.  Control Binding
        /// </summary>
        public bool ShowCountBadge
        {
            get
            {
                // The badge shows only when the count field exists in affiliation metadata and the
                // count exceeds one. For example, a count of 1 stays hidden and a count of 2 is
                // shown.
                return SOI_Utils.HasAccessToCountBadge && CountBadge > 1;
            }
        }

        /// <summary>
        /// Binding -- show arrow on the left
        /// </summary>
        public bool ShowMainArrow
        {
            get
            {
                // Exact match on the influence value; an empty influence shows neither this arrow
                // nor the child arrow.
                return Influence.Equals("is_influenced__v");
            }
        }

        /// <summary>
        /// Binding -- show arrow on the right
        /// </summary>
        public bool ShowChildArrow
        {
            get
            {
                // True only for "has_influence__v", so at most one of the two arrows is shown for
                // any item.
                return Influence.Equals("has_influence__v");
            }
        }

        /// <summary>
        /// Setup 1
        /// </summary>
        /// <param name="affil"></param>
        /// <param name="parentViewmodel"></param>
        public SOI_Affiliation(MAffiliation affil, VMSOI parentViewmodel)
        {
            Affiliation = affil;
            if (affil != null)
            {
                // Setting through the property raises both notifications even during construction.
                // A null affiliation leaves the count at 0.
                CountBadge = affil.to_account_affiliation_count__v ?? 0;
            }
            ParentVM = parentViewmodel;      
        }

        /// <summary>
        /// Returns custom field string value.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public string GetCustomValueByName(string fieldName)
        {
            string result = string.Empty;

            if (Affiliation != null)
            {
                // Convert.ToString turns a null field value into an empty string, so callers get
                // "" either way when there is no value.
                result = Convert.ToString(Affiliation.GetValue(fieldName));
            }
            return result;
        }

        /// <summary>
        /// flag to indicate whether the affiliation object is chosen by filter
        /// </summary>
        public bool FilterPassed
        {
            get
            {
                VMSOI vm = ParentVM;
                // Fast path: when the parent defines no filter and the territory toggle has not
                // changed, every item passes. Nothing below is evaluated in that case.
                if (vm != null && !vm.IsFilterDefined && !vm.IsTerritoryToggleChanged)
                {
                    return true;
                }

                // Each later filter runs only while passed is still true, so the first mismatch
                // decides. For example, a role filter of "A" against role__v "B" fails and the
                // influence, record type and other checks are skipped.
                bool passed = true;
                if (ParentVM.IsFilterRoleDefined)
                {
                    passed = ParentVM.FilterRole.Equals(Affiliation.role__v);
                }
                if (passed && ParentVM.IsFilterInfluenceDefined)
                {
                    passed = ParentVM.FilterInfluence.Equals(Affiliation.influence__v);
                }
                if (passed && ParentVM.IsFilterRecordTypeDefined)
                {
                    // Persons always fail a record-type filter. In-territory accounts compare the
                    // account's object_type__v, and out-of-territory items compare the record type
                    // copied onto the affiliation.
                    if (IsPerson)
                    {
                        passed = false; // no record type in person object.
                    }
                    else if (!IsOutofTerritory)
                    {
                        passed = ParentVM.FilterRecordType.Equals(AccountPersonLocation.Account.object_type__v);
                    }
                    else
                    {
                        passed = ParentVM.FilterRecordType.Equals(Affiliation.to_account_record_type__v);
                    }
                }
                if (passed && ParentVM.IsFilterRelationshipStrengthDefined)
                {
                    passed = ParentVM.FilterRelationshipStrength.Equals(Affiliation.relationship_strength__v);
                }

                if (passed && ParentVM.IsFilterTherapeuticAreaDefined)
                {
                    if (!string.IsNullOrEmpty(Affiliation.therapeutic_area__v))
                    {
                        // This is a substring test on the stored text, so a stored value "ta1;ta2"
                        // passes a filter of "ta2". An empty or null therapeutic area fails
                        // whenever this filter is set.
                        passed = Affiliation.therapeutic_area__v.Contains(ParentVM.FilterTherapeuticArea);
                    }
                    else
                    {
                        passed = false;
                    }
                }

                // get custom filter result
                if (passed && ParentVM?.HasCustomFilter == true)
                {
                    // Custom filters apply only when the parent has a custom filter, has at least
                    // one selection, and the static custom-attribute cache from
                    // SOI_Utils.GetCustomFieldsInfo is non-empty.
                    var DictCustomField = ParentVM.SelectedAffiliationCustomFields;
                    if (DictCustomField?.Count > 0)
                    {
                        var affiliationCustomAttributes = SOI_Utils.DataAffiliationCustomAttributes;
                        if (affiliationCustomAttributes?.Count > 0)
                        {
                            foreach (var keyValue in ParentVM.SelectedAffiliationCustomFields)
                            {
                                // skip custom attributes without a selected value.
                                if (keyValue.Value?.Key?.IsNothing(true) == false)
                                {
                                    // Selections whose field is not in the cached attributes leave
                                    // passed unchanged.
                                    var fieldInfo = affiliationCustomAttributes.FirstOrDefault(x => x.fieldName == keyValue.Key);
                                    if (fieldInfo != null)
                                    {
                                        object actualValue = Affiliation.GetValue(keyValue.Key);
                                        // Single-value picklists need the field value to equal the
                                        // selected key. Multi-value picklists only need the
                                        // field's string form to contain the key.
                                        if (!fieldInfo.IsMultiPicklist)
                                        {
                                            passed = passed && (actualValue != null && actualValue.Equals(keyValue.Value.Key));
                                        }
                                        else
                                        {
                                            // multipicklist
                                            passed = (passed && actualValue != null && Convert.ToString(actualValue)?.Contains(keyValue.Value.Key) == true);
                                        }
                                    }
                                    if (!passed)
                                    {
                                        // Stops at the first custom field that fails, since passed
                                        // cannot turn true again.
                                        break; // stop on first mismatch
                                    }
                                }
                            }
                        }
                    }
                }

                // Territory toggles are applied last and can override the filters above. Neither
                // box checked rejects every item, one box checked keeps only that side, and both
                // checked leave passed as it was.
                if (ParentVM.ShowTerritoryToggle)
                {
                    // Neither in nor out-of territory is checked
                    if (!(ParentVM.IsInTerritoryToggleChecked || ParentVM.IsOutOfTerritoryToggleChecked))
                    {
                        passed = false;
                    }
                    // Only "in territory" is checked
                    else if (ParentVM.IsInTerritoryToggleChecked && !ParentVM.IsOutOfTerritoryToggleChecked)
                    {
                        passed = passed && !IsOutofTerritory;
                    }
                    // Only "out of territory" is checked
                    else if (!ParentVM.IsInTerritoryToggleChecked && ParentVM.IsOutOfTerritoryToggleChecked)
                    {
                        passed = passed && IsOutofTerritory;
                    }
                }

                return passed;
            }
        }

        /// <summary>
        /// Show right TextBlock
        /// </summary>
        public bool ShowTextRight
        {
            get
            {
                return _showTextRight;
            }
            set
            {
                _showTextRight = value;
                // Like the other placement flags below, this raises a notification on every set so
                // the bound TextBlock visibility updates.
                RaisePropertyChanged("ShowTextRight");
            }
        }
     
        /// <summary>
        /// Show left TextBlock
        /// </summary>
        public bool ShowTextLeft
        {
            get
            {
                return _showTextLeft;
            }
            set
            {
                _showTextLeft = value;
                RaisePropertyChanged("ShowTextLeft");
            }
        }
    
        /// <summary>
        /// Show top TextBlock
        /// </summary>
        public bool ShowTextTop
        {
            get
            {
                return _showTextTop;
            }
            set
            {
                _showTextTop = value;
                RaisePropertyChanged("ShowTextTop");
            }
        }
        
        /// <summary>
        /// Show bottom TextBlock
        /// </summary>
        public bool ShowTextBottom
        {
            get
            {
                return _showTextBottom;
            }
            set
            {
                _showTextBottom = value;
                RaisePropertyChanged("ShowTextBottom");
            }
        }

        /// <summary>
        /// Show selected state
        /// </summary>
        public bool ShowSelected
        {
            get
            {
                return _showSelected;
            }
            set
            {
                _showSelected = value;
                // Raised on every set so the bound selection visual refreshes.
                RaisePropertyChanged("ShowSelected");
            }
        }
    }
}
