/*
 * Models a call objective and its recurring structure. A recurring parent has recurring__v set and
 * no parent_objective__v, while each child points back to its parent and is not itself recurring.
 * GetRecurringChildren queries stored objectives under that parent, GetLastCompletedChild picks
 * the newest completed one, and CreateRecurringChild clones a parent into a fresh child with a new
 * id. Editability combines object metadata, the IsLocked flag and a cached CalcEditable value.
 * Setters that affect computed flags announce those flags again.
 */
using System.Linq;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using System;
using System.Runtime.Serialization;
using SeltaVo.Repository;
using System.Collections.Generic;
using SQLite;

namespace SeltaVo.Model
{
    /// <summary>
    /// DataContract marks the class for data-contract serialization, and no member here carries
    /// DataMember.
    /// </summary>
    [DataContract]
    public class MCallObjective : SObject, ISharingObject
    {
        public MCallObjective()
        {
            this.SObjName = "call_objective__v";
        }

        private DateTime? _from_date__v;

        public DateTime? from_date__v
        {
            get
            {
                return this._from_date__v;
            }

            set
            {
                SetProperty(ref _from_date__v, value);
            }
        }

        private DateTime? _to_date__v;

        public DateTime? to_date__v
        {
            get
            {
                return this._to_date__v;
            }

            set
            {
                SetProperty(ref _to_date__v, value);
            }
        }

        private bool _completed_flag__v;

        public bool completed_flag__v
        {
            get
            {
                return this._completed_flag__v;
            }

            set
            {
                SetProperty(ref _completed_flag__v, value);
            }
        }

        private string _call2__v;

        public string call2__v
        {
            get
            {
                return this._call2__v;
            }

            set
            {
                // HasAssociation is computed from call2__v, so it is announced again whenever
                // SetProperty reports a change.
                if (this.SetProperty(ref this._call2__v, value))
                {
                    this.RaisePropertyChanged("HasAssociation");
                }
            }
        }

        private string _account__v;

        public string account__v
        {
            get
            {
                return this._account__v;
            }

            set
            {
                SetProperty(ref _account__v, value);
            }
        }

        private string _product__c;

        public string product__v
        {
            get
            {
                return this._product__c;
            }

            set
            {
                SetProperty(ref this._product__c, value);
            }
        }

        private string _title__c;

        public string title__v
        {
            get
            {
                return this._title__c;
            }

            set
            {
                SetProperty(ref _title__c, value);
            }
        }

        private string _suggestion_reason__c;

        public string suggestion_reason__v
        {
            get
            {
                return this._suggestion_reason__c;
            }

            set
            {
                SetProperty(ref _suggestion_reason__c, value);
            }
        }

        private string _suggestion__c;

        public string suggestion__v
        {
            get
            {
                return this._suggestion__c;
            }

            set
            {
                SetProperty(ref _suggestion__c, value);
            }
        }

        private bool _isLocked = false;
        /// <summary>
        /// When set, IsLocked makes IsEditable return false regardless of metadata.
        /// </summary>
        public bool IsLocked
        {
            get { return this._isLocked; }
            set { SetProperty(ref _isLocked, value); }
        }

        public string _displayOrder;

        public string display_order__v
        {
            get => _displayOrder;
            set 
            {
                SetProperty(ref _displayOrder, value);
            }
        }

        /// <summary>
        /// Puts the display_order__v label fetched from metadata and a colon in front of the raw
        /// value, giving "&lt;label&gt;: 3" for an order of 3. A null order leaves just the label
        /// and the colon.
        /// </summary>
        public string DisplayOrderDisplayString => $"{MetadataProvider.GetObjectFieldLabel("display_order__v", "call_objective__v", "Display Order")}: " + display_order__v;

        private string _contract_partner__c;

        public string contract_partner__v
        {
            get
            {
                return this._contract_partner__c;
            }

            set
            {
                SetProperty(ref this._contract_partner__c, value);
            }
        }


        private string _contract__c;

        public string contract__v
        {
            get
            {
                return this._contract__c;
            }

            set
            {
                SetProperty(ref this._contract__c, value);
            }
        }


        private string _clm_messaging__c;

        public string clm_messaging__v
        {
            get
            {
                return this._clm_messaging__c;
            }

            set
            {
                SetProperty(ref this._clm_messaging__c, value);
            }
        }

        private string _parent_objective__c;
        public string parent_objective__v
        {
            get
            {
                return this._parent_objective__c;
            }
            set
            {
                // Both recurrence flags read parent_objective__v and recurring__v, so a change to
                // either one announces both again.
                if (this.SetProperty(ref this._parent_objective__c, value))
                {
                    this.RaisePropertyChanged("IsRecurringParent");
                    this.RaisePropertyChanged("IsRecurringChild");
                }
            }
        }

        private string _clm_presentation__c;

        public string clm_presentation__v
        {
            get
            {
                return this._clm_presentation__c;
            }

            set
            {
                SetProperty(ref this._clm_presentation__c, value);
            }
        }

        private string _account_tactic__c;

        public string account_tactic__v
        {
            get
            {
                return this._account_tactic__c;
            }

            set
            {
                SetProperty(ref this._account_tactic__c, value);
            }
        }


        private bool _recurring__c;

        public bool recurring__v
        {
            get
            {
                return this._recurring__c;
            }

            set
            {
                if (this.SetProperty(ref this._recurring__c, value))
                {
                    this.RaisePropertyChanged("IsRecurringParent");
                    this.RaisePropertyChanged("IsRecurringChild");
                }
            }
        }

        private bool _on_by_default__c;

        public bool on_by_default__v
        {
            get
            {
                return this._on_by_default__c;
            }

            set
            {
                SetProperty(ref this._on_by_default__c, value);
            }
        }

        public bool is_template__v { get; set; }

        private bool _one_click_completion__c;
        public bool one_click_completion__v
        {
            get
            {
                return this._one_click_completion__c;
            }

            set
            {
                SetProperty(ref this._one_click_completion__c, value);
            }
        }


        private DateTime? _date__v;
        
        public DateTime? date__v
        {
            get
            {
                return this._date__v;
            }

            set
            {
                SetProperty(ref this._date__v, value);
            }
        }

        public bool HasAssociation
        {
            get
            {
                return !string.IsNullOrEmpty(this.call2__v);
            }
        }

        public bool IsRecurringParent
        {
            get
            {
                return this.recurring__v && string.IsNullOrEmpty(this.parent_objective__v);
            }
        }

        /// <summary>
        /// An objective with recurring__v set and a parent, or with neither, is neither parent nor
        /// child. For such an objective GetRecurringChildren returns an empty list and
        /// CreateRecurringChild returns null.
        /// </summary>
        public bool IsRecurringChild
        {
            get
            {
                return !this.recurring__v && !string.IsNullOrEmpty(this.parent_objective__v);
            }
        }

        private bool? _calcEditable;
        public bool CalcEditable
        {
            get
            {
                // Filled with true on the first read and reused after that, so CalcEditable
                // returns true.
                if (!this._calcEditable.HasValue)
                {
                    this._calcEditable = true;
                }
                return this._calcEditable.Value;
            }
        }

        public override bool IsEditable()
        {
            // The checks run in order: the object type must be described and editable in metadata,
            // then the record must not be locked, and only then does CalcEditable decide.
            var describe = this.MetadataProvider.GetDescribeObjectResult("call_objective__v");
            if (describe == null || !describe.Editable)
            {
                return false;
            }
            if (this.IsLocked)
            {
                return false;
            }
            return this.CalcEditable;
        }
        
        public MCallObjective GetLastCompletedChild()
        {
            // Only completed children with a date count. They are sorted newest first, so the
            // first entry is the most recent completion, and null comes back when none qualify.
            var recurringChildren = this.GetRecurringChildren().Where(x => x.completed_flag__v && x.date__v.HasValue).OrderByDescending(y => y.date__v.Value).ToList();
            if (recurringChildren.Count > 0)
            {
                return recurringChildren[0];
            }
            return null;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubling each single quote keeps the id inside its single-quoted SQL literal, so
            // O'Neil becomes O''Neil. Null passes through as null.
            return value?.Replace("'", "''");
        }

        public List<MCallObjective> GetRecurringChildren()
        {
            // The clause from TemplateExclusionQuery is appended verbatim to the end of either
            // query.
            var templateExclusion = SeltaVo.Metadata.TemplateExclusionQuery.AndNotTemplateClause("call_objective__v");
            if (this.IsRecurringParent)
            {
                // A parent looks up objectives whose parent_objective__v is its own id, skipping
                // deleted rows and rows without an account.
                var query = $"IsDeleted = 'false' AND parent_objective__v = '{EscapeSqlLiteral(this.id)}' AND account__v IS NOT NULL AND account__v != ''{templateExclusion}";

                return DataServiceUtils.GetObjectsByQuery("call_objective__v", query).Cast<MCallObjective>().ToList();
            }
            else if (this.IsRecurringChild)
            {
                // A child looks up by its parent's id instead, so the result is every matching
                // child of that parent, which can include this one.
                var query = $"IsDeleted = 'false' AND parent_objective__v = '{EscapeSqlLiteral(this.parent_objective__v)}' AND account__v IS NOT NULL AND account__v != ''{templateExclusion}";

                return DataServiceUtils.GetObjectsByQuery("call_objective__v", query).Cast<MCallObjective>().ToList();
            }
            else
            {
                return new List<MCallObjective>();
            }
        }

        public MCallObjective CreateRecurringChild()
        {
            // Only a recurring parent can produce a child. Any other objective gets null.
            if (!this.IsRecurringParent)
            {
                return null;
            }
            // MemberwiseClone makes a shallow copy, so References, Children and CustomFields would
            // otherwise be the very same collections as the parent's. Each one is replaced with a
            // new collection before the child is changed.
            var callObj = this.MemberwiseClone() as SObject;
            callObj.References = new Dictionary<string, SObject>();
            callObj.Children = new Dictionary<string, List<SObject>>();
            callObj.CustomFields = new Tortenex.CrmDesktop.Universal.ObservableDictionary<string, object>();
            // Entries are copied one by one, so adding or removing a custom field on the child
            // leaves the parent's dictionary untouched. The stored values themselves are shared.
            foreach (var pair in this.CustomFields)
            {
                callObj.CustomFields[pair.Key] = pair.Value;
            }
            callObj.Cleanup();
            MCallObjective childObj = callObj as MCallObjective;
            // Linking to the parent and clearing recurring__v turns the clone into a recurring
            // child. The date, completion, mobile id and call link are reset so it starts as an
            // open objective with no call.
            childObj.parent_objective__v = this.id;
            childObj.recurring__v = false;
            childObj.date__v = null;
            childObj.Parent_Id = null;
            childObj.IsDeleted = false;
            childObj.completed_flag__v = false;
            childObj.mobile_id__v = String.Empty;
            childObj.call2__v = String.Empty;
            childObj.contract__v = this.contract__v;

            var fields = this.MetadataProvider.GetObjectFields("call_objective__v");

            // String fields flagged as external ids are blanked so the child does not carry the
            // parent's external identifiers.
            foreach (var field in fields)
            {
                if (field.ExternalId && field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.String)
                {
                    childObj.SetValue(field.Name, String.Empty);
                }
            }

            // A new id is assigned once the fields are reset, and then the owner is cleared.
            childObj.SetNewId();

            childObj.ownerid__v = "";

            return childObj;
        }

        private string _prerequisite__c;

        public string prerequisite__v
        {
            get
            {
                return this._prerequisite__c;
            }

            set
            {
                SetProperty(ref this._prerequisite__c, value);
            }
        }

        private bool _non_executable__c;

        public bool non_executable__v
        {
            get
            {
                return this._non_executable__c;
            }

            set
            {
                SetProperty(ref this._non_executable__c, value);
            }
        }

        /// <summary>
        /// Returns the end date once it has passed; otherwise the start date while it
        /// still lies ahead; otherwise null.
        /// </summary>
        public DateTime? GetAssignedObjectiveDateTime()
        {
            // The end-date test comes first, so a past end date wins even over a start date that
            // is still ahead. With a start date tomorrow and no end date, the start is returned.
            // When the current time falls inside the range, the result is null.
            DateTime currentDateTime = DateTime.Now;
            if (this.to_date__v != null && currentDateTime > this.to_date__v)
            {
                return this.to_date__v;
            }
            if (this.from_date__v != null && this.from_date__v > currentDateTime)
            {
                return this.from_date__v;
            }
            return null;
        }
    }
}
