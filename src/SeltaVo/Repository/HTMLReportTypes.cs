/*
 * Report kinds a caller passes to fetch HTML reports; member names keep their lowercase
 * double-underscore spelling, so renaming one changes its ToString text.
 */
namespace SeltaVo.Repository
{
    public enum HTMLReportTypes
    {
        orders__v,
        kol_profile__v,
        account_reports__v,
        remote_meeting__v, 
        account_plan_default__v,
        account_plan__v,
        territory_insights__v,
        territory_insights_default__v,
        account_profile_override__v,
        inventory_monitoring__v,
        top_level__v,
        suggestions__v,
        pre_call__v
    }
}
