/*
 * Handles a redirect message by opening an account page. The constructor reads "type" and
 * "location" into Params, using empty strings for missing keys. ExecuteCommand navigates only for
 * the types "detail" and "timeline", using location as the account id. Every return hands back an
 * empty dictionary, so the caller gets no status either way.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonServiceLocator;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Account.Overview;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands
{
    public class SNRedirectCommand : ISNCommand
    {
        public string CommandName => "redirect";
        public Dictionary<string, object> Message { get; }

        public SNRedirectCommand(Dictionary<string, object> message)
        {
            // A null message throws ArgumentNullException here instead of failing later when the
            // keys are read.
            Message = message ?? throw new ArgumentNullException(nameof(message));
            Params = new MessageParameters
            {
                Type = message.GetValueOrDefault("type")?.ToString() ?? string.Empty,
                Location = message.GetValueOrDefault("location")?.ToString() ?? string.Empty
            };
        }

        public async Task<Dictionary<string, object>> ExecuteCommand()
        {
            if (Params.Type == "detail" || Params.Type == "timeline")
            {
                var nav = ServiceLocator.Current.GetInstance<INavigationService>();
                var accountList = AccountUtils.GetAccountsWithIds(new List<string> { Params.Location });
                var account = (accountList.Count > 0) ? accountList[0] : null;
                // No matching account stops here without navigating.
                if (account == null)
                {
                    return new Dictionary<string, object>();
                }
                // The view model is required for both types, even though only "detail" navigates
                // with it; "timeline" builds its own VMAccountOverview from the same id. A null
                // result stops without navigating.
                var vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                                    .CreateInstance(Params.Location, "account__v",
                                        account.object_type__v, SeltaVo.Metadata.eObjectState.OBJECT_IMMUTABLE, null);
                if (vm == null)
                {
                    return new Dictionary<string, object>();
                }

                // Keep account search when going back
                var peek = nav.Peek();
                // The flag is set before navigation is queued, and nothing is set when there is no
                // current page.
                if (peek != null)
                    peek.PreserveOnGoBack = true;

                // Navigation is handed to ThreadingUtil.ForceOnUI so it runs on the UI thread.
                ThreadingUtil.ForceOnUI(() =>
                {
                    switch (Params.Type)
                    {
                        case "detail":
                            nav.Navigate("account__v", vm);
                            break;
                        case "timeline":
                            nav.Navigate("TimelinePage",
                                new VMAccountOverview(Params.Location));
                            break;
                    }
                });

            }

            return new Dictionary<string, object>();
        }

        private class MessageParameters
        {
            public string Type { get; set; } = string.Empty;
            public string Location { get; set; } = string.Empty;
        }
        private MessageParameters Params { get; }
    }
}
