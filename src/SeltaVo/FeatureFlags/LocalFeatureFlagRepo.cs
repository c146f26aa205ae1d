/*
 * Reads flag overrides from FeatureFlags.txt in the common base folder, which it finds through the
 * service locator. The file text is passed to FeatureFlagFileTextParser. A missing folder or file
 * gives an empty map. An exception while locating, reading or parsing the file is written to the
 * activity log and also gives an empty map, so callers never see a failure from here.
 */
using System.IO;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.FeatureFlags
{
    public class LocalFeatureFlagRepo : IFeatureFlagRepo
    {
        public const string FEATURE_FLAG_FILE_NAME = "FeatureFlags.txt";

        public Dictionary<FeatureFlagName, bool> GetFeatureFlags()
        {
            Dictionary<FeatureFlagName, bool> featureFlags = new Dictionary<FeatureFlagName, bool>();

            try
            {
                // Errors from the path provider, the file read or the parser (such as a repeated
                // flag name) are caught below, and the empty map is returned.
                featureFlags = ReadFeatureFlags();
            }
            catch (Exception ex)
            {
                string action = this.GetType().Name + ".GetFeatureFlags()";
                string msg = "An error occurred while reading feature flags. " + Environment.NewLine + ex.Message;
                ActivityLog.updateActionLog(action, "N/A", msg);
            }
            return featureFlags;
        }
        
        private Dictionary<FeatureFlagName, bool> ReadFeatureFlags()
        {
            FileInfo file = GetFeatureFlagFile();
            if (file == null)
            {
                // No file means no overrides; this is not an error and is not logged.
                return new Dictionary<FeatureFlagName, bool>();   
            }

            var fileText = File.ReadAllText(file.FullName);
            FeatureFlagFileTextParser fileParser = new FeatureFlagFileTextParser();
            return fileParser.ParseFileText(fileText);
        }

        private FileInfo GetFeatureFlagFile()
        {
            var pathProvider = ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();
            // The folder is checked first, so a missing base folder also returns null without
            // building a path.
            if (!Directory.Exists(pathProvider.BaseFolder))
                return null;

            string fileFullPath = Path.Combine(pathProvider.BaseFolder, FEATURE_FLAG_FILE_NAME);
            
            return File.Exists(fileFullPath) ? new FileInfo(fileFullPath) : null;
        }
    }
}
