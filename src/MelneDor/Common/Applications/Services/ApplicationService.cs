/*
 * Gives the rest of the program the application version, an OS description and window-level
 * actions. The version is read from the process entry assembly, and Shutdown, Hide and Show are
 * passed straight to IAppWrapper.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Applications.Services;

public class ApplicationService : IApplicationService
{
    private readonly Assembly _assemblyWrapper;
    private readonly IAppWrapper _appWrapper;
    private readonly IEngageLogUploadService _logUploadService;

    /// <summary>
    /// Rejects a null for any of the three dependencies with ArgumentNullException naming that
    /// parameter, so a constructed instance holds all three.
    /// </summary>
    public ApplicationService(Assembly assemblyWrapper, IAppWrapper appWrapper, IEngageLogUploadService logUploadService)
    {
        if (assemblyWrapper == null)
        {
            throw new ArgumentNullException(nameof(assemblyWrapper));
        }

        if (appWrapper == null)
        {
            throw new ArgumentNullException(nameof(appWrapper));
        }

        if (logUploadService == null)
        {
            throw new ArgumentNullException(nameof(logUploadService));
        }

        _assemblyWrapper = assemblyWrapper;
        _appWrapper = appWrapper;
        _logUploadService = logUploadService;
    }

    public string GetVersion()
    {
        return Assembly.GetEntryAssembly().GetName().Version.ToString();
    }

    /// <summary>
    /// Any exception from RuntimeInformation.OSDescription becomes the fixed text Unknown Operating
    /// System, so callers get a string instead of an exception.
    /// </summary>
    public string GetOsVersion()
    {
        try
        {
            return RuntimeInformation.OSDescription;
        }
        catch (Exception)
        {
            return "Unknown Operating System";
        }
    }

    public void Shutdown()
    {
        _appWrapper.Shutdown();
    }

    public void Hide()
    {
        _appWrapper.Hide();
    }

    public void Show()
    {
        _appWrapper.Show();
    }
}
