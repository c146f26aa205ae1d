namespace Tortenex.CrmDesktop.Common.Interfaces;

/// <summary>
/// Marks a service: the common base of the client's service interfaces and of ServiceBase.
/// </summary>
public interface IService
{
}
