namespace MelneDor.HostApp.Presentation.Views
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Tortenex.CrmDesktop.ViewModels.Models.AI;

    /// <summary>
    /// Selects which template to use for AI chat items based on their type.
    /// </summary>
    public class AiChatItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Template for user prompt items
        /// </summary>
        public DataTemplate UserPromptTemplate { get; set; }

        /// <summary>
        /// Template for media library AI response items
        /// </summary>
        public DataTemplate MediaAiResponseTemplate { get; set; }

        /// <summary>
        /// Template for thinking items
        /// </summary>
        public DataTemplate ThinkingTemplate { get; set; }

        /// <summary>
        /// Template for retry items
        /// </summary>
        public DataTemplate RetryTemplate { get; set; }

        /// <summary>
        /// Selects the appropriate template based on the item type.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            // Match order follows the listed types; an unknown item type, or null, falls back to
            // the user prompt template rather than returning null, so every item always gets a
            // template.
            return item switch
            {
                UserPromptItem => UserPromptTemplate,
                MediaAiResponseChatItem => MediaAiResponseTemplate,
                ThinkingChatItem => ThinkingTemplate,
                RetryChatItem => RetryTemplate,
                _ => UserPromptTemplate // Fallback
            };
        }
    }
}
