/*
 * Decides whether a field on an object counts as custom. A field is custom unless its name is in a
 * fixed set of fields that are system fields on every object, or its object and field pair is in a
 * fixed set of fields that are system only on that object. Both sets are filled when an instance
 * is created and are only read afterwards, through the single IsCustom check, which tests the
 * universal names first and the object-specific pairs second.
 */
using System.Collections.Generic;

namespace SeltaVo.Sync
{
    /// <summary>
    /// Holds no state beyond the two lookup sets, so every instance gives the same answers.
    /// Matching uses the default string comparer and is therefore exact and case-sensitive, for
    /// object names and field names alike; a new system field has to be added in exactly the
    /// spelling the callers pass.
    /// </summary>
    public class CustomFieldEvaluator
    {
        /*
         * These are the Standard System Fields for which crm stores 'isCustom = false'
         * This applies to ALL objects
         */
        private HashSet<string> _universalSystemFields = new HashSet<string>
        {
            "id",
            "name__v",
            "created_date__v",
            "modified_date__v",
            "modified_by__v",
            "ownerid__v",
            "object_type__v",
            "created_by__v"
        };

        /*
         * These are the System ONLY Fields for which crm stores 'isCustom = false'
         * This applies to ONLY PARTICULAR object 
         */
        private HashSet<(string, string)> _systemFieldsByObject = new HashSet<(string, string)>()
        {
            ("account__v", "last_name_cda__v"),
            ("account__v", "first_name_cda__v"),
            ("account__v", "salutation__v"),
            ("account__v", "parentid__v"),
            ("account__v", "office_phone_cda__v"),
            ("account__v", "fax_cda__v"),
            ("account__v", "website__v"),
            ("account__v", "personcontactid__v"),
            ("account__v", "ispersonaccount__v"),
            ("account__v", "mobile_phone_cda__v"),
            ("account__v", "personhomephone__v"),
            ("account__v", "personotherphone__v"),
            ("account__v", "personassistantphone__v"),
            ("account__v", "email_cda__v"),
            ("account__v", "persontitle__v"),
            ("account__v", "accountsource__v"),
            ("task__v", "subject__v"),
            ("task__v", "status__v"),
            ("task__v", "priority__v"),
            ("task__v", "description__v"),
            ("task__v", "accountid__v"),
            ("multichannel_settings__v", "setupownerid__v"),
            ("attachment__sys", "object_record_id__sys"),
            ("document__v", "type__v"),
            ("document__v", "url__v"),
            ("document__v", "description__v"),
            ("document__v", "keywords__v"),
            ("contentdocumentlink__v", "visibility__v"),
            ("group__v", "type__v"),
            ("group__v", "email__v"),
            ("user__sys", "username__sys"),
            ("user__sys", "last_name__sys"),
            ("user__sys", "first_name__sys"),
            ("user__sys", "division__v"),
            ("user__sys", "department__v"),
            ("user__sys", "title__v"),
            ("user__sys", "street__v"),
            ("user__sys", "city__v"),
            ("user__sys", "state_province__v"),
            ("user__sys", "postalcode__v"),
            ("user__sys", "country_code__v"),
            ("user__sys", "latitude__v"),
            ("user__sys", "longitude__v"),
            ("user__sys", "geocodeaccuracy__v"),
            ("user__sys", "email__sys"),
            ("user__sys", "signature__v"),
            ("user__sys", "phone__v"),
            ("user__sys", "fax__v"),
            ("user__sys", "mobilephone__v"),
            ("user__sys", "communitynickname__v"),
            ("user__sys", "isactive__v"),
            ("user__sys", "userroleid__v"),
            ("user__sys", "application_profile__v"),
            ("user__sys", "security_profile__sys"),
            ("user__sys", "delegatedapproverid__v"),
            ("user__sys", "contactid__v"),
            ("user__sys", "accountid__v"),
            ("user__sys", "smallphotourl__v"),
            ("events_management_settings__v", "setupownerid__v"),
            ("territory__v", "description__v"),
            ("territory__v", "api_name__v"),
            ("object_type__v", "api_name__v"),
            ("object_type__v", "link__sys"),
            ("object_type__v", "object_name__v"),
            ("object_type__v", "isactive__v"),
            ("contentversion__v", "title__v"),
            ("contentversion__v", "description__v"),
            ("tortenex_settings__v", "setupownerid__v"),
            ("user_territory__v","user__v"),
            ("user_territory__v","territory__v"),
            ("user_territory__v","isactive__v"),
            ("person__sys", "last_name__sys"),
            ("person__sys", "first_name__sys"),
            ("person__sys", "office_phone__v"),
            ("person__sys", "mobile_phone__sys"),
            ("person__sys", "fax__v"),
            ("person__sys", "email__sys"),
            ("contentdocument__v", "title__v"),
            ("contentdocument__v", "parentid__v"),
            ("contentdocument__v", "description__v"),
            ("accountshare__v","accountid__v"),
            ("event__v", "subject__v"),
            ("event__v", "location__v"),
            ("event__v", "description__v"),
            ("event__v","accountid__v")
         };

        /// <summary>
        /// Returns false if either set matches and true otherwise. For example, ("account__v",
        /// "website__v") is a listed pair, so it gives false, while ("call2__v", "website__v")
        /// matches neither set and gives true. ("anything", "id") hits the universal set and gives
        /// false for every object. A name that differs only in case, such as "ID", is treated as
        /// custom, and a null field name matches nothing and also gives true.
        /// </summary>
        public bool IsCustom(string objectName, string fieldName)
        {
            return !_universalSystemFields.Contains(fieldName) &&
                   !_systemFieldsByObject.Contains((objectName, fieldName));
        }
    }
}
