/*
 * Exposes localized text for the AI assistant screens as static read-only members, each resolved
 * through MessageManager.getMessageCatalogWithDefault with its own key, the shared category
 * crm_ai__v and an English default string. Two methods also pass the resolved text and a token map
 * to MessageManager.ReplaceVaultTokensInMessage so that a caller-supplied count can be inserted.
 * The class holds no state, so its members can be read in any order.
 */
using System.Collections.Generic;
using SeltaVo.Settings;

namespace SeltaVo.Localization
{
    /// <summary>
    /// Every member is expression-bodied, so the catalog lookup runs again on each read and nothing
    /// is stored in this class.
    /// </summary>
    public static class CrmAIMessageManager
    {
        public static string AgenticViewCallExpenseTotalMessage => MessageManager.getMessageCatalogWithDefault("agentic_view_call_expense_total__v", "crm_ai__v", "Total");
        public static string MediaAIMessage => MessageManager.getMessageCatalogWithDefault("media_ai__v", "crm_ai__v", "Media AI");
        public static string WhatWouldYouLikeToKnowMessage => MessageManager.getMessageCatalogWithDefault("what_would_you_like_to_know__v", "crm_ai__v", "What would you like to know?");
        public static string FindResearchPrepareContentMessage => MessageManager.getMessageCatalogWithDefault("find_research_prepare_content__v", "crm_ai__v", "Find, research, and prepare your content");
        public static string AskTortenexAIMessage => MessageManager.getMessageCatalogWithDefault("ask_tortenex_ai__v", "crm_ai__v", "Ask Vault AI");
        /// <summary>
        /// The dictionary key Count matches the ${Count} placeholder in the default text. For Count
        /// "12", the resolved text and the map Count→"12" are both handed to
        /// ReplaceVaultTokensInMessage. The count arrives as a string, so any number formatting is
        /// the caller's job.
        /// </summary>
        public static string FormatShowAllSourcesMessage(string Count) => MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("show_all_sources__v", "crm_ai__v", "Show All Sources (${Count})"), new Dictionary<string, string> { { "Count", Count } });
        /// <summary>
        /// Uses the same token name as the show variant under its own key, so one count string can
        /// feed both labels of a toggle.
        /// </summary>
        public static string FormatHideAllSourcesMessage(string Count) => MessageManager.ReplaceVaultTokensInMessage(MessageManager.getMessageCatalogWithDefault("hide_all_sources__v", "crm_ai__v", "Hide All Sources (${Count})"), new Dictionary<string, string> { { "Count", Count } });
        public static string SlideIsCurrentlyUnavailableMessage => MessageManager.getMessageCatalogWithDefault("slide_is_currently_unavailable__v", "crm_ai__v", "This slide is currently unavailable");
        public static string CitationsNoLongerAvailableMessage => MessageManager.getMessageCatalogWithDefault("citations_no_longer_available__v", "crm_ai__v", "One or more citations are no longer available");
        public static string SlideNoLongerAvailableMessage => MessageManager.getMessageCatalogWithDefault("slide_no_longer_available__v", "crm_ai__v", "This slide is no longer available");
        public static string OneOrMoreSlideCurrentlyUnavailableMessage => MessageManager.getMessageCatalogWithDefault("one_or_more_slide_currently_unavailable__v", "crm_ai__v", "One or more citations are currently unavailable");
        /// <summary>
        /// Thinking and still-thinking texts use separate keys, so each resolves and can be
        /// translated on its own.
        /// </summary>
        public static string ThinkingMessage => MessageManager.getMessageCatalogWithDefault("thinking__v", "crm_ai__v", "Thinking...");
        public static string StillThinkingMessage => MessageManager.getMessageCatalogWithDefault("still_thinking__v", "crm_ai__v", "Still thinking...");
        public static string ClmValidationCallWarningMessage => MessageManager.getMessageCatalogWithDefault("clm_validation_call_warning__v", "crm_ai__v", "This presentation contains information for a product or segmentation not allowed in the current call report.");
        public static string MediaUnavailableMessage => MessageManager.getMessageCatalogWithDefault("media_unavailable__v", "crm_ai__v", "Media Unavailable");
        public static string RecentConversationsMessage => MessageManager.getMessageCatalogWithDefault("recent_conversations__v", "crm_ai__v", "Recent Conversations");
        public static string NewConversationMessage => MessageManager.getMessageCatalogWithDefault("new_conversation__v", "crm_ai__v", "New Conversation");
        public static string IssueOccurredMessage => MessageManager.getMessageCatalogWithDefault("issue_occurred__v", "crm_ai__v", "Sorry, an issue has occurred. Please retry, or contact your admin if the error persists.");
        public static string DeleteChatMessage => MessageManager.getMessageCatalogWithDefault("delete_chat__v", "crm_ai__v", "Delete Chat");
        public static string DeleteChatConfirmationMessage => MessageManager.getMessageCatalogWithDefault("delete_chat_confirmation__v", "crm_ai__v", "Are you sure you want to delete this conversation? This can't be undone.");
        /// <summary>
        /// Like the other properties, this text has no tokens, so unlike the two Format methods it
        /// needs no replacement step.
        /// </summary>
        public static string ConnectionIssueMessage => MessageManager.getMessageCatalogWithDefault("connection_issue__v", "crm_ai__v", "There was a connection issue!");
    }
}
