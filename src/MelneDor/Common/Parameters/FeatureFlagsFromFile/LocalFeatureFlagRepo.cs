/*
 * Loads feature flags from FeatureFlags.txt in the folder that the file-system service reports,
 * using FeatureFlagFileTextParser. A missing file gives an empty set. Any exception, including a
 * duplicate flag name in the file, is logged and also gives an empty set, so callers never receive
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Wrappers;

#pragma warning disable IDE0005

namespace MelneDor.Common.Parameters.FeatureFlagsFromFile
{
    public class LocalFeatureFlagRepo : IFeatureFlagRepo
    {
        public const string FEATURE_FLAG_FILE_NAME = "FeatureFlags.txt";
        private IFileSystemService _fileSystemService;
        private ILogWrapper _logger;

        public LocalFeatureFlagRepo(IFileSystemService fileSystemService, ILogWrapper logger)
        {
            _fileSystemService = fileSystemService;
            _logger = logger;
        }

        public Dictionary<FeatureFlagName, bool> GetFeatureFlags()
        {
            var retVal = new Dictionary<FeatureFlagName, bool>();
            try
            {
                // retVal is replaced only on success, so after an exception the empty dictionary
                // is returned.
                retVal = ReadFeatureFlags();
            }
            catch (Exception ex)
            {
                string methodName = this.GetType().Name + ".GetFeatureFlags()";
                string message = "An error occurred while reading feature flags. " + Environment.NewLine + ex.Message;
                _logger.Error(methodName + " - " + message);
            }
            return retVal;
        }

        private Dictionary<FeatureFlagName, bool> ReadFeatureFlags()
        {
            Dictionary<FeatureFlagName, bool> flags = new Dictionary<FeatureFlagName, bool>();
            string filePath = Path.Combine(_fileSystemService.GetFeatureFlagsFolderPath(), FEATURE_FLAG_FILE_NAME);
            // The existence check goes through the service, but the read below opens the path
            // directly, so both must resolve to the same file.
            if (string.IsNullOrEmpty(filePath) || !_fileSystemService.FileExists(filePath)) { return flags; }

            // StreamReader detects the encoding from a byte-order mark, falls back to UTF-8
            // without one, and is disposed after the whole text is read.
            using (StreamReader sr = new StreamReader(filePath))
            {
                FeatureFlagFileTextParser p = new FeatureFlagFileTextParser();
                flags = p.ParseFileText(sr.ReadToEnd());
            }

            return flags;
        }
    }
}
