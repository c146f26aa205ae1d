/*
 * Win32 WMI class names for system, disk, memory, processor, time zone, video and OS, plus
 * Unknown.
 */
namespace MelneDor.Common.Applications.Metadata;

public enum Win32ManagementObjectKey
{
    Unknown,
    Win32_ComputerSystem,
    Win32_DiskDrive,
    Win32_PhysicalMemory,
    Win32_Processor,
    Win32_TimeZone,
    Win32_VideoController,
    Win32_OperatingSystem
}
