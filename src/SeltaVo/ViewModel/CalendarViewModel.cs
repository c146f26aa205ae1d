/*
 * Calendar sources (Crm, Team, Outlook) and Outlook authentication states, from NotAuthenticated
 * through to Active.
 */
namespace SeltaVo.ViewModel;

public enum CalendarType
{
    Crm,
    Team,
    Outlook
}

public enum OutlookAuthState
{
    NotAuthenticated,
    TokenExpired,
    AuthenticatedPendingSync,
    Active
}
