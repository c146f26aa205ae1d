/*
 * Loads and saves the settings object as JSON in appSettings.json, one directory above the
 * application's base directory. ReadSettingsAsync and SaveSettingsAsync each make up to three
 * attempts with a 100 ms pause after every one that does not succeed. Only the last attempt's
 * exception is logged, and the outcome is returned as a bool rather than thrown. A successful read
 * replaces the whole provider object, so code holding the previous instance must re-read
 * AppSettingsProvider after its change notification.
 */
using CommonServiceLocator;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Threading;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Applications.Services
{
    public class AppSettingsService : NotifyBase, IAppSettingsService
    {
        private readonly ILogWrapper _logger;

        /// <summary>
        /// Starts as a default-valued instance, and the setter swaps null for a new one.
        /// AppSettingsProvider therefore cannot be null through this class, and a failed read still
        /// leaves usable defaults.
        /// </summary>
        private IAppSettingsProvider _AppSettingsProvider = new AppSettingsProvider();
        public IAppSettingsProvider AppSettingsProvider 
        { 
            get 
            { 
                return _AppSettingsProvider; 
            } 
            set 
            {
                _AppSettingsProvider = value ?? new AppSettingsProvider();
                RaisePropertyChanged(nameof(AppSettingsProvider));
            }
        }
        
        #region Constructors
        public AppSettingsService(ILogWrapper logger)
        {
            _logger = logger.ThrowIfNull();
        }
        #endregion

        #region Methods
        const string FILE_NAME = "appSettings.json";
        public async Task<bool> ReadSettingsAsync()
        {
            var retVal = false;
            var retryCount = 3;
            var retryIndex = 0;
            // A missing file, or JSON that deserializes to null, is not an error; the attempt
            // simply falls through to the delay. That case costs three attempts and about 300 ms
            // before returning false.
            for (; retryIndex < retryCount; retryIndex++)
            {
                try
                {
                    var binDirectoryPath = AppDomain.CurrentDomain.BaseDirectory;
                    var writablePath = Path.Combine(binDirectoryPath, @"..", FILE_NAME);
                    if (File.Exists(writablePath))
                    {
                        var appSettingsProvider = JsonConvert.DeserializeObject<AppSettingsProvider>(File.ReadAllText(writablePath));
                        if (appSettingsProvider != null)
                        {
                            this.AppSettingsProvider = appSettingsProvider;
                            retVal = true;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Earlier failures are swallowed. With retryCount 3, only retryIndex 2 logs,
                    // so a transient failure followed by a success leaves no log entry.
                    if (retryIndex >= (retryCount - 1))
                        _logger.Error(e);
                }
                await TaskEx.Delay(100);
            }

            return retVal;
        }
        public async Task<bool> SaveSettingsAsync()
        {
            var retVal = false;
            var retryCount = 3;
            var retryIndex = 0;
            for (; retryIndex < retryCount; retryIndex++)
            {
                try
                {
                    var binDirectoryPath = AppDomain.CurrentDomain.BaseDirectory;
                    var writablePath = Path.Combine(binDirectoryPath, @"..", FILE_NAME);
                    var json = JsonConvert.SerializeObject(this.AppSettingsProvider);
                    File.WriteAllText(writablePath, json);
                    retVal = true;
                    break;
                }
                catch (Exception e)
                {
                    if (retryIndex >= (retryCount - 1))
                        _logger.Error(e);
                }
                await TaskEx.Delay(100);
            }
            return retVal;
        }

        /// <summary>
        /// True when the machine renders without a real graphics adapter: the video controllers
        /// gathered by RunTimeInfo are only Windows' basic (software) display adapter or a remote
        /// session's display driver. Unknown adapters (nothing gathered yet, or the lookup failed)
        /// keep the GPU on.
        /// </summary>
        public bool ShouldDisableGPU()
        {
            string video = RunTimeInfo.GetSystemProperties(Win32ManagementObjectKey.Win32_VideoController);
            if (string.IsNullOrWhiteSpace(video))
            {
                return false;
            }

            // Example: "Vid_Description:Basic Display Adapter,Vid_Foo:1" splits into two pairs,
            // and only the first key matches, giving one description that contains Basic Display.
            // Splitting at the first colon only keeps any colons inside a description intact.
            var descriptions = video.Split(',')
                .Select(pair => pair.Split(new[] { ':' }, 2))
                .Where(kv => kv.Length == 2 && kv[0].StartsWith("Vid_Description", StringComparison.OrdinalIgnoreCase))
                .Select(kv => kv[1])
                .ToList();

            // The Count check matters because All over an empty list is true; without it, a string
            // with no Vid_Description key would turn the GPU off. A single real adapter among
            // basic ones makes the result false.
            return descriptions.Count > 0 && descriptions.All(d =>
                d.IndexOf("Basic Display", StringComparison.OrdinalIgnoreCase) >= 0 ||
                d.IndexOf("Basic Render", StringComparison.OrdinalIgnoreCase) >= 0 ||
                d.IndexOf("Remote Display", StringComparison.OrdinalIgnoreCase) >= 0);
        }
        #endregion
    }
}
