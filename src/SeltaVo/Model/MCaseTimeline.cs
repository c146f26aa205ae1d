/*
 * Maps case_timeline__v with plain auto-properties; time_in_state__v is a nullable double, so an
 * absent value stays null rather than 0.
 */
namespace SeltaVo.Model
{
    public class MCaseTimeline : SObject
    {
        public MCaseTimeline()
        {
            this.SObjName = "case_timeline__v";
        }
        #region Properties
        public string case_number__v { get; set; }
        public string to_state__v { get; set; }
        public string from_state__v { get; set; }
        public double? time_in_state__v { get; set; }
        #endregion
    }
}
