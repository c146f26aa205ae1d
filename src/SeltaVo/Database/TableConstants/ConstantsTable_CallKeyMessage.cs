using SeltaVo.Metadata;

namespace SeltaVo.Database.TableConstants
{
    /// <summary>
    /// Names of the local call key message table and its references.
    /// </summary>
    public static class ConstantsTable_CallKeyMessage
    {
        public const string LocalKeyMessageObjectName = ConstantsAPI.OBJ_CALL2_KEY_MESSAGE;
        public const string Field_Reaction = "reaction__v";
        public const string Field_Vehicle = "vehicle__v";
        public const string ReferenceField_Call2 = "call2__vr";
        public const string ReferenceField_KeyMessage = "key_message__vr";
        public const string ReferenceField_SlideDocument = "slide_document__vr";
    }
}
