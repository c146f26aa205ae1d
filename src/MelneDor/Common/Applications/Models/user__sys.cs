/*
 * Holds a user record's fields as strings and derives two booleans from text flags.
 */
namespace MelneDor.Common.Applications.Models
{
    public class user__sys
    {
        public string id { get; set; }
        public string username__sys { get; set; }
        public string last_name__sys { get; set; }
        public string first_name__sys { get; set; }
        public string name__v { get; set; }
        public string enable_clm_testing_features__v { get; set; }
        public string approved_email_admin__v { get; set; }
        public string alternate_cdn__v { get; set; }
        public string language__sys { get; set; }
        public string language_code__v { get; set; }
        public string security_profile__sys { get; set; }
        public string application_profile__v { get; set; }
        public string vcountry__v { get; set; }

        /// <summary>
        /// True only when the text parses as a boolean true, in any letter case. Null, empty or
        /// unparsable text gives false, because a failed TryParse leaves result false.
        /// </summary>
        public bool Enable_CLM_Testing_Features 
        { 
            get
            {
                bool.TryParse(enable_clm_testing_features__v, out bool result);
                return result;
            } 
        }

        /// <summary>
        /// Gives the same result as the property above; the &amp;&amp; makes a failed parse return
        /// false explicitly.
        /// </summary>
        public bool IsApprovedEmailAdmin
        {
            get
            {
                return bool.TryParse(approved_email_admin__v, out bool result) && result;
            }
        }
    }
}
