/*
 * Maps an object-type record onto the `MObjectType` model for `object_type__v`. The implicit
 * conversion from `ObjectType` is the way one of these is built from metadata. It turns the
 * source's `Active` flag into a `Status__v` string, and the `Active` property reads that string
 * back. `None` is a shared placeholder with an empty id, and `ToString` returns `name__v`.
 */
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Model
{
    public class MObjectType : SObject
    {
        public const string SObjectName = "object_type__v";

        public string Status__v { get; set; }

        public bool Active 
        { 
            // The comparison is exact and case-sensitive, so a null status or any value other than
            // "active__v" reads as inactive.
            get { return Status__v == "active__v"; }
        }
        public string Object_Name__v { get; set; }
        public bool Person_Type__v { get; set; }
        public string Api_Name__v { get; set; }
        public string Link__sys { get; set; }
        public string Description {  get; set; }

        /// <summary>
        /// This is one static instance that every caller shares, and its fields are settable, so a
        /// change made through any reference is seen everywhere.
        /// </summary>
        public static MObjectType None = new MObjectType { id = string.Empty, name__v = Settings.MessageManager.StringNone };
        public static implicit operator MObjectType(ObjectType objectType)
        {
            // A null source gives null rather than `None`, so callers that want the placeholder
            // must substitute it themselves.
            if (objectType == null)
            {
                return null;
            }
            // `Status__v` is set from `Active` so that the `Active` getter reproduces the source
            // flag. `SObjName` repeats the `SObjectName` literal.
            return new MObjectType
            {
                id = objectType.Id,
                name__v = objectType.Label,
                Api_Name__v = objectType.ApiName,
                Object_Name__v = objectType.ObjectName,
                SObjName = "object_type__v",
                Description = objectType.Description,        
                IsActive = objectType.Active,
                Status__v = objectType.Active ? "active__v" : "inactive__v", 
                Person_Type__v = objectType.PersonType
            };
        }

        public override string ToString()
        {
            return name__v;
        }
    }


}
