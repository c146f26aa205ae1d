namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Object, field and page names the medical event and multichannel activity view models read:
    /// Vault API names for objects and fields, navigation page keys for pages.
    /// </summary>
    public static class Model2
    {
        public static class ObjectName
        {
            public const string Call2 = "call2__v";
            public const string MedicalInsight = "medical_insight__v";
            public const string MultichannelActivityLine = "multichannel_activity_line__v";
        }

        public static class FieldName
        {
            public const string ObjType = "object_type__v";
            public const string ClmPresentation = "clm_presentation__v";
            public const string KeyMessageVersion = "key_message_version__v";
            public const string MultichannelActivity = "multichannel_activity__v";
            public const string ShareChannel = "share_channel__v";
            public const string MedicalEvent = "medical_event__v";
        }

        public static class PageName
        {
            public const string ManageAttendeesPage = "ManageAttendeesPage";
            public const string MedicalEventSignInPage = "MedicalEventSignInPage";
        }
    }
}
