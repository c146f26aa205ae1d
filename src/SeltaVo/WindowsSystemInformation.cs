/*
 * Reports the machine's manufacturer and model from the first Win32_ComputerSystem WMI instance,
 * and the OS version number. A WMI failure or no instance yields "Unavailable".
 */
using Microsoft.UI;
using System;
using System.Management;

public static class WindowsSystemInformation
{
    public static string GetDeviceModel()
    {
        try
        {
            // query WMI for the model
            var searcher = new ManagementClass("Win32_ComputerSystem");
            foreach (var obj in searcher.GetInstances())
            {
                string? model = obj["Model"]?.ToString();
                string? manufacturer = obj["Manufacturer"]?.ToString();
                // A missing property interpolates as empty text, for example " Model".
                return $"{manufacturer} {model}";
            }
        }
        catch { }

        return "Unavailable";
    }

    public static string GetWindowsVersion()
    {
        return Environment.OSVersion.Version.ToString();
    }
}
