/*
 * Serves option values from a dictionary that is loaded lazily: the first get or set loads options
 * from the repo under a lock and fills any missing names from the defaults. Writes update the
 * dictionary first and then persist through the repo. IsTestingModeEnabled and
 * DefaultAuthorizationDomain are passed straight through from the registry service.
 */
using System;
using System.Collections.Generic;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Parameters.DebugOptionsFromFile
{
    public class DebugOptionsProvider : IDebugOptionsProvider
    {
        /// <summary>
        /// Null until the first get or set. After loading it never becomes null again, because the
        /// failure path also assigns an empty dictionary.
        /// </summary>
        private Dictionary<OptionName, string> _debugOptions;
        private readonly IDebugOptionsRepo _repo;
        private readonly ILogWrapper _logger;
        private readonly IProtocolRegistryService _registryService;
        private readonly IDebugOptionsDefaultValues _defaultValues;
        /// <summary>
        /// Guards loading as well as every read and write of _debugOptions.
        /// </summary>
        private readonly object _lock = new object();

        public DebugOptionsProvider(
            IDebugOptionsRepo repo,
            ILogWrapper logger,
            IDebugOptionsDefaultValues defaultValues,
            IProtocolRegistryService registryService)
        {
            _repo = repo.ThrowIfNull();
            _logger = logger.ThrowIfNull();
            _defaultValues = defaultValues.ThrowIfNull();
            _registryService = registryService.ThrowIfNull();
        }

        public bool IsTestingModeEnabled
        {
            get
            {
                return _registryService.IsTestingModeEnabled();
            }
        }

        public string DefaultAuthorizationDomain
        {
            get
            {
                return _registryService.GetDefaultAuthorizationDomain();
            }
        }

        private void InitOptionValues()
        {
            lock (_lock)
            {
                // Double-check pattern to prevent race conditions
                if (_debugOptions != null)
                    return;

                try
                {
                    // A null result from the repo becomes empty. Defaults are added only for names
                    // the repo lacks, so values from the file win.
                    _debugOptions = _repo.GetOptions() ?? new Dictionary<OptionName, string>();
                    ApplyDefaultsWhereNeeded();
                }
                catch (Exception ex)
                {
                    string methodName = this.GetType().Name + ".SetFeatureFlags()";
                    string message = "An error occurred while setting feature flags. " + Environment.NewLine + ex.Message;
                    _logger.Error(methodName + " - " + message);
                    // On this path no defaults are added and no reload happens, so every later
                    // lookup logs and returns null.
                    _debugOptions = new Dictionary<OptionName, string>(); // Fallback to empty
                }
            }
        }

        private void ApplyDefaultsWhereNeeded()
        {
            foreach (KeyValuePair<OptionName, string> kvp in _defaultValues.defaults)
            {
                if (!_debugOptions.ContainsKey(kvp.Key))
                {
                    _debugOptions.Add(kvp.Key, kvp.Value);
                }
            }
        }

        public string GetDebugOptionValue(OptionName featureFlagName)
        {
            // The unlocked null test is only a fast path; InitOptionValues checks again under the
            // lock, so concurrent first callers load once.
            if (_debugOptions == null)
                InitOptionValues();

            lock (_lock)
            {
                if (_debugOptions.TryGetValue(featureFlagName, out string value))
                    return value;
            }

            // An unknown name is logged and gives null. A name explicitly set to null also gives
            // null, but without the log.
            _logger.Error($"Feature Flag {featureFlagName} is not supported");
            return null;
        }

        public void SetDebugOption(OptionName optionName, string value)
        {
            if (_debugOptions == null)
                InitOptionValues();

            lock (_lock)
            {
                _debugOptions[optionName] = value;
            }
            // The write runs outside the lock, after the in-memory update. The repo logs its own
            // failures instead of throwing, so memory can hold a value the file lacks.
            _repo.SetOption(optionName, value);
        }
    }
}
