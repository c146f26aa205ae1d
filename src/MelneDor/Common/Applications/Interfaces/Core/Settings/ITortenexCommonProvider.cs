/*
 * Parses a settings response body into Settings and returns whether parsing succeeded.
 * AreSettingsAvailable reports availability.
 */
using Tortenex.CrmDesktop.Common.Interfaces;
using MelneDor.Common.Applications.Models.Settings;

namespace MelneDor.Common.Applications.Interfaces.Core.Settings;

public interface ITortenexCommonProvider
{
    TortenexCommonSettings Settings { get; }
    bool AreSettingsAvailable { get; }
    bool ParseSettings(string tortenexCommonResponseBody);
}
