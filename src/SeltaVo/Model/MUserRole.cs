/*
 * Holds one user role record as plain fields for the shared SObject save logic, which files it
 * under the object name set in the constructor. Every field has a private backing store and a
 * setter that compares the old and new value and raises PropertyChanged only when they differ.
 * Three setters notify under storage-style names instead of their own property names. Nothing in
 * the class reads or derives one field from another, so the properties can be set in any order.
 */
using System;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Repository;

namespace SeltaVo.Model
{
    // Convert to persist using common save logic
    public class MUserRole : SObject
    {

        /// <summary>
        /// Holds a parent role's id as plain text. Nothing here checks that the role exists or that
        /// parents do not loop back.
        /// </summary>
        private string _ParentRoleId;
        /// <summary>
        /// Setters in this class raise PropertyChanged by hand, and only when the value differs.
        /// </summary>
        public string ParentRoleId
        {
            get { return _ParentRoleId; }
            set
            {
                // String != compares values ordinally, so setting the same text again, or null
                // over null, raises no notification, while "Abc" over "abc" does.
                if (_ParentRoleId != value)
                {
                    _ParentRoleId = value;
                    RaisePropertyChanged("ParentRoleId");
                }
            }
        }

        private string _RollupDescription;
        /// <summary>
        /// Free text with no length or content rules applied here.
        /// </summary>
        public string RollupDescription
        {
            get { return _RollupDescription; }
            set
            {
                if (_RollupDescription != value)
                {
                    _RollupDescription = value;
                    RaisePropertyChanged("RollupDescription");
                }
            }
        }

        /// <summary>
        /// Access settings are kept as raw strings, without validation or mapping to an enum.
        /// </summary>
        private string _OpportunityAccessForAccountOwner;
        public string OpportunityAccessForAccountOwner
        {
            get { return _OpportunityAccessForAccountOwner; }
            set
            {
                if (_OpportunityAccessForAccountOwner != value)
                {
                    _OpportunityAccessForAccountOwner = value;
                    RaisePropertyChanged("OpportunityAccessForAccountOwner");
                }
            }
        }

        /// <summary>
        /// Kept as the raw access string, like the other account-owner access fields.
        /// </summary>
        private string _CaseAccessForAccountOwner;
        public string CaseAccessForAccountOwner
        {
            get { return _CaseAccessForAccountOwner; }
            set
            {
                if (_CaseAccessForAccountOwner != value)
                {
                    _CaseAccessForAccountOwner = value;
                    RaisePropertyChanged("CaseAccessForAccountOwner");
                }
            }
        }

        private string _ContactAccessForAccountOwner;
        public string ContactAccessForAccountOwner
        {
            get { return _ContactAccessForAccountOwner; }
            set
            {
                if (_ContactAccessForAccountOwner != value)
                {
                    _ContactAccessForAccountOwner = value;
                    RaisePropertyChanged("ContactAccessForAccountOwner");
                }
            }
        }

        /// <summary>
        /// An id string. It is not resolved to a user here.
        /// </summary>
        private string _ForecastUserId;
        public string ForecastUserId
        {
            get { return _ForecastUserId; }
            set
            {
                if (_ForecastUserId != value)
                {
                    _ForecastUserId = value;
                    RaisePropertyChanged("ForecastUserId");
                }
            }
        }

        /// <summary>
        /// Typed as a string, not a bool, so "true" and "True" count as different values and
        /// switching between them notifies.
        /// </summary>
        private string _MayForecastManagerShare;
        public string MayForecastManagerShare
        {
            get { return _MayForecastManagerShare; }
            set
            {
                if (_MayForecastManagerShare != value)
                {
                    _MayForecastManagerShare = value;
                    RaisePropertyChanged("MayForecastManagerShare");
                }
            }
        }

        private DateTime? _LastModifiedDate;
        /// <summary>
        /// The notification uses the name "modified_date__v", not this property's name. Listeners
        /// bound to "LastModifiedDate" are not notified.
        /// </summary>
        public DateTime? LastModifiedDate
        {
            get { return _LastModifiedDate; }
            set
            {
                // Nullable DateTime comparison treats null versus a value as a change, so clearing
                // a date notifies. Two values with the same ticks but different DateTimeKind
                // compare equal, so that switch raises nothing.
                if (_LastModifiedDate != value)
                {
                    _LastModifiedDate = value;
                    RaisePropertyChanged("modified_date__v");
                }
            }
        }

        private string _LastModifiedById;
        /// <summary>
        /// Notifies under "modified_by__v" rather than the property's own name.
        /// </summary>
        public string LastModifiedById
        {
            get { return _LastModifiedById; }
            set
            {
                // Same change test as the other string setters. Only the name given to the
                // notification differs.
                if (_LastModifiedById != value)
                {
                    _LastModifiedById = value;
                    RaisePropertyChanged("modified_by__v");
                }
            }
        }

        private DateTime? _SystemModstamp;
        public DateTime? SystemModstamp
        {
            get { return _SystemModstamp; }
            set
            {
                // Unlike LastModifiedDate, this timestamp notifies under its own property name.
                if (_SystemModstamp != value)
                {
                    _SystemModstamp = value;
                    RaisePropertyChanged("SystemModstamp");
                }
            }
        }

        private string _DeveloperName;
        /// <summary>
        /// Notifies under "api_name__v" rather than "DeveloperName".
        /// </summary>
        public string DeveloperName
        {
            get { return _DeveloperName; }
            set
            {
                if (_DeveloperName != value)
                {
                    _DeveloperName = value;
                    RaisePropertyChanged("api_name__v");
                }
            }
        }

        /// <summary>
        /// Portal fields are independent strings. Setting PortalAccountId does not clear or update
        /// PortalType or PortalAccountOwnerId.
        /// </summary>
        private string _PortalAccountId;
        public string PortalAccountId
        {
            get { return _PortalAccountId; }
            set
            {
                if (_PortalAccountId != value)
                {
                    _PortalAccountId = value;
                    RaisePropertyChanged("PortalAccountId");
                }
            }
        }

        private string _PortalType;
        public string PortalType
        {
            get { return _PortalType; }
            set
            {
                if (_PortalType != value)
                {
                    _PortalType = value;
                    RaisePropertyChanged("PortalType");
                }
            }
        }

        private string _PortalAccountOwnerId;
        public string PortalAccountOwnerId
        {
            get { return _PortalAccountOwnerId; }
            set
            {
                if (_PortalAccountOwnerId != value)
                {
                    _PortalAccountOwnerId = value;
                    RaisePropertyChanged("PortalAccountOwnerId");
                }
            }
        }

        /// <summary>
        /// "user_role__sys" is the object name used for persistence.
        /// </summary>
        public MUserRole()
        {
            // Assigned at construction so the object name is in place before any setter runs or a
            // save reads it.
            SObjName = "user_role__sys";
        }
    }
}
