/*
 * Checks that ChatHistoryCacheService writes conversations as JSON into the user's data folder.
 * UpdateCache converts each ConversationViewModel with the given function and replaces the file's
 * content with the result. The test roots the folder provider in a unique temp folder and reads
 * the file back with Json.NET to see what was kept.
 */
using System.IO;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Services;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.ViewModels.Models.AI;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>
    /// The media agent's chat history as the media library writes it after each answer: the
    /// conversations, made plain by ConversationViewModel.ToModel, as JSON in the user's data folder.
    /// </summary>
    public class ChatHistoryCacheTests
    {
        [Fact]
        public void TheConversationsAreWrittenToTheUsersDataFolder_WithoutTheScreenOnlyItems()
        {
            Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.Initialize(true);
            var root = Path.Combine(Path.GetTempPath(), "chat-" + Guid.NewGuid().ToString("N"));
            var folders = new CommonFolderPathProvider { BaseFolder = root, UserIdentifier = "u1" };
            var cache = new ChatHistoryCacheService(folders, new LogWrapper());
            // The title holds a newline, which appears as a space in the saved model.
            var conv = new ConversationViewModel { ConversationId = "c1", Title = "Cardio\ndecks" };
            conv.AddUserMessage("Which decks cover dosing?");
            // The retry item exists only on screen and must not reach the saved messages.
            conv.AddRetryItem(() => { });

            cache.UpdateCache(new[] { conv }, (ConversationViewModel vm) => vm.ToModel());

            var file = Path.Combine(folders.UserDataFolder, ChatHistoryCacheService.ChatHistoryFileName);
            // The data folder lies under the chosen base folder, so the test writes only into its
            // own temp tree.
            Assert.StartsWith(root, file);
            var saved = Assert.Single(JsonConvert.DeserializeObject<List<ConversationModel>>(File.ReadAllText(file)));
            Assert.Equal("c1", saved.ConversationId);
            Assert.Equal("Cardio decks", saved.Title);
            var message = Assert.Single(saved.Messages);
            Assert.Equal(global::SeltaVo.AI.AiChatMessageRole.User, message.Role);
            Assert.Equal("Which decks cover dosing?", message.Text);

            // Saving an empty set rewrites the file as an empty list instead of keeping the old
            // content.
            cache.UpdateCache(Array.Empty<ConversationViewModel>(), (ConversationViewModel vm) => vm.ToModel());
            Assert.Empty(JsonConvert.DeserializeObject<List<ConversationModel>>(File.ReadAllText(file)));
        }
    }
}
