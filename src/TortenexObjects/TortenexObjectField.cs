namespace TortenexObjects
{
    /// <summary>
    /// Field API names, picklist values and object type names of contracts and surveys that the
    /// lookup (VMLinkLabel) filters on.
    /// </summary>
    public static class TortenexObjectField
    {
        // contract__v
        public const string AgreementField = "agreement__v";
        public const string TemplateField = "template__v";
        public const string ContractStatusField = "contract_status__v";
        public const string ProductBound = "product_bound__v";
        public const string AccountSpecificTemplate = "account_specific_template__v";
        public const string EMSpeakerContractrecordType = "em_speaker_contract__v";

        // survey__v
        public const string StartDateField = "start_date__v";
        public const string EndDateField = "end_date__v";
        public const string SurveyStatusField = "survey_status__v";
        public const string PublishedPicklistValue = "published__v";
    }
}
