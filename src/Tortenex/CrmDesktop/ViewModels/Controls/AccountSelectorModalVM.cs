/*
 * Wraps an account selector in a modal dialog. The constructor builds the selector with services
 * from the global service locator, and Init passes the key messages on to it. OnModalClose turns
 * the next step the selector chose into the modal's negative or positive command. Error and prompt
 * requests go to the parent container given at construction, so those dialogs appear through the
 * parent and not this modal.
 */
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.ViewModels.Controls
{
    public class AccountSelectorModalVM : ModalVM, ISendPresentationContainer, IAccountSelectorModalVM
    {
        private readonly ISendPresentationParentContainer _container;
        public AccountSelectorModalVM(ISendPresentationParentContainer container)
        {
            _container = container;
            // The selector gets this modal as its first argument. Its services come from
            // ServiceLocator.Current, so the locator must be set up before this constructor runs.
            AccountVM = new FullClientAccountSelectorVM(this,
                ServiceLocator.Current.GetInstance<IMessageService>(),
                ServiceLocator.Current.GetInstance<ILogWrapper>());
        }

        public async Task Init(IList<LogicalKeyMessage> keyMessages)
        {
            // A null list is replaced by an empty one, so the selector's Init always receives a
            // list.
            keyMessages ??= new List<LogicalKeyMessage>();
            await AccountVM.Init(keyMessages);
        }

        public FullClientAccountSelectorVM AccountVM { get; }
        /// <summary>
        /// Same instance as AccountVM, typed as the interface.
        /// </summary>
        public IFullClientAccountSelectorVM IAccountVM => AccountVM;

        /// <summary>
        /// Only Cancel closes the modal as negative. Every other value counts as positive.
        /// </summary>
        public async Task OnModalClose(SendPresentationOpenNext openNext)
        {
            if (openNext == SendPresentationOpenNext.Cancel)
            {
                NegativeCmd.Execute(null);
            }
            else
            {
                PositiveCmd.Execute(null);
            }
        }

        /// <summary>
        /// Pure pass-through to the parent container; the dialog size defaults to Small.
        /// </summary>
        public void ShowError(string title, string message, string okButton, DialogSize dialogSize = DialogSize.Small)
        {
            _container.ShowError(title, message, okButton, dialogSize);
        }

        public async Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, DialogSize dialogSize = DialogSize.Small)
        {
            return await _container.ShowPrompt(title, message, okButton, cancelButton, dialogSize);
        }
    }
}
