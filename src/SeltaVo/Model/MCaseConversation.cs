/*
 * Maps case_conversation__v with two plain string properties and a constant for comparing the
 * direction value.
 */
namespace SeltaVo.Model
{
    public class MCaseConversation : SObject
    {
        public MCaseConversation()
        {
            this.SObjName = "case_conversation__v";
        }

        #region Properties
        public string case__v { get; set; }
        public string conversation_direction__v { get; set; }
        #endregion

        /// <summary>The conversation_direction__v values callers compare with.</summary>
        public static class conversation_direction__v_enumvalues
        {
            /// <summary>
            /// The text equals the constant's name, and string == is ordinal, so only an exact,
            /// case-sensitive match counts.
            /// </summary>
            public const string outbound__v = "outbound__v";
        }
    }
}
