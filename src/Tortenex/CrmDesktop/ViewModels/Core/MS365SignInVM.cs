/*
 * View model behind a Microsoft 365 sign-in prompt, exposing four bindable labels and three
 * commands. The constructor wires the commands: sign-in marks the initial sign-in as done and
 * awaits the browser sign-in flow, not-now records that the user declined, and go-back runs the
 * action supplied by the caller. The labels stay null until LoadLabels fills them from the message
 * catalog, with English defaults for missing entries.
 */
using System.Reactive;
using System.Threading.Tasks;
using CommonServiceLocator;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Features;
using MelneDor.Common.Applications.Services;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Features;
using ReactiveUI.Fody.Helpers;

namespace Tortenex.CrmDesktop.ViewModels.Core;

public class MS365SignInVM : ViewModelBase
{
    /// <summary>
    /// Backing field for the lazily resolved provider below; null until the property is first read.
    /// </summary>
    private SessionContextProvider? _sessionContextProvider;

    [Reactive]
    public string SignInTitleLabel { get; set; }

    [Reactive]
    public string SignInLabel { get; set; }

    [Reactive]
    public string NotNowLabel { get; set; }

    [Reactive]
    public string SignInBodyLabel { get; set; }

    //Command btn
    public ReactiveCommand<Unit, Unit> SignInCommand { get; }
    public ReactiveCommand<Unit, Unit> GoBackActionCommand { get; }
    public ReactiveCommand<Unit, Unit> NotNowCommand { get; }

    private SessionContextProvider SessionContextProvider
    {
        // Resolves the provider from the service locator on first access and caches it, so later
        // reads reuse the same instance.
        get => _sessionContextProvider ?? (_sessionContextProvider = ServiceLocator.Current.GetInstance<SessionContextProvider>());
    }

    public MS365SignInVM(Action goBackAction)
    {
        SignInCommand = ReactiveCommand.CreateFromTask(LaunchMSBrowserSignIn);
        NotNowCommand = ReactiveCommand.CreateFromTask(NotNow);
        // Wraps the caller-supplied action as is, so going back does whatever the creator of this
        // view model decides.
        GoBackActionCommand = ReactiveCommand.Create(goBackAction);
    }

    /// <summary>
    /// Each label is looked up by message key and category, and the given English text is used when
    /// the catalog has no entry.
    /// </summary>
    public void LoadLabels()
    {
        NotNowLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_NOT_NOW, MessageCatalogConstants.MSG_CAT_COMMON, "Not Now");
        SignInLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_SIGN_IN, MessageCatalogConstants.MSG_CAT_COMMON, "Sign In");
        SignInTitleLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_SIGN_IN_TO_MICROSOFT, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON2, "Sign in to Microsoft 365");
        SignInBodyLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_SIGN_IN_TO_MICROSOFT_BODY, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON2, "Sign in to your Microsoft 365 account to access Microsoft features integrated in Vault CRM.");
    }

    private async Task NotNow()
    {
        // Declining sets the not-now flag and also marks the initial sign-in as passed, the same
        // flag the sign-in path sets before launching.
        ServiceLocator.Current.GetInstance<IMSAuthProvider>().SetNotNow(true);
        ServiceLocator.Current.GetInstance<IMSAuthProvider>().HasUserGoneThroughInitialMS365SignIn = true;
        // Awaits an already completed task only so the method fits CreateFromTask; it finishes
        // synchronously.
        await Task.CompletedTask;
    }

    private async Task LaunchMSBrowserSignIn()
    {
        // IsBusy is reset to false once sign-in finishes or fails.
        IsBusy = true;
        try
        {
            // Set before launching the browser flow, so it stays recorded even if the sign-in call
            // throws.
            ServiceLocator.Current.GetInstance<IMSAuthProvider>().HasUserGoneThroughInitialMS365SignIn = true;
            // Uses the auth server URL from the current session's auth context, read through the
            // lazily resolved provider.
            await ServiceLocator.Current.GetInstance<IMSIntegrationAuthService>().LaunchMSIntegrationServiceAuthAsync(SessionContextProvider.AuthContext.MSAuthServerUrl, MSIntegrationProduct.Unknown, true);
        }
        finally
        {
            // Runs on success and on exception alike; an exception still propagates out of the
            // command after IsBusy is cleared.
            IsBusy = false;
        }
    }
}
