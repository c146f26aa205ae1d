namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None is the zero value, meaning no expiration action.
/// </summary>
public enum ExpirationDateBehavior
{
    None,
    Renew,
    Expire,
    // The names the documented-interest pages use. VMDocumentedInterest offers NoChange ("Current
    // Expiration at {0}", the date may be missing), Renew ("Renew to {0}") and Expire ("Expire
    // Today", no date); VMDIExpirationDate labels the same three as Optional, Required and
    // NoExpiration.
    NoChange = None,
    Optional = NoChange,
    Required = Renew,
    NoExpiration = Expire
}
