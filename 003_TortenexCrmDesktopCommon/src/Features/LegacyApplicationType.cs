namespace Tortenex.CrmDesktop.Common.Features
{
    /// <summary>
    /// CRM is the zero value, so an unset type reads as CRM.
    /// </summary>
    public enum LegacyApplicationType
    {
        CRM,
        Medical
    }
}
