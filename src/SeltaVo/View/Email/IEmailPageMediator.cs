using System.Collections.Generic;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Email;

namespace SeltaVo.View.Email;

/// <summary>
/// Passes email page changes between clients; the sender is passed along with each change so the
/// mediator knows which client raised it.
/// </summary>
public interface IEmailPageMediator
{
    /// <summary>
    /// Registers a client to be told of the notifications below (the page itself and its tabs).
    /// </summary>
    void AddClient(IEmailMediatorClient item);

    void NotifyRecipientChanged(IEmailMediatorClient sender, IEnumerable<AccountEmailInfo> accounts, AccountEmailInfo selected);

    void NotifyAlertOccurs(IEmailMediatorClient sender, IEnumerable<EmailPageAlert> alerts);

    void NotifyEmailTemplateListChanged(IEmailMediatorClient sender, string templateId, bool add);

    void NotifyClearAlerts(IEmailMediatorClient sender, IEnumerable<EmailPageAlert> alerts);

    /// <summary>
    /// Here the mediator works out which alerts belong to the account before passing them on.
    /// </summary>
    void NotifyClearAlertsByAccountId(IEmailMediatorClient sender, string accountId);

    void NotifySelectedTemplateChanged(IEmailMediatorClient sender, string templateId);

    /// <summary>
    /// Notifies comm plan dialog that an email call has been edited.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="emailId"></param>
    /// <param name="isDiscarded"></param>
    void NotifyEmailEdited(IEmailMediatorClient sender, string emailId, bool isDiscarded);
}
