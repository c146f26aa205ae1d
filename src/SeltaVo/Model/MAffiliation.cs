/*
 * Holds one affiliation__v record as bindable properties, each setter storing a value and raising
 * a change notification named after the property. Most setters notify only when the value differs,
 * but relationship_strength__v, therapeutic_area__v and the four to_account_* setters notify on
 * every assignment, even of an equal value. The constructor reads the influence__v field metadata
 * once, recording whether the field is read-only and which active picklist value is marked
 * default. The influence__v setter uses that state to replace a null or empty assignment with the
 * default, so PrepareDefaultInfluence has to run before any influence value is assigned.
 */
using System.Linq;

namespace SeltaVo.Model
{
    public class MAffiliation : SObject
    {
        /// <summary>
        /// True only when influence__v metadata was found and its Editable flag compared equal to
        /// false; it is written once, in PrepareDefaultInfluence, and stays false when metadata is
        /// missing, which turns off default substitution.
        /// </summary>
        private bool _influenceAccessableButReadOnly;

        private string _toAccount;
        private string _fromAccount;
        private string _toPerson;
        private string _fromPerson;
        private string _role;
        private string _influence;
        private string _relationship_Strength;
        private string _therapeutic_Area;
        private string _comments;
        private bool _isParentVod;
        private bool _isDisableTrigger;
        private bool _destroy__v;
        /// <summary>
        /// Starts empty and is replaced by the name of the first active picklist value flagged as
        /// default, so a read-only field with no flagged value turns null or empty input into an
        /// empty string.
        /// </summary>
        private string _defaultInfluence = string.Empty;
        private string _child_affiliation__v;
        private string _external_id__v;

        private string _to_account_name__v;

        private string _to_account_identifier__v;

        private string _to_account_record_type__v;

        /// <summary>
        /// Nullable, so an unset count stays null rather than zero.
        /// </summary>
        private int? _to_account_affiliation_count__v;

        public MAffiliation() : base()
        {
            this.SObjName = "affiliation__v";
            // Runs inside the constructor so the read-only flag and the default are in place
            // before any caller, including an object initializer, can assign influence__v.
            this.PrepareDefaultInfluence();
        }

        public string to_account__v
        {
            get { return this._toAccount; }
            set
            {
                if (this._toAccount != value)
                {
                    this._toAccount = value;
                    this.RaisePropertyChanged("to_account__v");
                }
            }
        }

        public string from_account__v
        {
            get { return this._fromAccount; }
            set
            {
                if (this._fromAccount != value)
                {
                    this._fromAccount = value;
                    this.RaisePropertyChanged("from_account__v");
                }
            }
        }

        public string to_person__v
        {
            get { return this._toPerson; }
            set
            {
                if (this._toPerson != value)
                {
                    this._toPerson = value;
                    this.RaisePropertyChanged("to_person__v");
                }
            }
        }

        public string from_person__v
        {
            get { return this._fromPerson; }
            set
            {
                if (this._fromPerson != value)
                {
                    this._fromPerson = value;
                    this.RaisePropertyChanged("from_person__v");
                }
            }
        }

        public string role__v
        {
            get { return this._role; }
            set
            {
                if (this._role != value)
                {
                    this._role = value;
                    this.RaisePropertyChanged("role__v");
                }
            }
        }

        /// <summary>
        /// Gets or sets the influence; falls back to the default influence when the field is read-only and the value is empty.
        /// </summary>
        public string influence__v
        {
            // Returns the stored value as is; a new instance reports null here until the setter
            // runs, because the default is applied only on assignment.
            get { return this._influence; }
            set
            {
                // Example: with the field read-only and a default entry named A, assigning null or
                // an empty string stores A, while assigning B stores B; with the field editable,
                // null and empty pass through unchanged.
                string valueOrDefault = this.MakeDefaultIfNecessary(value);
                // Compares after substitution, so assigning an empty string while the default is
                // already stored raises no notification.
                if (this._influence != valueOrDefault)
                {
                    this._influence = valueOrDefault;
                    this.RaisePropertyChanged("influence__v");
                }
            }
        }

        public string relationship_strength__v
        {
            get { return this._relationship_Strength; }
            set
            {
                // No equality check here, so reassigning the same strength still raises a change
                // notification.
                this._relationship_Strength = value;
                this.RaisePropertyChanged("relationship_strength__v");
            }
        }

        public string therapeutic_area__v
        {
            get { return this._therapeutic_Area; }
            set
            {
                this._therapeutic_Area = value;
                this.RaisePropertyChanged("therapeutic_area__v");
            }
        }
                
        public string comments__v
        {
            get {
                return this._comments;
            }
            set {
                if (this._comments != value)
                {
                    this._comments = value;
                    this.RaisePropertyChanged("comments__v");
                }
            }
        }

        public bool parent__v
        {
            get { return this._isParentVod; }
            set {
                if (this._isParentVod != value)
                {
                    this._isParentVod = value;
                    this.RaisePropertyChanged("parent__v");
                }
            }
        }

        public bool disable_trigger__v
        {
            get { return this._isDisableTrigger; }
            set {
                if (this._isDisableTrigger != value)
                {
                    this._isDisableTrigger = value;
                    this.RaisePropertyChanged("disable_trigger__v");
                }
            }
        }

        public bool destroy__v
        {
            get {
                return this._destroy__v;
            }
            set {
                if (this._destroy__v != value)
                {
                    this._destroy__v = value;
                    this.RaisePropertyChanged("destroy__v");
                }
            }
        }

        public string child_affiliation__v
        {
            get {
                return this._child_affiliation__v;
            }
            set {
                if (this._child_affiliation__v != value)
                {
                    this._child_affiliation__v = value;
                    this.RaisePropertyChanged("child_affiliation__v");
                }
            }
        }

        public string external_id__v
        {
            get {
                return this._external_id__v;
            }
            set {
                if (this._external_id__v != value)
                {
                    this._external_id__v = value;
                    this.RaisePropertyChanged("external_id__v");
                }
            }
        }

        public string to_account_name__v
        {
            get { return this._to_account_name__v; }
            set
            {
                // Like the other to_account_* setters, this notifies on every assignment without
                // comparing to the stored value.
                this._to_account_name__v = value;
                this.RaisePropertyChanged("to_account_name__v");
            }
        }

        public string to_account_identifier__v
        {
            get { return this._to_account_identifier__v; }
            set
            {
                this._to_account_identifier__v = value;
                this.RaisePropertyChanged("to_account_identifier__v");
            }
        }

        public string to_account_record_type__v
        {
            get { return this._to_account_record_type__v; }
            set
            {
                this._to_account_record_type__v = value;
                this.RaisePropertyChanged("to_account_record_type__v");
            }
        }

        public int? to_account_affiliation_count__v
        {
            get { return this._to_account_affiliation_count__v; }
            set
            {
                this._to_account_affiliation_count__v = value;
                this.RaisePropertyChanged("to_account_affiliation_count__v");
            }
        }

        private string MakeDefaultIfNecessary(string influence)
        {
            // Both conditions are needed: an editable field keeps empty values, and a read-only
            // field keeps any non-empty value even if it is not a picklist entry.
            if (this._influenceAccessableButReadOnly && string.IsNullOrEmpty(influence))
            {
                return this._defaultInfluence;
            }
            else
            {
                return influence;
            }
        }

        private void PrepareDefaultInfluence()
        {
            // Looks the field up by the literal names influence__v and affiliation__v, independent
            // of SObjName.
            var influenceField = MetadataProvider.GetObjectField("influence__v", "affiliation__v", true);
            // A null result leaves the read-only flag false and the default empty, so the setter
            // then never substitutes.
            if (influenceField != null)
            {
                this._influenceAccessableButReadOnly = (influenceField.Editable == false);
                // Skips the default search when the picklist is null or empty; the read-only flag
                // set above is still kept.
                if (influenceField.ActivePicklistValues != null && influenceField.ActivePicklistValues.Any())
                {
                    // If several entries are flagged default, the first in list order wins; if
                    // none is, the default stays empty.
                    var defaultPicklistValue = influenceField.ActivePicklistValues.FirstOrDefault(x => x.DefaultValue);
                    if (defaultPicklistValue != null)
                    {
                        // The null-coalescing guard keeps the default a non-null string even when
                        // the flagged entry has no name.
                        _defaultInfluence = defaultPicklistValue.Name ?? string.Empty;
                    }
                }
            }
        }
    }
}
