using System;
using System.Collections.Generic;

namespace MelneDor.HostApp.Applications.Services {
    /// <summary>
    /// Keeps a copy of the media agent's chat history on disk.
    /// </summary>
    public interface IChatHistoryCacheService {
        /// <summary>
        /// Replaces the cached history with the given conversations, each converted by toModel.
        /// </summary>
        void UpdateCache<TConversation, TModel>(IEnumerable<TConversation> conversations, Func<TConversation, TModel> toModel);
    }
}
