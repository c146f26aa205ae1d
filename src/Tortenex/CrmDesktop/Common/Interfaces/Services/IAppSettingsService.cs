/*
 * Holds the settings provider, with async read and save methods that each return a bool, plus a
 * GPU-disable check.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using System.Threading.Tasks;

public interface IAppSettingsService
{
    IAppSettingsProvider AppSettingsProvider { get; }

    Task<bool> ReadSettingsAsync();
    Task<bool> SaveSettingsAsync();
    bool ShouldDisableGPU();
}
