/*
 * Chat row for the user's own prompt; adds nothing to AiChatItem.
 */
namespace Tortenex.CrmDesktop.ViewModels.Models.AI;

public class UserPromptItem : AiChatItem
{
}
