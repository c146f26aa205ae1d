/*
 * SObject subclass for content preference records. The constructor sets SObjName, Fields holds
 * column names used by queries and saves, and the string properties carry the record's values.
 */
using System;

using SeltaVoBase;
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Models
{
    /*
     * Content Preferences object in VAULT
     */
    public class content_preference__v : SObject
    {
        public content_preference__v() : base()
        {
            SObjName = "content_preference__v";
        }

        /// <summary>Column names of this object that queries and saves name.</summary>
        public static class Fields
        {
            public const string Object_Type = "object_type__v";
            public const string Preference_Document = "preference_document__v";
        }

        public string label__v { get; set; }
        public string clm_presentation__v { get; set; }
        public string external_id__v { get; set; }
        public string presentation_vexternal_id__v { get; set; }
        public string preference_document__v { get; set; }
        public string preference_document_unbound__v { get; set; }

        public string hidden_slide__v { get; set; }
        public string hidden_slide_unbound__v { get; set; }
        /// <summary>
        /// Returns the inherited nullable modified_date__v, or default(DateTime)
        /// (DateTime.MinValue) when it has no value, so callers never receive null.
        /// </summary>
        public DateTime ContentPreferenceLastModifiedDate
        {
            get
            {
                return modified_date__v.HasValue ? modified_date__v.Value : default(DateTime);
            }
        }
    }
}
