using System.Collections.Generic;
using MelneDor.Common.Applications.Interfaces.Services.Options;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Applications.Services.Utils
{
    /// <summary>
    /// Reads and writes stored options by passing straight through to
    /// SeltaVo.Settings.TortenexOptions; the logger and database service it is given are held
    /// but not used by these two methods.
    /// </summary>
    public class TortenexOptionsManager : ITortenexOptionsManager
    {
        public const string LAST_MERGE = "LastMerge";
        public const string LAST_INC_SYNC = "Last_Incremental_Sync";
        public const string LAST_FULL_SYNC = "Last_Full_Sync";

        public static string CLMSELECTEDLABEL = "ClmSelectedLabel";
        public static string CLMSELECTEDDIRECTORY = "ClmSelectedDirectory";
        public static string CLMSELECTEDFILTERFIELDS = "ClmSelectedFilterFields";

        public static Dictionary<string, string> _optionCache = new Dictionary<string, string>();

        private ILogWrapper _logger;
        private IDataBaseService _dataBaseService;
        private const string VOD_OPTIONS_NAME = "VodOptions_vod";
        private const string KEY_FIELD_NAME = "Key";
        private const string VALUE_FIELD_NAME = "Value";

        public TortenexOptionsManager(ILogWrapper logger, IDataBaseService dataBaseService)
        {
            _logger = logger;
            _dataBaseService = dataBaseService;
        }

        /**
         * Updates vod_options table with new value
         */
        public void UpdateVodOption(string optionKey, string optionValue)
        {
           // Passes the key and value on unchanged, so whatever TortenexOptions does with an
           // unknown key or a null value applies here too.
           SeltaVo.Settings.TortenexOptions.updateVodOption(optionKey, optionValue);
        }
        public string GetVodOption(string optionKey)
        {
           return SeltaVo.Settings.TortenexOptions.getVodOption(optionKey);
        }
    }
}
