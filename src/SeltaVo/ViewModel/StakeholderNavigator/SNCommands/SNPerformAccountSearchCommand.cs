/*
 * Lets the user pick an account through the lookup control and answers with that account and its
 * affiliation count. ExecuteCommand posts the control's creation to the main-thread scheduler and
 * returns a task tied to a TaskCompletionSource. The SearchCompleted handler closes the control,
 * looks up the picked account and completes that task. Every handler outcome other than a found
 * account completes it with an empty dictionary.
 */
using Microsoft.UI.Xaml.Controls;
using ReactiveUI;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.SphereOfInfluence;
using Scheduler = System.Reactive.Concurrency.Scheduler;

namespace SeltaVo.ViewModel.StakeholderNavigator.SNCommands;

public class SNPerformAccountSearchCommand : ISNCommand
{
    private readonly VMStakeholderNavigator _mainVm;
    
    public string CommandName => "performAccountSearch";
    public Dictionary<string, object> Message { get; }

    private MessageParameters Params { get; }
    
    public SNPerformAccountSearchCommand(Dictionary<string, object> message, VMStakeholderNavigator mainVm)
    {
        Message = message ?? throw new ArgumentNullException(nameof(message));
        _mainVm = mainVm;
        
        Params = new MessageParameters
        {
            FromAccountId = message.GetValueOrDefault("fromAccountId")?.ToString() ?? string.Empty,
            AccountFields = ConvertToList(message.GetValueOrDefault("accountFields"))
        };
    }

    private class MessageParameters
    {
        public string FromAccountId { get; set; } = string.Empty;
        public List<string> AccountFields { get; init; } = [];
    }

    /// <summary>
    /// Opens the account lookup control and builds response from a selection.
    /// </summary>
    public async Task<Dictionary<string, object>> ExecuteCommand()
    {
        // We need to handle this on the UI thread like in the legacy AccountSearchViewModel
        var tcs = new TaskCompletionSource<Dictionary<string, object>>();
        
        // The control is created and opened on the main thread, and the returned task stays
        // pending until SearchCompleted fires.
        Scheduler.Schedule(RxApp.MainThreadScheduler, () => 
        {
            var vmLinkLabel = new VMLinkLabel("account__v", false, false, null, false, null);
            var lookupControl = new Lookup("Accounts", "account__v", false)
            {
                VMLinkLabel = vmLinkLabel
            };

            // Declared as null first so the lambda can refer to itself and remove its own
            // subscription, which makes it run at most once per control.
            EventHandler<SelectionChangedEventArgs>? searchCompletedHandler = null;
            searchCompletedHandler = (sender, e) =>
            {
                // Unsubscribe from the event
                lookupControl.SearchCompleted -= searchCompletedHandler;
                lookupControl.Close();
                
                // Only the first added item is used, and only when it is a GenericObjectSummary;
                // any other selection counts as none.
                if (e.AddedItems.Count > 0 && e.AddedItems[0] is GenericObjectSummary accountSummary)
                {
                    if (string.IsNullOrEmpty(accountSummary.Id))
                    {
                        // No selection yet
                        tcs.TrySetResult(new());
                        return;
                    }
                    
                    // find selected account and build response
                    var selectedAccount = DataServiceUtils.GetObjectFromId("account__v", accountSummary.Id) as MAccount;
                    if (selectedAccount != null)
                    {
                        var response = BuildSuccessResponse(selectedAccount);
                        // TrySetResult, unlike SetResult, does not throw if the task has already
                        // been completed.
                        tcs.TrySetResult(response);
                    }
                    else
                    {
                        tcs.TrySetResult(new());
                    }
                }
                else
                {
                    // No selection yet
                    tcs.TrySetResult(new());
                }
            };

            // Subscribe to the event
            lookupControl.SearchCompleted += searchCompletedHandler;

            // Open lookup UI
            lookupControl.open();
        });

        return await tcs.Task;
    }

    /// <summary>
    /// Copied from SNLoadAffiliationViewDataCommand - generates a response object from an account.
    /// </summary>
    private Dictionary<string, object> BuildSuccessResponse(MAccount selectedAccount)
    {
        var accountRecordTypeMap = StakeholderNavigatorUtils.GetAccountRecordTypeMap();
        // The fromAccountId from the message is passed as the second argument here, where the
        // other commands pass an empty string.
        var targetAccount = StakeholderNavigatorUtils.ConvertAccountToDict(selectedAccount, Params.FromAccountId,
            Params.AccountFields, string.Empty, accountRecordTypeMap);
        
        // The count comes from GetAffiliations with the flag set to false, where the affiliation
        // view passes true.
        var toAccountAffiliationCount = SOI_Utils.GetAffiliations([selectedAccount.id], false).Count;
        
        return new()
        {
            { "command", CommandName },
            { "data", new Dictionary<string, object>
                {
                    { "toAccount", targetAccount },
                    { "toAccountAffiliationCount", toAccountAffiliationCount }
                }
            }
        };
    }

    /// <summary>
    /// Reads only IEnumerable&lt;object&gt; values and drops null entries and entries whose text is
    /// "null"; other inputs give an empty list.
    /// </summary>
    private List<string> ConvertToList(object obj)
    {
        const string nullString = "null";
        return obj is IEnumerable<object> list
            ? list.Where(item => item != null && item.ToString() != nullString).Select(x => x.ToString() ?? "").ToList()
            : [];
    }
}
