/*
 * Carries one settable flag: use hardware acceleration when available.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

public class HardwareAccelerationInfo
{
    public bool UseHardwareAccelerationWhenAvailable { get; set; }
}
