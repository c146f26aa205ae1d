/*
 * Holds one case__v record as plain settable fields, with its object name fixed in the constructor
 * and the known state__v strings kept as constants.
 */
namespace SeltaVo.Model
{
    /// <summary>
    /// Model for case__v; its fields raise no change notices.
    /// </summary>
    public class MCase : SObject
    {
        public MCase()
        {
            // Each new instance gets case__v as its SObjName, so callers need not set it.
            this.SObjName = "case__v";           
        }

        #region Properties
        public string account__v { get; set; }
        public string case_subject__v { get; set; }
        public string case_owner__v { get; set; }
        public string stage__sys { get; set; }
        public bool is_escalated__v { get; set; }
        /// <summary>
        /// A plain string, so any value can be assigned.
        /// </summary>
        public string state__v { get; set; }
        #endregion

        /// <summary>The state__v values callers compare with.</summary>
        public static class state__v_enumvalues
        {
            public const string new_state__v = "new_state__v";
            public const string solved_state__v = "solved_state__v";
            public const string closed_state__v = "closed_state__v";
        }
    }
}
