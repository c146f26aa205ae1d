/*
 * Holds the API names of the stakeholder navigator's objects and fields as string constants, one
 * class per object. Two helpers turn a Status value into the stored status string. The classes
 * share no state, and callers build queries and field lookups from these names.
 */
using SeltaVo.Repository.EM;

namespace SeltaVo.ViewModel.StakeholderNavigator {
    /// <summary>
    /// Schema + field constants for the Affiliation object.
    /// </summary>
    public class AffiliationSchema : GenericSchema {
        public const string Name = "affiliation__v";
        public const string FldAccount = "account__v";
        public const string FldContact = "contact__v";
        /// <summary>
        /// Same string as KeyStakeholderSchema.FldRole, so one role field name serves both objects.
        /// </summary>
        public const string FldRole = "role__v";
        public const string FldChildAffiliation = "child_affiliation__v";
        public const string FldToAccount = "to_account__v";
        public const string FldToAccountName = "to_account_name__v";
        public const string FldToAccountRecordType = "to_account_record_type__v";
        public const string FldFromAccount = "from_account__v";
        public const string FldId = "id";
    }

    /// <summary>
    /// Schema + field constants for the Key Stakeholder object.
    /// </summary>
    public class KeyStakeholderSchema : GenericSchema {
        public const string Name = "key_stakeholder__v";
        /// <summary>
        /// The lookup field to the stakeholder account has the same API name as its object, so Name
        /// and FldKeyStakeholder are interchangeable strings.
        /// </summary>
        public const string FldKeyStakeholder = "key_stakeholder__v";
        public const string FldAccountPlan = "account_plan__v";
        public const string FldRole = "role__v";
        public const string FldObjectType = "object_type__v";
        public const string FldId = "id";
    }

    /// <summary>
    /// Schema + field constants for the Account Overview Layout object.
    /// </summary>
    public class AccountOverviewLayoutSchema : GenericSchema {
        public const string Name = "account_overview_layout__v";
        public const string FldAccountOverviewLayoutStatus = "overview_layout_status__v";

        /// <summary>
        /// Only active has a stored value here; any other Status, inactive included, yields an
        /// empty string.
        /// </summary>
        public static string FldStatusString(Status status) {
            switch (status) {
                case Status.active:
                    return "active__v";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Schema + field constants for the Territory object.
    /// </summary>
    public class TerritorySchema : GenericSchema {
        public const string Name = "territory__v";
        public const string FldTerritoryStatus = "territory_status__v";

        /// <summary>
        /// Maps active and inactive to their stored values; any other Status yields an empty
        /// string.
        /// </summary>
        public static string FldStatusString(Status status) {
            switch (status) {
                case Status.active:
                    return "active__v";
                case Status.inactive:
                    return "inactive__v";
                default:
                    return string.Empty;
            }
        }
    }
}
