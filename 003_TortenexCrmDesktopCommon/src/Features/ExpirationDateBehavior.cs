namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None is the zero value, meaning no expiration action.
/// </summary>
public enum ExpirationDateBehavior
{
    None,
    Renew,
    Expire
}
