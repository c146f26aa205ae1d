/*
 * Defines the context records that tell an email tab whether to open a saved email for viewing or
 * for editing, plus a base class that sends the user to the approved email page. Subclasses supply
 * validation, the accounts, content saving, the entry module and the return state.
 * ToApprovedEmailPage checks validity, converts the accounts, saves the content and only then
 * navigates.
 */
using Microsoft.UI.Dispatching;
using System.Reactive.Disposables;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Controls.TabCtrl;
using SeltaVo.Utils;
using SeltaVo.View.Email;
using SeltaVo.Params;
using MelneDor.Common.Interfaces;
using SeltaVo.View;

namespace SeltaVo.ViewModel.Email
{
    public abstract record EmailTabContext { }
    public record ViewEmailContext(MSentEmailRowViewModel savedEmailSummary) : EmailTabContext;

    public record EditEmailContext(MSentEmail savedEmail, MSentEmailRowViewModel savedEmailSummary) : EmailTabContext;


    abstract class ToEmailPageAbstract
    { 
        public abstract ApprovedEmailEntryModule EntryModule();
        public abstract bool IsValid();
        public abstract List<MAccount> GetAccounts();
        public abstract bool SaveContentBeforeEmailPage();
        public abstract TortenexNavigationState ReturnState();

        public virtual void ToApprovedEmailPage()
        {
            if (IsValid() == false)
            {
                return ;
            }
            // A null or empty conversion result ends the call without navigating, so nothing is
            // saved.
            List<AccountEmailInfo>? accounts = ApprovedEmailUtils.AccountToAccountEmailInfo(GetAccounts());
            if (accounts == null || accounts.Count == 0)
            {
                return;
            }

            var state = ReturnState();
            ToApprovedEmailPage(accounts, state);
        }

        /// <summary>
        /// This second stage can also be called directly with a prepared recipient list. It repeats
        /// the empty check because callers may pass null or an empty sequence, and saving runs only
        /// after that check.
        /// </summary>
        public virtual void ToApprovedEmailPage(IEnumerable<AccountEmailInfo>? accts, TortenexNavigationState returnedState)
        {
            // return if no recipient is selected
            if (accts == null || accts.Count() == 0)
            {
                return;
            }

            // save current data before going to email page
            // return if data saving fails
            if (SaveContentBeforeEmailPage() == false)
            {
                return;
            }

            // got to email page
            ApprovedEmailUtils.ToApprovedEmailPage(accts, EntryModule(), returnedState);
        }
    }
}
