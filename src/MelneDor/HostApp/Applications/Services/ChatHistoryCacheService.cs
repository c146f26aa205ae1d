using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelneDor.Common.Wrappers;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace MelneDor.HostApp.Applications.Services
{
    /// <summary>
    /// Writes the chat history as JSON to a file in the signed-in user's data folder. Each update
    /// replaces the whole file.
    /// </summary>
    public class ChatHistoryCacheService : IChatHistoryCacheService
    {
        /// <summary>
        /// The name of the cache file in the user data folder (chosen here: the first commit does
        /// not name it).
        /// </summary>
        public const string ChatHistoryFileName = "ChatHistory.json";

        private readonly ICommonFolderPathProvider _commonFolderPathProvider;
        private readonly ILogWrapper _logger;

        public ChatHistoryCacheService(ICommonFolderPathProvider commonFolderPathProvider, ILogWrapper logger)
        {
            _commonFolderPathProvider = commonFolderPathProvider;
            _logger = logger;
        }

        /// <summary>
        /// Read on every call, so the file follows the user data folder when the user changes.
        /// </summary>
        public string CacheFilePath => Path.Combine(_commonFolderPathProvider.UserDataFolder, ChatHistoryFileName);

        public void UpdateCache<TConversation, TModel>(IEnumerable<TConversation> conversations, Func<TConversation, TModel> toModel)
        {
            // The conversations are converted on the caller's thread, since they are bound to the
            // screen; a failed write is logged.
            var json = JsonConvert.SerializeObject(conversations.Select(toModel).ToList(), Formatting.Indented);
            try
            {
                File.WriteAllText(CacheFilePath, json);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
