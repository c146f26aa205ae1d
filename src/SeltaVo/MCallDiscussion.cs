/*
 * Holds one discussion record of a call under the object name call2_discussion__v, as a set of
 * properties whose setters report changes through the base class's RaisePropertyChanged. Most
 * setters raise the notification only when the new value differs from the stored one. Getters
 * differ in how they treat null: some turn a null backing field into an empty string, while others
 * return null. ProductKey reads and writes the product and detail group together through
 * MProduct's key format. The overrides report every instance as neither deleteable nor editable.
 */
using System;
using System.Runtime.Serialization;


namespace SeltaVo
{
    namespace Model
    {
        [DataContract]
		public class MCallDiscussion : SObject
        {
            /// <summary>
            /// Backing fields all start null, so the properties whose getters map null to an empty
            /// string read as empty on a new instance, and the rest read as null.
            /// </summary>
            private string _accountTactic = null; // fks
            private string _account = null;
            private string _attendeeType = null;
            private string _call2 = null;
            private DateTime? _callDate = null;
            private string _detailGroup = null;
            private string _discussion_topics__c = null;
            private string _presentation__c = null;
            private string _prdStrategy = null;
            private string _prdTactic = null;
            private string _product = null;
            private string _product_map__v = null;
            private string _medicalEvent = null; // fk

            /// <summary>
            /// Sets the object name on the base class, which every discussion carries; DeepCopy's
            /// memberwise copy carries the same name over.
            /// </summary>
            public MCallDiscussion()
            {
                SObjName = "call2_discussion__v";
            }

            /// <summary>
            /// Produces a copy through the ref parameter, so the caller's variable points at the
            /// copy afterwards, whatever it held on entry.
            /// </summary>
            public override void DeepCopy(ref SObject clone)
            {
                if (clone == null)
                {
                    clone = new MCallDiscussion();
                }

                // MemberwiseClone copies every field declared here, including string references
                // and the nullable date, into a fresh instance that replaces whatever clone held.
                clone = MemberwiseClone() as MCallDiscussion;
                // The base class then continues on the new copy, after the fields of this class
                // are already in place.
                base.DeepCopy(ref clone);
            }

            public string account_tactic__v
            {
                get
                {
                    // A null field reads as an empty string, so callers never get null here;
                    // setting null still stores null, and the getter keeps returning an empty
                    // string.
                    if (_accountTactic == null)
                        return string.Empty;
                    return _accountTactic;
                }
                set
                {
                    // String != compares by value, so assigning an equal string raises no
                    // notification.
                    if (_accountTactic != value)
                    {
                        _accountTactic = value;
                        RaisePropertyChanged("account_tactic__v");
                    }
                }
            }
            /// <summary>
            /// Account that presentation took place with
            /// Foreign key to account__v
            /// </summary>
            public string account__v
            {
                get
                {
                    // Unlike account_tactic__v, this getter returns null when nothing has been
                    // set.
                    return _account;
                }
                set
                {
                    if (_account != value)
                    {
                        _account = value;
                        RaisePropertyChanged("account__v");
                    }
                }
            }

            /// <summary>
            /// Type of attendee for presentation
            /// </summary>
            public string attendee_type__v
            {
                get
                {
                    return _attendeeType;
                }
                set
                {
                    if (_attendeeType != value)
                    {
                        _attendeeType = value;
                        RaisePropertyChanged("attendee_type__v");
                    }
                }
            }

            /// <summary>
            /// Foreign key to call.
            /// The call that this presentation belongs to.
            /// </summary>
            public string call2__v
            {
                get
                {
                    return _call2;
                }
                set
                {
                    if (_call2 != value)
                    {
                        _call2 = value;
                        RaisePropertyChanged("call2__v");
                    }
                }
            }

            /// <summary>
            /// The date the call took place.  De-normalized from call
            /// For display sorting and filtering purposes
            /// </summary> 
            public DateTime? call_date__v
            {
                get
                {
                    return _callDate;
                }
                set
                {
                    // Nullable DateTime comparison: null to a date, or a date to null, counts as a
                    // change, while two equal dates do not and raise nothing.
                    if (_callDate != value)
                    {
                        _callDate = value ;
                        RaisePropertyChanged("call_date__v");
                    }
                }
            }

            /// <summary>
            /// Detail required field for product detail approval
            /// </summary>
            public string detail_group__v
            {
                get
                {
                    return _detailGroup;
                }
                set
                {
                    if (_detailGroup != value)
                    {
                        _detailGroup = value;
                        RaisePropertyChanged("detail_group__v");
                    }
                }
            }

            public string discussion_topics__c
            {
                get
                {
                    // Same null-to-empty rule as account_tactic__v, so bindings never receive null
                    // for the topics.
                    if (_discussion_topics__c == null)
                        return string.Empty;
                    return _discussion_topics__c;
                }
                set
                {
                    if (_discussion_topics__c != value)
                    {
                        _discussion_topics__c = value;
                        RaisePropertyChanged("discussion_topics__c");
                    }
                }
            }

            public string presentation__c
            {
                get
                {
                    // Returns null when unset; no empty-string mapping here.
                    return _presentation__c;
                }
                set
                {
                    if (_presentation__c != value)
                    {
                        _presentation__c = value;
                        RaisePropertyChanged("presentation__c");
                    }
                }
            }

            public string product_strategy__v
            {
                get
                {
                    if (_prdStrategy == null)
                        return string.Empty;
                    return _prdStrategy;
                }
                set
                {
                    if (_prdStrategy != value)
                    {
                        _prdStrategy = value;
                    }
                    RaisePropertyChanged("product_strategy__v");
                }
            }

            public string product_tactic__v
            {
                get
                {
                    if (_prdTactic == null)
                        return string.Empty;
                    return _prdTactic;
                }
                set
                {
                    if (_prdTactic != value)
                    {
                        _prdTactic = value;
                    }
                    RaisePropertyChanged("product_tactic__v");
                }
            }

            /// <summary>
            /// Source of the product name.  Foreign key to Product
            /// The thing that is being represented by the presentation 
            /// (product, CLM). 
            /// </summary>
            public string product__v
            {
                get
                {
                    // Because null maps to an empty string here, ProductKey's getter passes an
                    // empty string rather than null to MProduct.ToProductKey when no product is
                    // set.
                    if (_product == null)
                        return string.Empty;
                    return _product;
                }
                set
                {
                    if (_product != value)
                    {
                        _product = value;
                        RaisePropertyChanged("product__v");
                    }
                }
            }

            /// <summary>
            /// What zip file to open for this presentation
            /// </summary>
            public string product_map__v
            {
                get {                    
                    // Same null-to-empty rule as the other getters, written with the
                    // null-coalescing operator.
                    return _product_map__v ?? string.Empty;
                }
                set
                {
                    if (_product_map__v != value)
                    {
                        _product_map__v = value;
                        RaisePropertyChanged("product_map__v");
                    }
                }
            }
        
            /// <summary>
            /// Foreign key to medical_event__v
            /// </summary>
            public string medical_event__v
            {
                get
                {
                    return _medicalEvent;
                }
                set
                {
                    if (_medicalEvent != value)
                    {
                        _medicalEvent = value;
                        RaisePropertyChanged("medical_event__v");
                    }
                }
            }

            public string ProductKey
            {
                // Builds the key from product and detail group through MProduct; detail_group__v
                // can still be null here, while product__v never is.
                get { return MProduct.ToProductKey(this.product__v, this.detail_group__v); }
                set {
                    // A null key leaves both fields untouched; an empty string splits into one
                    // empty part and so clears the group and sets an empty product.
                    if (value != null) {
                        // Example: a key made of a group, the separator and a product splits into
                        // two parts and sets the group from the first part and the product from
                        // the second.
                        var parts = value.Split(MProduct.KeySeparator, StringSplitOptions.None);
                        if (parts.Length == 2) {
                            this.detail_group__v = parts[0];
                            this.product__v = parts[1];
                        } else {
                            // Any count other than two clears the group and keeps only the first
                            // part as product: a key without the separator becomes the product
                            // whole, and extra parts after the first are dropped.
                            this.detail_group__v = null;
                            this.product__v = parts[0];
                        }
                    }
                }
            }

            /// <summary>
            /// REFERENCE ENTITY ID - foreign key to account__v, product__v, or medical_event__v.
            /// WARNING: This field is only available on Vault Platforms
            /// The record that is about to discuss on the call 
            /// </summary>
            public string entity_reference_id__v { get; set; }

            /// <summary>
            /// Returns false whatever the field values, so every discussion reports that it cannot
            /// be deleted.
            /// </summary>
            public override bool IsDeleteable()
            {
                return false;
            }
        
            /// <summary>
            /// Likewise returns false for every instance, independent of its data.
            /// </summary>
            public override bool IsEditable()
            {
                return false;
            }

        }
    }
}
