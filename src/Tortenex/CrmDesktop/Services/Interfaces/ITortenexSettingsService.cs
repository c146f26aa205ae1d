using Common.Models.Settings;
using Tortenex.CrmDesktop.Common.Interfaces;

namespace Tortenex.CrmDesktop.Services.Interfaces
{
    /// <summary>
    /// Global and profile settings both return MTortenexSettings. Callers choose the scope by
    /// picking the method.
    /// </summary>
    public interface ITortenexSettingsService : IService
    {
        Task<MTortenexSettings> LoadGlobalTortenexSettings();
        Task<MTortenexSettings> LoadProfileTortenexSettings();
        Task<MAccountNetworkSettings> LoadAccountNetworkSettings();
        Task<MGlobalAccountSearchSettings> LoadGlobalAccountSearchSettings();
    }
}
