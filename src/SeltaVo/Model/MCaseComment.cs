/*
 * Maps case_comment__v with two plain auto-properties that raise no change notification when set.
 */
namespace SeltaVo.Model
{
    public class MCaseComment : SObject
    {
        public MCaseComment()
        {
            this.SObjName = "case_comment__v";
        }

        #region Properties
        public string timeline_event__v { get; set; }
        public string text__v { get; set; }
        #endregion
    }
}
