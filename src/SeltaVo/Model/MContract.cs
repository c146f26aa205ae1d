/*
 * Models a contract record whose properties raise a change notification named after the property
 * when set. Most setters notify only when the value actually changes, and the wholesaler setter
 * turns null into an empty string first. The product ids covered by the contract are collected
 * lazily from the child contract lines and cached. isLocked, IsEditable and
 * CanSignTemplateAgreement build on one another to decide whether the contract may be edited or
 * signed. Instances sort by name through the shared SObject comparison.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Settings;

namespace SeltaVo.Model
{
    /// <summary>
    /// Contract model derived from SObject; the IComparable implementation lets lists of contracts
    /// be sorted alphabetically by name.
    /// </summary>
    public class MContract : SObject, IComparable<MContract>
    {
        /// <summary>
        /// API names of the contract fields the lookups filter on.
        /// </summary>
        public static class Names
        {
            public const string object_type = "object_type__v";
            public const string template = "template__v";
            public const string agreement = "agreement__v";
        }

        /// <summary>
        /// One static instance is shared by every caller, with an empty id and the none-message as
        /// its name, so ToString shows that message; changing its properties changes it for all
        /// users.
        /// </summary>
        public static MContract ContractNone = new MContract { id = string.Empty, name__v = MessageManager.StringNone };

        /// <summary>
        /// Public mutable list of the signed and activated statuses; isLocked below tests submitted
        /// and voided instead, so a status in this list does not by itself make isLocked return
        /// true.
        /// </summary>
        public static IList<string> LockedStatus = new List<string> { "signed__v", "activated__v" };

        public const string contract__v = "contract__v";
        /// <summary>
        /// Relationship name of the child contract lines; InitContractProductIds passes the same
        /// text as a literal.
        /// </summary>
        public const string contract_lines__vr = "contract_lines__vr";
        public const string contract_partners__vr = "contract_partners__vr";

        public MContract()
        {
            // Object name matches the contract__v constant above.
            SObjName = "contract__v";
        }

        #region Fields

        private bool _accountSpecificTemplate;

        /// <summary>
        /// This setter and the next four raise the notification on every assignment, even when the
        /// new value equals the old one.
        /// </summary>
        public bool account_specific_template__v
        {
            get
            {
                return _accountSpecificTemplate;
            }

            set
            {
                _accountSpecificTemplate = value;
                RaisePropertyChanged("account_specific_template__v");
            }
        }

        private bool _agreement;

        public bool agreement__v
        {
            get
            {
                return _agreement;
            }

            set
            {
                _agreement = value;
                RaisePropertyChanged("agreement__v");
            }
        }

        private bool _template;

        public bool template__v
        {
            get
            {
                return _template;
            }

            set
            {
                _template = value;
                RaisePropertyChanged("template__v");
            }
        }

        private string _templateName;

        public string template_name__v
        {
            get
            {
                return _templateName;
            }

            set
            {
                _templateName = value;
                RaisePropertyChanged("template_name__v");
            }
        }

        private bool _default;

        public bool default__v
        {
            get
            {
                return _default;
            }

            set
            {
                _default = value;
                RaisePropertyChanged("default__v");
            }
        }

        private string _description;

        public string description__v
        {
            get
            {
                return _description;
            }

            set
            {
                // From here on, setters compare first, so assigning the current value raises
                // nothing; string inequality compares content, not references.
                if (_description != value)
                {
                    _description = value;
                    RaisePropertyChanged("description__v");
                }
            }
        }

        private string _deviceType;

        public string device_type__v
        {
            get
            {
                return _deviceType;
            }

            set
            {
                if (_deviceType != value)
                {
                    _deviceType = value;
                    RaisePropertyChanged("device_type__v");
                }
            }
        }

        private string _disclaimer;

        public string disclaimer__v
        {
            get
            {
                return _disclaimer;
            }

            set
            {
                if (_disclaimer != value)
                {
                    _disclaimer = value;
                    RaisePropertyChanged("disclaimer__v");
                }
            }
        }

        private bool _batch;

        public bool batch__v
        {
            get
            {
                return _batch;
            }

            set
            {
                if (_batch != value)
                {
                    _batch = value;
                    RaisePropertyChanged("batch__v");
                }
            }
        }

        private DateTime? _endDate;

        public DateTime? end_date__v
        {
            get
            {
                return _endDate;
            }

            set
            {
                // Comparing nullable dates treats two nulls as equal and null against a date as a
                // change.
                if (_endDate != value)
                {
                    _endDate = value;
                    RaisePropertyChanged("end_date__v");
                }
            }
        }

        private bool _expired;

        public bool expired__v
        {
            get
            {
                return _expired;
            }

            set
            {
                if (_expired != value)
                {
                    _expired = value;
                    RaisePropertyChanged("expired__v");
                }
            }
        }

        private string _externalId;

        public string external_id__v
        {
            get
            {
                return _externalId;
            }

            set
            {
                if (_externalId != value)
                {
                    _externalId = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        private DateTime? _lastBatchTime;

        public DateTime? last_batch_datetime__v
        {
            get
            {
                return _lastBatchTime;
            }

            set
            {
                if (_lastBatchTime != value)
                {
                    _lastBatchTime = value;
                    RaisePropertyChanged("last_batch_datetime__v");
                }
            }
        }

        private bool _lock;

        public bool lock__v
        {
            get
            {
                return _lock;
            }

            set
            {
                if (_lock != value)
                {
                    _lock = value;
                    RaisePropertyChanged("lock__v");
                }
            }
        }

        private bool _overrideLock;

        public bool override_lock__v
        {
            get
            {
                return _overrideLock;
            }

            set
            {
                if (_overrideLock != value)
                {
                    _overrideLock = value;
                    RaisePropertyChanged("override_lock__v");
                }
            }
        }

        private bool _productBound;

        public bool product_bound__v
        {
            get
            {
                return _productBound;
            }

            set
            {
                if (_productBound != value)
                {
                    _productBound = value;
                    RaisePropertyChanged("product_bound__v");
                }
            }
        }

        private DateTime? _startDate;

        public DateTime? start_date__v
        {
            get
            {
                return _startDate;
            }

            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    RaisePropertyChanged("start_date__v");
                }
            }
        }

        private string _status;

        public string contract_status__v
        {
            get
            {
                return _status;
            }

            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged("contract_status__v");
                }
            }
        }

        /// <summary>
        /// Starts empty rather than null so the getter returns a usable string before any
        /// assignment.
        /// </summary>
        private string _wholesaler = string.Empty;

        public string wholesaler__v
        {
            get
            {
                return _wholesaler;
            }

            set
            {
                // Null is turned into an empty string before comparing, so the getter never
                // returns null, and assigning null to an already empty value raises no
                // notification.
                if (value == null)
                {
                    value = string.Empty;
                }

                if (_wholesaler != value)
                {
                    _wholesaler = value;
                    RaisePropertyChanged("wholesaler__v");
                }
            }
        }

        private string _language = string.Empty;

        public string language__v
        {
            get
            {
                return _language;
            }

            set
            {
                // Unlike the wholesaler setter, null is stored as given here, so this property can
                // become null despite its empty starting value.
                if (_language != value)
                {
                    _language = value;
                    RaisePropertyChanged("language__v");
                }
            }
        }

        private string _emCatalog = string.Empty;

        public string em_catalog__v
        {
            get
            {
                return _emCatalog;
            }

            set
            {
                if (_emCatalog != value)
                {
                    _emCatalog = value;
                    RaisePropertyChanged("em_catalog__v");
                }
            }
        }

        private string _emTier = string.Empty;

        public string em_tier__v
        {
            get
            {
                return _emTier;
            }

            set
            {
                if (_emTier != value)
                {
                    _emTier = value;
                    RaisePropertyChanged("em_tier__v");
                }
            }
        }

        private ISet<string> _contractProductIds;

        /// <summary>
        /// The set is built on first read and then reused; it is never rebuilt here, so lines added
        /// or changed after the first read are not reflected.
        /// </summary>
        public ISet<string> ContractProductIds
        {
            get
            {
                InitContractProductIds();
                return _contractProductIds;
            }
        }

        private string _invMonType;

        public string inventory_monitoring_type__v
        {
            get
            {
                return _invMonType;
            }

            set
            {
                if (_invMonType != value)
                {
                    _invMonType = value;
                    RaisePropertyChanged("inventory_monitoring_type__v");
                }
            }
        }

        private string _call_objective__v = string.Empty;

        public string call_objective__v
        {
            get
            {
                return _call_objective__v;
            }

            set
            {
                if (_call_objective__v != value)
                {
                    _call_objective__v = value;
                    RaisePropertyChanged("call_objective__v");
                }
            }
        }

        #endregion

        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                // The status is added to the base exclusions, so a cloned contract does not copy a
                // signed or submitted status from its source.
                var fieldsSet = base.FieldsToNotClone;
                fieldsSet.Add("contract_status__v");
                return fieldsSet;
            }
        }

        public int CompareTo(MContract other)
        {
            // Order depends only on the name comparison in SObject; other fields play no part.
            return SObject.CompareByName(this, other);
        }

        private void InitContractProductIds()
        {
            // A null field means the set has not been built yet; once built, even an empty set
            // counts as initialized.
            if (_contractProductIds == null)
            {
                _contractProductIds = new HashSet<string>();
                // Each child must be an MContractLine, because for any other type the as-cast
                // yields null and reading product__v throws; duplicate products across lines
                // collapse into one entry.
                var lines = GetChild("contract_lines__vr");
                foreach (SObject line in lines)
                {
                    _contractProductIds.Add((line as MContractLine).product__v);
                }
            }
        }

        /// <summary>
        /// Returns true only when the contract is editable, is an agreement and has status saved or
        /// rejected. Example: lock off, status rejected, agreement on and the base check passing
        /// gives true; status submitted fails isLocked inside IsEditable and gives false.
        /// </summary>
        public bool CanSignTemplateAgreement()
        {
            if (IsEditable())
            {
                if (agreement__v)
                {
                    if (contract_status__v == "saved__v" ||
                        contract_status__v == "rejected__v")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Locked when the lock flag is set or the status is submitted or voided; override_lock__v
        /// is not consulted, and a signed contract is not counted as locked here.
        /// </summary>
        public bool isLocked()
        {
            return lock__v ||
                contract_status__v == "submitted__v" ||
                contract_status__v == "voided__v";
        }

        /// <summary>
        /// Checks run in order: locked, not an agreement, signed; only a contract passing all three
        /// reaches the base check. Example: agreement__v false returns false whatever the base
        /// would say.
        /// </summary>
        public override bool IsEditable()
        {
            if (isLocked())
            {
                return false;
            }

            if (!agreement__v)
            {
                return false;
            }

            if (contract_status__v == "signed__v")
            {
                return false;
            }

            return base.IsEditable();
        }

        public override string ToString()
        {
            return name__v;
        }
    }
}
