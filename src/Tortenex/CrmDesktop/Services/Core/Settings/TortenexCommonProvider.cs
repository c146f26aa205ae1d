/*
 * Parses a JSON response body into TortenexCommonSettings. When an object is produced, its
 * CrmAppCdnServer value is passed to the IUpdateService. ParseSettings returns
 * AreSettingsAvailable, so a body that parses but lacks the element returns true if an earlier
 * call already stored settings.
 */
using Newtonsoft.Json.Linq;
using System;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using MelneDor.Common.Applications.Models.Settings;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Services.Core.Settings
{
    public class TortenexCommonProvider : ITortenexCommonProvider
    {
        private ILogWrapper _logger;

        public TortenexCommonSettings Settings { get; private set; }

        public bool AreSettingsAvailable => Settings != null;

        public TortenexCommonProvider(ILogWrapper logger)
        {
            _logger = logger;
        }

        public bool ParseSettings(string tortenexCommonResponseBody)
        {
            try
            {
                var json = JObject.Parse(tortenexCommonResponseBody);
                // Settings come from the "tortenexCommon" element; when it is missing, earlier
                // Settings are kept.
                if (json?.TryGetValue("tortenexCommon", out JToken tortenexCommon) == true)
                {
                    Settings = tortenexCommon.ToObject<TortenexCommonSettings>();

                    if (Settings != null)
                    {
                        // The update service is resolved through the global service locator at
                        // parse time. This step runs only when ToObject returned a non-null
                        // object.
                        var updateService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IUpdateService>();
                        updateService.UpdatePaths(Settings.CrmAppCdnServer);
                    }
                }
                else
                {
                    _logger.Error("Failed to retrieve Tortenex Common Settings: tortenexCommon element not found.");
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to retrieve Tortenex Common Settings: {e.ToString()}");
                // Any failure clears Settings, so AreSettingsAvailable becomes false. That
                // includes invalid JSON and an exception thrown by UpdatePaths after Settings was
                // assigned.
                Settings = null;
            }

            return AreSettingsAvailable;
        }
    }
}
