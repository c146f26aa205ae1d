namespace Tortenex.CrmDesktop.Common.Features
{
    /// <summary>
    /// CRM is the zero value, so an unset type reads as CRM.
    /// </summary>
    public enum LegacyApplicationType
    {
        CRM,
        Medical,
        // The start-up (AppInitService) sets Select for every user whose custom app is not medical, where the app's
        // own start (App) passes CRM: both name the CRM app, so Select is CRM's value and everything that checks for
        // CRM (the container's user-content constants, the account's KOL rules) treats it alike.
        Select = CRM,
        // The other app types that the navigation, sunrise bar and medical-inquiry code check for.
        Spectrum = 2,
        RM,
        HCPEngage
    }
}
