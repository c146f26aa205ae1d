/*
 * Holds Vault object API names as constants, so code switches on and queries them with one shared
 * spelling.
 */
namespace TortenexObjects
{
    /// <summary>
    /// Vault object API names that the lookup (VMLinkLabel) switches on and queries.
    /// </summary>
    public static class TortenexObjectName
    {
        /// <summary>
        /// Account__v and ContractV carry the same text as ObjectReferenceFields.AccountField and
        /// ContractField; only the caller's use tells object name from field name.
        /// </summary>
        public const string Account__v = "account__v";
        public const string AccountPlan__v = "account_plan__v";
        public const string Address__v = "address__v";
        public const string BenefitDesign__v = "benefit_design__v";
        public const string ClinicalTrialV = "clinical_trial__v";
        public const string ContractV = "contract__v";
        public const string ContractLineV = "contract_line__v";
        public const string ContractPartnerV = "contract_partner__v";
        public const string MedicalEventV = "medical_event__v";
        public const string PublicationV = "publication__v";
        public const string Survey__v = "survey__v";
    }
}
