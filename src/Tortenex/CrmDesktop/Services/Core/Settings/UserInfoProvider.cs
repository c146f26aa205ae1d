/*
 * Deserializes the data element of a user-info JSON body into UserInfoSettings. After each
 * attempt, successful or not, it raises PropertyChanged for AreSettingsAvailable so bound
 * listeners re-read it. A body without data logs an error and keeps the earlier Settings. An
 * unparsable body clears them.
 */
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using MelneDor.Common.Applications.Models.Settings;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Services.Core.Settings
{
    public class UserInfoProvider : IUserInfoProvider
    {
        private ILogWrapper _logger;

        public UserInfoSettings Settings { get; private set; }

        public bool AreSettingsAvailable => Settings != null;

        public event PropertyChangedEventHandler PropertyChanged;

        public UserInfoProvider(ILogWrapper logger)
        {
            _logger = logger;
        }

        public bool ParseSettings(string userInfo)
        {
            try
            {
                var json = JObject.Parse(userInfo);
                if (json?.TryGetValue("data", out JToken data) == true)
                {
                    Settings = data.ToObject<UserInfoSettings>();
                }
                else
                {
                    _logger.Error("Failed to retrieve User Info Settings: data element not found.");
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to retrieve User Info Settings: {e.ToString()}");
                Settings = null;
            }

            // Raised even when availability did not change, so subscribers cannot assume the value
            // flipped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AreSettingsAvailable)));

            return AreSettingsAvailable;
        }
    }
}
