/*
 * Represents an inventory monitoring record, object name inventory_monitoring__v, tied to an
 * account, call, contract and order, with dates, notes, a lock flag and a status. The lock flag
 * and the status decide whether the record may be edited or deleted. Cloning drops the status, the
 * datetime, the call and the related order, so a copy starts without them. A static, lazily built
 * map pairs each field on this object whose name starts with zvod_C_ with its source field on
 * contract__v, found through the metadata provider, and caches it until Clear resets it.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace SeltaVo.Model
{
    public class MInventoryMonitoring: SObject
    {
        // The object's API name, which nameof(...) of this member also gives.
        public const string inventory_monitoring__v = "inventory_monitoring__v";
        public const string kObjectName = inventory_monitoring__v;

        public MInventoryMonitoring() : base()
        {
            this.SObjName = "inventory_monitoring__v";
        }

        #region ZVOD Fields

        private string _account;

        public string account__v
        {
            get { return _account; }
            set
            {
                if (_account != value)
                {
                    _account = value;
                    RaisePropertyChanged("account__v");
                }
            }
        }

        private string _call2;

        public string call2__v
        {
            get { return _call2; }
            set
            {
                if (_call2 != value)
                {
                    _call2 = value;
                    RaisePropertyChanged("call2__v");
                }
            }
        }

        private string _contract;

        public string contract__v
        {
            get { return _contract; }
            set
            {
                if (_contract != value)
                {
                    _contract = value;
                    RaisePropertyChanged("contract__v");
                }
            }
        }

        private DateTime? _datetime;

        public DateTime? datetime__v
        {
            get { return _datetime; }
            set
            {
                if (_datetime != value)
                {
                    _datetime = value;
                    RaisePropertyChanged("datetime__v");
                }
            }
        }
        private DateTime? _invMonDate;

        public DateTime? inventory_monitoring_date__v
        {
            get { return _invMonDate; }
            set
            {
                if (_invMonDate != value)
                {
                    _invMonDate = value;
                    RaisePropertyChanged("inventory_monitoring_date__v");
                }
            }
        }

        /// <summary>
        /// Unlike the other fields this is an auto-property with no change notification; it is
        /// listed in RequiredFields.
        /// </summary>
        public string entity_reference_id__v { get; set; }

        private bool _lock;

        public bool lock__v
        {
            get { return _lock; }
            set
            {
                if (_lock != value)
                {
                    _lock = value;
                    RaisePropertyChanged("lock__v");
                }
            }
        }

        private string _notes;

        public string notes__v
        {
            get { return _notes; }
            set
            {
                if (_notes != value)
                {
                    _notes = value;
                    RaisePropertyChanged("notes__v");
                }
            }
        }

        private string _status;

        public string inventory_monitoring_status__v
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged("inventory_monitoring_status__v");
                }
            }
        }

        private string _account_name__v;

        public string account_name__v
        {
            get { return _account_name__v; }
            set
            {
                if (_account_name__v != value)
                {
                    _account_name__v = value;
                    RaisePropertyChanged("account_name__v");
                }
            }
            
        }

        private string _assortment__v;

        public string assortment__v
        {
            get { return _assortment__v; }
            set
            {
                if (_assortment__v != value)
                {
                    _assortment__v = value;
                    RaisePropertyChanged("assortment__v");
                }
            }
        }

        private string _related_order__v;

        public string related_order__v
        {
            get { return _related_order__v; }
            set
            {
                if (_related_order__v != value)
                {
                    _related_order__v = value;
                    RaisePropertyChanged("related_order__v");
                }
            }
        }

        /// <summary>
        /// Adds the status to the base exclusions so a clone does not copy the source's status;
        /// InitializeClonedObject clears further fields.
        /// </summary>
        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                HashSet<string> fieldsToNotClone = base.FieldsToNotClone;
                fieldsToNotClone.Add("inventory_monitoring_status__v");
                return fieldsToNotClone;
            }
        }

        public override bool IsDeleteable()
        {
            // Deletable only while unlocked and with status exactly saved__v; a null status, or
            // any other status, blocks deletion.
            return (!this.lock__v && this.inventory_monitoring_status__v == "saved__v");
        }

        /// <summary>
        /// Editable while unlocked unless the status is submitted__v or voided__v. A null status
        /// counts as editable, so a record with no status can be edited but, per IsDeleteable, not
        /// deleted.
        /// </summary>
        public override bool IsEditable()
        {
            return (!this.lock__v &&
                    this.inventory_monitoring_status__v != "submitted__v" &&
                    this.inventory_monitoring_status__v != "voided__v");
        }

        public override void InitializeClonedObject()
        {
            // Base initialization runs first, and then the datetime, call and related order are
            // cleared so the copy is not tied to the source's call or order.
            base.InitializeClonedObject();
            datetime__v = null;
            call2__v = null;
            related_order__v = null;
        }

        /// <summary>
        /// Null means the map is not built yet: initZvodCopyFields fills it once and Clear sets it
        /// back to null. It is static, so all instances share one map.
        /// </summary>
        static Dictionary<string, string> _zvodContractFields;

        public const string ZVOD_C = "zvod_C_";

        /// <summary>
        /// Returns the metadata fields on the entity ("contract__v" object) that the current IMSO needs to pull data from,
        /// represented as a Dictionary. The key is the IMSO field that will receive the value, the value is the
        /// entity field that will provide the data.
        /// Only fields whose name starts with "zvod_C_" are considered; the prefix is removed before
        /// looking up the matching source field.
        /// </summary>
        public static Dictionary<string, string> GetZvodContractFields()
        {
            initZvodCopyFields();
            return _zvodContractFields;
        }

        private static void initZvodCopyFields()
        {
            // Once built, even if empty, the map is returned as it is and the metadata is not read
            // again until Clear.
            if (_zvodContractFields != null) return;

            IMetadataProvider metadataProvider = GetMetadataProvider();

            // The dictionary is created before the contract metadata check, so when contract__v
            // has no metadata an empty map is cached and returned until Clear is called.
            _zvodContractFields = new Dictionary<string, string>();

            // Fill in _zvodContractFields with values for zvod_C_ -> contract field mapping
            var contractMetadata = metadataProvider.GetDescribeObjectResult("contract__v");
            if (contractMetadata == null) return;

            var fields = metadataProvider.GetDescribeObjectResult("inventory_monitoring__v").Fields;
            foreach (var field in fields)
            {
                // Example: a field zvod_C_region__c is kept and region__c is passed to the
                // contract metadata as the name to match; fields without the prefix are skipped.
                if (!field.Name.StartsWith(ZVOD_C)) continue;

                // Strip the zvod_C_ from the name.
                string customFieldName = field.Name.Substring(ZVOD_C.Length);
                var match = contractMetadata.GetZvodSourceField(field, customFieldName);
                if (match != null)
                {
                    // The key is this object's full field name with its prefix, and the value is
                    // the matched contract field name; Dictionary.Add throws if the same key comes
                    // twice.
                    _zvodContractFields.Add(field.Name, match.Name);
                }
            }
        }

        /// <summary>
        /// Drops the cached map so that the next GetZvodContractFields call rebuilds it from the
        /// current metadata.
        /// </summary>
        public static void Clear()
        {
            _zvodContractFields = null;
        }
        #endregion
        /// <summary>
        /// A fixed set of eleven field names, including id, the name, the mobile id and the entity
        /// reference id; as a set it holds each name at most once.
        /// </summary>
        public static readonly ISet<string> RequiredFields = new HashSet<string>()
        {
            "id",
            "name__v",
            "mobile_id__v",
            "inventory_monitoring_date__v",
            "account__v",
            "entity_reference_id__v",
            "datetime__v",
            "call2__v",
            "account_name__v",
            "inventory_monitoring_status__v",
            "assortment__v"
        };
    }
}
