namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None is the zero value, meaning no expiration action.
/// </summary>
public enum ExpirationDateBehavior
{
    None,
    Renew,
    Expire,
    // What the documented-interest list offers besides renew and expire (VMDocumentedInterest),
    // and the date kinds VMDIExpirationDate labels.
    NoChange = None,
    Optional,
    Required,
    NoExpiration
}
