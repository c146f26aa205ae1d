namespace Tortenex.CrmDesktop.Common.Interfaces;

/// <summary>
/// Marks a provider: the common base of the client's provider interfaces (auth, metadata, settings, state).
/// </summary>
public interface IProvider
{
}
