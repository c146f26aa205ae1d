/*
 * Holds one expense line of a call under the object name call2_expense__v, with setters that
 * compare old and new values and raise RaisePropertyChanged only on a change. After the base class
 * has initialised the instance from an argument dictionary, InitInstance fills in a missing entity
 * reference from the account, the person or the user, in that order. The overrides report every
 * expense as neither deleteable nor editable.
 */
using System;
using System.Collections.Generic;

namespace SeltaVo
{
    namespace Model
    {
        public class MCallExpense : SObject
        {
            private string _note = null;
            private decimal? _amount = null;
            private string _person = null;
            private string _account = null;
            /// <summary>
            /// _type and _attendeeType start as empty strings while the other string fields start
            /// null, so type__v and attendee_type__v read as empty on a new instance.
            /// </summary>
            private string _type = string.Empty;
            private string _user = null;
            private DateTime? _callDate = null;
            private string _call = null;
            private string _entityReferenceId = null;
			private string _attendeeType = string.Empty;

            public MCallExpense()
            {
                SObjName = "call2_expense__v";
            }

            public string note__v
            {
                get
                {
                    return _note;
                }
                set
                {
                    if (_note != value)
                    {
                        _note = value;
                        RaisePropertyChanged("note__v");
                    }
                }
            }

            public decimal? amount__v
            {
                get
                {
                    return _amount;
                }
                set
                {
                    // Nullable decimal comparison: null against a value counts as a change, and
                    // 1.0 against 1.00 compares equal, so it raises nothing.
                    if (_amount != value)
                    {
                        _amount = value;
                        RaisePropertyChanged("amount__v");
                    }
                }
            }

            public string person__v
            {
                get
                {
                    return _person;
                }
                set
                {
                    if (_person != value)
                    {
                        _person = value;
                        RaisePropertyChanged("person__v");
                    }
                }
            }

            public string account__v
            {
                get
                {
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

            public string type__v
            {
                get
                {
                    return _type;
                }
                set
                {
                    if (_type != value)
                    {
                        _type = value;
                        RaisePropertyChanged("type__v");
                    }
                }
            }


            public string user__v
            {
                get
                {
                    return _user;
                }
                set
                {
                    if (_user != value)
                    {
                        _user = value;
                        RaisePropertyChanged("user__v");
                    }
                }
            }

            public DateTime? call_date__v
            {
                get
                {
                    return _callDate;
                }
                set
                {
                    if (_callDate != value)
                    {
                        _callDate = value;
                        RaisePropertyChanged("call_date__v");
                    }
                }
            }

            public string call2__v
            {
                get
                {
                    return _call;
                }
                set
                {
                    if (_call != value)
                    {
                        _call = value;
                        RaisePropertyChanged("call2__v");
                    }
                }
            }

			/// <summary>
			/// REFERENCE ENTITY ID - foreign key to account__v or person__v
			/// </summary>
			public string entity_reference_id__v
			{
				get
				{
					return _entityReferenceId;
				}
				set
				{
					if (_entityReferenceId != value)
					{
						_entityReferenceId = value;
						RaisePropertyChanged("entity_reference_id__v");
					}
				}
			}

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
			/// Returns false for every instance, whatever its fields hold.
			/// </summary>
			public override bool IsDeleteable()
			{
				return false;
			}

			/// <summary>
			/// Returns false for every instance, like IsDeleteable.
			/// </summary>
			public override bool IsEditable()
			{
				return false;
			}

			/// <summary>
			/// Fills entity_reference_id__v only when the arguments left it null or empty, so the
			/// reference always points at the most specific party the record names.
			/// </summary>
			public override void InitInstance(Dictionary<string, Object> args)
			{
				// Base initialisation runs first so that the account, person and user values
				// checked below already come from args.
				base.InitInstance(args);
				// A reference that is already present is kept even if it differs from the account;
				// null and empty both count as absent.
				if (String.IsNullOrEmpty(this.entity_reference_id__v))
				{
					// Example: account empty, person P1 and user U1 set the reference to P1, while
					// a non-empty account would win over both.
					if (!String.IsNullOrEmpty(this.account__v))
					{
						this.entity_reference_id__v = this.account__v;
					}
					else if (!String.IsNullOrEmpty(this.person__v))
					{
						this.entity_reference_id__v = this.person__v;
					}
					else
					{
						// If account and person are both empty, the user is copied even when it is
						// null or empty itself, so the reference can remain empty.
						this.entity_reference_id__v = this.user__v;
					}
				}
			}
        }
    }
}
