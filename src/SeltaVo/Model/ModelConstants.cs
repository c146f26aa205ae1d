/*
 * String constants only, no logic: Vault object, field and value names next to the names of local
 * bookkeeping columns. Each is const, so its value is copied into every call site when that code
 * is compiled, and a change reaches a caller only once the caller is rebuilt.
 */
namespace SeltaVo.Model
{
    /// <summary>
    /// Vault object and field names, and the bookkeeping columns that every synced table carries
    /// (IsNew_vod, IsChanged_vod, UploadTimeStamp) or that the DeletedObjects, Unlocked_vod and
    /// AddLog_vod tables hold.
    /// </summary>
    public static class ModelConstants
    {
        // bookkeeping columns
        public const string ID = "id";
        public const string NAME = "name__v";
        public const string API_NAME = "api_name__v";
        public const string MOBILE_ID = "mobile_id__v";
        /// <summary>
        /// Holds the same string as MOBILE_ID; the two are separate constants, so editing one
        /// leaves the other unchanged.
        /// </summary>
        public const string MOBILE_ID_VOD = "mobile_id__v";
        /// <summary>
        /// Bookkeeping names such as this one have no __v or __sys suffix, which tells them apart
        /// from the Vault field names in the same class.
        /// </summary>
        public const string IS_NEW_VOD = "IsNew_vod";
        /// <summary>
        /// Same value as IS_NEW_VOD; the two are independent constants.
        /// </summary>
        public const string IS_NEW_VOD_FIELD = "IsNew_vod";
        public const string IS_CHANGED_VOD = "IsChanged_vod";
        public const string UPLOAD_TIMESTAMP = "UploadTimeStamp";
        public const string OBJECT_TYPE = "ObjectType";
        public const string OBJECT_NAME = "ObjectName";
        public const string PARENT_ID = "ParentId";
        public const string S_OBJECT_TYPE = "SObjectType";

        // objects (a reference field to the object carries the same name)
        public const string ACCOUNT = "account__v";
        public const string ADDRESS = "address__v";
        public const string ATTACHMENT = "attachment__sys";
        public const string CALL2 = "call2__v";
        public const string CALL_OBJECTIVE__V = "call_objective__v";
        public const string CONTENT_PREFERENCE = "content_preference__v";
        public const string INVENTORY_MONITORING = "inventory_monitoring__v";
        public const string INVENTORY_MONITORING_LINE = "inventory_monitoring_line__v";
        public const string MEDICAL_INQUIRY = "medical_inquiry__v";
        public const string MEDICAL_INQUIRY_FULFILLMENT = "medical_inquiry_fulfillment__v";
        public const string MULTICHANNEL_CONSENT = "multichannel_consent__v";
        public const string REMOTE_MEETING = "remote_meeting__v";

        // fields and values
        public const string ATTACHMENT_ID = "attachment_id__sys";
        public const string ENTITY_REFERENCE_ID = "entity_reference_id__v";
        public const string STATUS = "status__v";
        public const string SUBMITTED = "submitted__v";
        public const string CALL2_STATUS = "call2_status__v";
        /// <summary>
        /// SUBMITTED, CALL2_SUBMITTED and MEDICAL_INQUIRY_SUBMITTED all hold submitted__v, so a
        /// comparison made with any of them matches the same stored string.
        /// </summary>
        public const string CALL2_SUBMITTED = "submitted__v";
        public const string MEDICAL_INQUIRY_STATUS = "medical_inquiry_status__v";
        public const string MEDICAL_INQUIRY_SUBMITTED = "submitted__v";
        public const string MEDICAL_INQUIRY_SUBMITTED_BY_MOBILE = "submitted_by_mobile__v";
    }
}
