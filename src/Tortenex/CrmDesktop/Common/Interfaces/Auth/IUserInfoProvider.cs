/*
 * Turns a user info string into UserInfoSettings through ParseSettings, and exposes them alongside
 * an availability flag.
 */
using MelneDor.Common.Applications.Models.Settings;

namespace Tortenex.CrmDesktop.Common.Interfaces.Auth
{
    public interface IUserInfoProvider
    {
        UserInfoSettings Settings { get; }

        bool AreSettingsAvailable { get; }

        bool ParseSettings(string userInfo);
    }
}
