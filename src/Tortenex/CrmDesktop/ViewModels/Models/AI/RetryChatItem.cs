/*
 * Chat row showing the connection-issue text. Its command runs the retry action given by the
 * caller, and it is stamped a year ahead.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Localization;

namespace Tortenex.CrmDesktop.ViewModels.Models.AI;

public class RetryChatItem : AiChatItem
{
    public ICommand RetryCommand { get; }

    public RetryChatItem(Action retry)
    {
        Text = CrmAIMessageManager.ConnectionIssueMessage;
        DateTimeStamp = DateTimeOffset.UtcNow.AddYears(1); // Adding this for proper order on the UI.
        RetryCommand = new RelayCommand(retry);
    }
}
