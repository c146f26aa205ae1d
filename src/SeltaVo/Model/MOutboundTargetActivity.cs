/*
 * Holds an `outbound_target_activity__v` record: the dialed number, talk time, result, comment and
 * attempt count logged against an outbound target.
 */
namespace SeltaVo.Model
{
    public class MOutboundTargetActivity : SObject
    {
        public MOutboundTargetActivity()
        {
            SObjName = "outbound_target_activity__v";
        }

        public string outbound_target__v
        {
            get; set;
        }
        /// <summary>
        /// This is nullable, so a record with no attempt count stays null instead of reading as
        /// zero.
        /// </summary>
        public int? attempt_count__v { get; set; }
        public string outbound_activity_result__v { get; set; }
        public string number_dialed__v { get; set; }
        public string talk_time__v { get; set; }
        public string activity_comment__v { get; set; }
    }
}
