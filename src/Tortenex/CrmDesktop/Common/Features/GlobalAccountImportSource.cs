namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Names keep mixed casing because they are likely matched as source text.
/// </summary>
public enum GlobalAccountImportSource
{
    Global_Account_Search_vod,
    Stakeholder_Navigator_vod,
    accountHierarchy,
    network,
    // Adding to territories from the account profile (stakeholder navigator) and from the
    // out-of-territory account details page.
    AccountProfile,
    AccountDetails
}
