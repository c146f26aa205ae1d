/*
 * Holds one documented interest record as string, date and nullable boolean fields on top of
 * SObject. Every setter passes its backing field by reference to the base SetProperty, together
 * with the field's API name, so all writes go through one base routine. IsEditable reads only the
 * status from the stored fields. It combines the status with two lookups from MetadataProvider:
 * update permission on the object and the editable flag of the expiration date field. Nothing in
 * this class reads the two expiration dates or the lock flags; they are only held here.
 */
using System;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Model
{
    /// <summary>
    /// Documented scientific interest record, stored under the object name
    /// "documented_interest__v".
    /// </summary>
    public class MDocumentedInterest : SObject
    {
        /// <summary>
        /// All backing fields start as null, so a new record has no status and IsEditable returns
        /// false for it until a status is assigned.
        /// </summary>
        private string _account;
        private string _scientificInterest;
        private string _documentedInterestText;
        private string _interestCategory;
        private DateTime? _calculatedExpirationDate;
        private DateTime? _expirationDate;
        private string _interactionReferenceId;
        private string _entityReferenceId;
        private bool? _unlock;
        private bool? _overrideLock;
        private bool? _verbalAcknowledgment;
        private string _documentedInterestStatus;

        public MDocumentedInterest()
        {
            // The object name is set here, before any field is assigned, and it is the same
            // literal that IsEditable passes to the permission and field lookups.
            this.SObjName = "documented_interest__v";
        }
        public string account__v
        {
            get
            {
                return this._account;
            }
            set
            {
                // The name passed to SetProperty equals the property name; when adding or renaming
                // a field, keep the string and the property name in step.
                base.SetProperty<string>(ref this._account, value, "account__v");
            }
        }



        public string scientific_interest__v
        {
            get
            {
                return this._scientificInterest;
            }
            set
            {
                base.SetProperty<string>(ref this._scientificInterest, value, "scientific_interest__v");
            }
        }

        public string documented_interest_text__v
        {
            get
            {
                return this._documentedInterestText;
            }
            set
            {
                base.SetProperty<string>(ref this._documentedInterestText, value, "documented_interest_text__v");
            }
        }

        public string interest_category__v
        {
            get
            {
                return this._interestCategory;
            }
            set
            {
                base.SetProperty<string>(ref this._interestCategory, value, "interest_category__v");
            }
        }

        /// <summary>
        /// Held next to expiration_date__v; the two are separate fields and neither setter touches
        /// the other.
        /// </summary>
        public DateTime? calculated_expiration_date__v
        {
            get
            {
                return this._calculatedExpirationDate;
            }
            set
            {
                base.SetProperty<DateTime?>(ref this._calculatedExpirationDate, value, "calculated_expiration_date__v");
            }
        }

        public DateTime? expiration_date__v
        {
            get
            {
                return this._expirationDate;
            }
            set
            {
                // IsEditable depends on the Editable flag in this field's metadata, never on the
                // date stored here.
                base.SetProperty<DateTime?>(ref this._expirationDate, value, "expiration_date__v");
            }
        }

        public string interaction_reference_id__v
        {
            get
            {
                return this._interactionReferenceId;
            }
            set
            {
                base.SetProperty<string>(ref this._interactionReferenceId, value, "interaction_reference_id__v");
            }
        }

        public string entity_reference_id__v
        {
            get
            {
                return this._entityReferenceId;
            }
            set
            {
                base.SetProperty<string>(ref this._entityReferenceId, value, "entity_reference_id__v");
            }
        }

        /// <summary>
        /// Nullable, so null (not set) stays distinct from false.
        /// </summary>
        public bool? unlock__v
        {
            get
            {
                return this._unlock;
            }
            set
            {
                base.SetProperty<bool?>(ref this._unlock, value, "unlock__v");
            }
        }

        public bool? override_lock__v
        {
            get
            {
                return this._overrideLock;
            }
            set
            {
                base.SetProperty<bool?>(ref this._overrideLock, value, "override_lock__v");
            }
        }

        public bool? verbal_acknowledgment__v
        {
            get
            {
                return this._verbalAcknowledgment;
            }
            set
            {
                base.SetProperty<bool?>(ref this._verbalAcknowledgment, value, "verbal_acknowledgment__v");
            }
        }

        public string documented_interest_status__v
        {
            get
            {
                return this._documentedInterestStatus;
            }
            set
            {
                // IsEditable compares this value with exactly "saved__v" and "submitted__v" using
                // ordinal, case-sensitive string equality, so any other spelling or case makes the
                // record read-only.
                base.SetProperty<string>(ref this._documentedInterestStatus, value, "documented_interest_status__v");
            }
        }


        /// <summary>
        /// Example: with update permission, status "submitted__v" and expiration date metadata
        /// marked Editable, the result is true. With the same status but the field missing from the
        /// metadata, the null-conditional yields null, ?? turns it into false, and the result is
        /// false.
        /// </summary>
        override public bool IsEditable()
        {
            // Without update permission on the object, no status makes the record editable.
            if (!MetadataProvider.CanUpdate("documented_interest__v", true))
            {
                return false;
            }

            // saved status should be editable
            if (this.documented_interest_status__v == "saved__v")
            {
                // Returning here means the expiration date field metadata is looked up only for
                // statuses other than "saved__v".
                return true;
            }

            // submitted state should be editable when expiration date is editable
            bool expirationDateEditable = MetadataProvider.GetObjectField("expiration_date__v", "documented_interest__v", true)?.Editable ?? false;
            // A submitted record is editable only while the expiration date field's metadata marks
            // it editable; a missing field description counts as not editable.
            if (this.documented_interest_status__v == "submitted__v" && expirationDateEditable)
            {
                return true;
            }

            // Any other status, including null, leaves the record read-only.
            return false;
        }
    }
}
