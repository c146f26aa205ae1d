using System.Collections.Generic;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Email;

namespace SeltaVo.View.Email;

/// <summary>
/// Implemented by each part of the email page so they can react to changes raised by the others
/// through the page mediator, without holding references to one another.
/// </summary>
public interface IEmailMediatorClient
{
    void RecipientChanged(IEnumerable<AccountEmailInfo> accounts, AccountEmailInfo selected);

    void AlertOccurs(IEnumerable<EmailPageAlert> alerts);

    /// <summary>
    /// A true add means the template was added to the list, and false means it was removed.
    /// </summary>
    void EmailTemplateListChanged(string templateId, bool add);

    void SelectedTemplateChanged(string templateId);

    /// <summary>
    /// Notifies comm plan dialog when an email call has been edited
    /// </summary>
    /// <param name="emailId"></param>
    /// <param name="isDiscarded"></param>
    void EmailEdited(string emailId, bool isDiscarded);
}

/// <summary>
/// Clients that can also clear alerts; only these are reached by the clear-alert notifications.
/// </summary>
public interface IEmailMediatorClientWithClearAlerts : IEmailMediatorClient
{
    void ClearAlerts(IEnumerable<EmailPageAlert> alerts);
    // the mediator will help parse the ids from emailPageViewModel
    void ClearAlertsByAccountId(string accountId);
}
