/*
 * Account selector view model that keeps its own batch collection of accounts, hides recent
 * accounts and picks its heading text from AccountLabelSelection. It starts up from a plain key
 * message list. Init wraps that list in a FullClientAccountSelectorProps and hands a one-item
 * collection to the base Init. FilterAccounts passes account ids on to the base class's
 * send-presentation data service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace Tortenex.CrmDesktop.ViewModels.Controls;

[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "From external source")]
public class FullClientAccountSelectorVM : AccountSelectorVM, IFullClientAccountSelectorVM
{
    #region Public Constructor(s)

    public FullClientAccountSelectorVM(ISendPresentationContainer container, IMessageService messageService, ILogWrapper logger, Action onRecentAccountsInitiated = null)
        : base(container, messageService, logger, onRecentAccountsInitiated)
    {
    }

    #endregion

    #region Public Properties

    private BatchObservableCollection<ISendPresentationAccountVM> _accounts = new BatchObservableCollection<ISendPresentationAccountVM>();

    /// <summary>
    /// A plain auto-property with no change notification; SelectAccountLabel reads it on each get.
    /// </summary>
    public AccountLabelSelection AccountLabelSelection { get; set; }

    public override ObservableCollection<ISendPresentationAccountVM> Accounts => _accounts;

    public override String SelectAccountLabel
    {
        get
        {
            // Resolved from the service locator on every read, rather than using the message
            // service given to the constructor.
            var messageService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessageService>();
            // Account, and any value without its own arm, both give the Select Account text; for
            // example, Attendee gives the Select Attendees message.
            return AccountLabelSelection switch
            {
                AccountLabelSelection.Account => messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SELECT_ACCOUNT, MessageCatalogConstants.MSG_CAT_CLM, "Select Account"),
                AccountLabelSelection.Attendee => messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SELECT_ATTENDEES, MessageCatalogConstants.MSG_CAT_CLM, "Select Attendees"),
                AccountLabelSelection.Location => messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SELECT_LOCATION, MessageCatalogConstants.MSG_CAT_CLM, "Select Location"),
                _ => messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SELECT_ACCOUNT, MessageCatalogConstants.MSG_CAT_CLM, "Select Account"),
            };
        }
    }

    public override bool IsRecentsVisible => false;
    #endregion

    #region Public Methods

    public void FilterAccounts(HashSet<string> accountIds)
    {
        _sendPresDataService.FilterAccounts(accountIds);
    }

    public Task Init(IList<LogicalKeyMessage> keyMessages)
    {
        var props = new FullClientAccountSelectorProps(keyMessages);
        // The collection expression builds a single-item collection for the base Init overload.
        return Init([props]);
    }

    #endregion
}
