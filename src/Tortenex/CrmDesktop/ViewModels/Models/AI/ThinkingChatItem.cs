using SeltaVo.Localization;

namespace Tortenex.CrmDesktop.ViewModels.Models.AI;

/// <summary>
/// Placeholder shown while an answer is pending.
/// </summary>
public class ThinkingChatItem : AiChatItem
{
    public ThinkingChatItem()
    {
        Text = CrmAIMessageManager.ThinkingMessage;
        // A stamp a year ahead keeps this item after real messages when sorted.
        DateTimeStamp = DateTimeOffset.UtcNow.AddYears(1); // Adding this for proper order on the UI.
    }
}
