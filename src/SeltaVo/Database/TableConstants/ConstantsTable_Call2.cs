/*
 * Collects the call table's names in one class. Shared names come from ConstantsAPI, so they
 * always equal that source, and the location and submit fields are literals here. The location
 * fields form three sets (signature, CLM and submit), and each set has a latitude, a longitude and
 * a services status.
 */
using SeltaVo.Metadata;

namespace SeltaVo.Database.TableConstants
{
    /// <summary>
    /// Names and values of the local call table (call2__v).
    /// </summary>
    public static class ConstantsTable_Call2
    {
        /// <summary>
        /// A const built from another const is fixed at compile time, so a change in ConstantsAPI
        /// shows up here only on rebuild.
        /// </summary>
        public const string LocalCallObjectName = ConstantsAPI.OBJ_CALL;
        public const string Field_Id = ConstantsAPI.SYS_FLD_ID;
        public const string Field_MobileId = ConstantsAPI.FLD_MOBILE_ID;
        public const string Field_Account = ConstantsAPI.FLD_ACCOUNT;
        public const string Field_ParentCall = ConstantsAPI.FLD_CALL_PARENT_CALL;
        public const string Field_Status = ConstantsAPI.FLD_CALL_STATUS;
        public const string Field_CallDate = ConstantsAPI.FLD_CALL_DATE;
        public const string Field_CallDateTime = ConstantsAPI.FLD_CALL_DATETIME;
        public const string Field_NextCallNotes = "next_call_notes__v";
        public const string Field_SignatureLocationLatitude = "signature_location_latitude__v";
        public const string Field_SignatureLocationLongitude = "signature_location_longitude__v";
        /// <summary>
        /// This is the status for the signature set; unlike its latitude and longitude above, its
        /// name has no signature_ prefix.
        /// </summary>
        public const string Field_LocationServicesStatus = "location_services_status__v";
        public const string Field_ClmLocationLatitude = "clm_location_latitude__v";
        public const string Field_ClmLocationLongitude = "clm_location_longitude__v";
        /// <summary>
        /// The field text contains "services" but the constant name does not.
        /// </summary>
        public const string Field_ClmLocationStatus = "clm_location_services_status__v";
        public const string Field_SubmitLocationLatitude = "submit_location_latitude__v";
        public const string Field_SubmitLocationLongitude = "submit_location_longitude__v";
        public const string Field_SubmitLocationStatus = "submit_location_services_status__v";
        public const string Field_SubmitTimestamp = "submit_timestamp__v";
        /// <summary>
        /// These are values, not field names, taken from the ConstantsAPI status constants.
        /// </summary>
        public const string ValuePlanned = ConstantsAPI.STATUS_PLANNED;
        public const string ValueStatus_Submitted = ConstantsAPI.STATUS_SUBMITTED;
    }
}
