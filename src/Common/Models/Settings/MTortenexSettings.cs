/*
 * Holds five settings values exactly as strings, with no parsing, validation or defaults applied.
 */
namespace Common.Models.Settings
{
    public class MTortenexSettings
    {
        public string account_plan_object_hierarchy__v { set; get; }
        public string application_profile__v { set; get; }
        public string scheduler_configure_display__v { set; get; }
        public string enable_adv_cycpln_scheduling__v { set; get; }
        public string tsf_fields_scheduler__v { set; get; }
    }
}
