/*
 * Reads and writes the DebugOptions.txt file in the folder that the file-system service reports,
 * parsing it with DebugOptionsFileTextParser. GetOptions returns the parsed options; SetOption
 * reads the file, changes one entry and writes back the whole rebuilt text. Both catch and log
 * their exceptions, so callers get an empty result or a silent no-op instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Wrappers;

#pragma warning disable IDE0005

namespace MelneDor.Common.Parameters.DebugOptionsFromFile
{
    public class DebugOptionsRepo : IDebugOptionsRepo
    {
        /// <summary>
        /// This single name is shared by the read and write paths.
        /// </summary>
        public const string OPTIONS_FILE_NAME = "DebugOptions.txt";
        private IFileSystemService _fileSystemService;
        private ILogWrapper _logger;

        public DebugOptionsRepo(IFileSystemService fileSystemService, ILogWrapper logger)
        {
            _fileSystemService = fileSystemService;
            _logger = logger;
        }

        public Dictionary<OptionName, string> GetOptions()
        {
            var retVal = new Dictionary<OptionName, string>();
            try
            {
                // Path.Combine throws on a null folder path; the catch below then logs it and an
                // empty dictionary is returned.
                string optionsFile = Path.Combine(_fileSystemService.GetFeatureFlagsFolderPath(), OPTIONS_FILE_NAME);
                if (string.IsNullOrEmpty(optionsFile) || !_fileSystemService.FileExists(optionsFile))
                    return retVal;

                MergeOptions(retVal, optionsFile);
            }
            catch (Exception ex)
            {
                string methodName = this.GetType().Name + ".GetOptions()";
                string message = "An error occurred while reading debug options. " + Environment.NewLine + ex.Message;
                _logger.Error(methodName + " - " + message);
            }
            // The result is empty when the file is missing or on any error, and never null.
            return retVal;
        }
        public void SetOption(OptionName name, string value)
        {
            try
            {
                string filePath = Path.Combine(_fileSystemService.GetFeatureFlagsFolderPath(), OPTIONS_FILE_NAME);
                var currentOptions = new Dictionary<OptionName, string>();
                if (_fileSystemService.FileExists(filePath))
                {
                    string fileContent = _fileSystemService.ReadFileContents(filePath);
                    if (!string.IsNullOrEmpty(fileContent))
                        currentOptions = new DebugOptionsFileTextParser().ParseFileText(fileContent);
                }
                currentOptions[name] = value;

                var builder = new StringBuilder();
                // Entries are filtered through IsSomething; a value it rejects removes that name
                // from the file.
                foreach (var kvp in currentOptions.Where(x => x.Value.IsSomething()))
                {
                    // Written as the enum name, for example "FullSyncTimePeriod=1440", which the
                    // parser reads back regardless of case.
                    builder.AppendLine($"{kvp.Key}={kvp.Value}");
                }

                _fileSystemService.WriteToFile(filePath, builder.ToString());
            }
            catch (Exception ex)
            {
                // Logged, not rethrown, so the caller is not told that the save failed.
                _logger.Error($"{nameof(DebugOptionsRepo)}.SetOption() - Error saving option {name}: {ex.Message}");
            }
        }
        /// <summary>
        /// Copies the parsed file values over any keys already in options; its own catch logs read
        /// errors, leaving options unchanged.
        /// </summary>
        private void MergeOptions(Dictionary<OptionName, string> options, string filePath)
        {
            try
            {
                string fileContent = _fileSystemService.ReadFileContents(filePath);
                if (string.IsNullOrEmpty(fileContent)) { return; }

                DebugOptionsFileTextParser parser = new DebugOptionsFileTextParser();
                Dictionary<OptionName, string> fileOptions = parser.ParseFileText(fileContent);

                foreach (var kvp in fileOptions)
                    options[kvp.Key] = kvp.Value;
            }
            catch (Exception ex)
            {
                _logger.Error($"{GetType().Name}.MergeOptions() - Error reading {filePath}: {ex.Message}");
            }
        }
    }
}
