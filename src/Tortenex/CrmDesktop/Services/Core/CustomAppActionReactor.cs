/*
 * Runs startup arguments once the user is signed in. It combines the authentication stream with
 * the ParsedAppArgs property, waits 250 ms, and hands each emission to ProcessArguments.
 * ProcessArguments runs one call at a time under a semaphore and handles a given collection only
 * once. A parsed custom action leads to a switch-user dialog, the main flow plus the call window,
 * or bringing the presentation window forward. With no custom action, an activation-protocol
 * response goes to the auth handler that fits the current page. The subscription is wired only
 * after base initialization succeeds, so Initialize(args) must run first.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.CustomAppActions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.ViewModels.Reactors;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Services.Core;

public class CustomAppActionReactor : ReactorBase
{
    #region Services
    private IAppArgumentService _appArgumentService;
    /// <summary>
    /// Each service is resolved from the service locator on first access and cached in its field,
    /// so the locator is not touched during construction.
    /// </summary>
    private IAppArgumentService AppArgumentService =>
        _appArgumentService ??= CommonServiceLocator.ServiceLocator.Current.GetInstance<IAppArgumentService>();

    private IAppInitService _appInitService;
    private IAppInitService AppInitService =>
        _appInitService ??= CommonServiceLocator.ServiceLocator.Current.GetInstance<IAppInitService>();

    private IWindowService _windowService;
    private IWindowService WindowService =>
        _windowService ??= CommonServiceLocator.ServiceLocator.Current.GetInstance<IWindowService>();

    private IDialogService _dialogService;
    private IDialogService DialogService =>
        _dialogService ??= CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>();

    private IUIDispatcherProvider _uiDispatcherProvider;
    private IUIDispatcherProvider UIDispatcherProvider =>
        _uiDispatcherProvider ??= CommonServiceLocator.ServiceLocator.Current.GetInstance<IUIDispatcherProvider>();

    private IAuthProvider _authProvider;
    private IAuthProvider AuthProvider =>
        _authProvider ??= CommonServiceLocator.ServiceLocator.Current.GetInstance<IAuthProvider>();
    #endregion

    #region Public Members
    [Reactive] public bool IsAppFullyReady { get; set; } = false;
    #endregion

    #region Private Members
    /// <summary>
    /// Reactive so that WhenAnyValue in PerformInitialization sees every reassignment, and each new
    /// collection flows into the subscription.
    /// </summary>
    [Reactive] private ParsedAppArgumentCollection ParsedAppArgs { get; set; }

    /// <summary>
    /// A count of 1 makes overlapping emissions wait, so the HasBeenProcessed check and set in
    /// ProcessArguments cannot interleave.
    /// </summary>
    private readonly SemaphoreSlim _argProgressedLock = new(1);

    private readonly ILogWrapper _logWrapper;
    #endregion

    #region Construction
    public CustomAppActionReactor(ILogWrapper logWrapper) : base(logWrapper)
    {
        // Gives the pipeline a starting value before Initialize(args) supplies the real
        // collection.
        ParsedAppArgs = ParsedAppArgumentCollection.Empty;
        _logWrapper = logWrapper;
    }
    #endregion

    /// <summary>
    /// The base Initialize runs PerformInitialization at most once after it succeeds. Later calls
    /// therefore only replace ParsedAppArgs, and the subscription that is already wired picks up
    /// the new collection.
    /// </summary>
    public Task<bool> Initialize(ParsedAppArgumentCollection parsedAppArgs)
    {
        ParsedAppArgs = parsedAppArgs;
        return Initialize();
    }

    #region Overridden Methods
    /// <summary>
    /// Overridden to add in our trigger on populating the custom startup arguments
    /// </summary>
    protected override async Task<bool> PerformInitialization()
    {
        bool initialized = await base.PerformInitialization();

        if (initialized)
        {
            // CombineLatest emits only after both sources have produced a value. WhenAnyValue
            // emits the current value at once, so the first emission waits for the first
            // authentication value. When the user is not authenticated or there are no arguments,
            // Empty is passed on instead of the real collection.
            AuthProvider.IsAuthenticatedObservable
                .CombineLatest(this.WhenAnyValue(x => x.ParsedAppArgs),
                    (auth, args) => auth && args.ArgCount > 0 ? args : ParsedAppArgumentCollection.Empty)
                .Delay(TimeSpan.FromMilliseconds(250))
                .Subscribe(async (args) =>
                    {
                        // Delay moves emissions onto a scheduler thread. That is why any UI work
                        // further down goes through RunOnUIAsync. ProcessArguments catches its own
                        // exceptions, so this async lambda does not throw into the subscription.
                        _logWrapper.Info(
                            $"CustomAppActionReactor: CombineLatest fired. IsAuthenticated={AuthProvider.IsAuthenticated}, ArgCount={args.ArgCount}");

                        await ProcessArguments(args);
                    }
                );
        }

        return initialized;
    }

    private async Task ProcessArguments(ParsedAppArgumentCollection parsedAppArgs)
    {
        try
        {
            await _argProgressedLock.WaitAsync();

            // An authentication toggle re-emits the same collection. The HasBeenProcessed flag
            // makes that later emission a no-op.
            if (parsedAppArgs.ArgCount >= 1 && !parsedAppArgs.HasBeenProcessed)
            {
                // The flag is set before any work runs, so a collection whose handling throws
                // later is not retried.
                parsedAppArgs.HasBeenProcessed = true;

                bool hasCustomAction = parsedAppArgs.HasCustomAction;
                CustomAppAction customAction = null;
                // Because of short-circuiting, TryParseCustomAppAction runs only when
                // HasCustomAction is true. It receives the first argument that is both a custom
                // action and valid.
                bool hasParsedCustomAction =
                    hasCustomAction
                    && AppArgumentService.TryParseCustomAppAction(
                        parsedAppArgs
                            .GetFirstOrDefaultArg(
                                x =>
                                    x.IsCustomAppAction
                                    && x.IsValid
                            )
                        , out customAction
                    );

                _logWrapper.Info(
                    $"CustomAppActionReactor.ProcessArguments: HasCustomAction={hasCustomAction}, ParsedCustomAction={hasParsedCustomAction}, CustomAppActionType={(customAction?.GetType().Name ?? "n/a")}");

                if (hasParsedCustomAction)
                {
                    // If the action's UserId does not match the currently authenticated user, show the switch-user
                    // dialog instead of executing the action against the current user's data.
                    if (customAction != null
                        && (customAction.UserId ?? "").IsSomething()
                        && customAction.UserId != AuthProvider.UserId)
                    {
                        _logWrapper.Info(
                            $"CustomAppActionReactor.ProcessArguments: UserId mismatch (actionUserId='{customAction.UserId}', currentUserId='{AuthProvider.UserId}') -> showing switch-user dialog instead of executing action.");

                        UIDispatcherProvider.RunOnUIAsync(() =>
                        {
                            DialogService.ShowSwitchUserDialog(parsedAppArgs);
                        });
                    }
                    else if (customAction is EngageCustomAppAction engageCustomAction)
                    {
                        _logWrapper.Info(
                            $"CustomAppActionReactor.ProcessArguments: EngageCustomAppAction branch -> calling AppInitService.ExecuteMainFlow.");

                        // do not wait for return value
                        UIDispatcherProvider.RunOnUIAsync(async () =>
                        {
                            try
                            {
                                await AppInitService.ExecuteMainFlow(parsedAppArgs);

                                // External launch – show the in-call window if a call is already in progress.
                                await TryShowCallModeForExternalStart();
                            }
                            catch (Exception ex)
                            {
                                _logWrapper.WriteException(ex);
                            }
                        });
                    }
                    else if (customAction is ClmMediaCustomAppAction clmMediaCustomAppAction
                             && clmMediaCustomAppAction.CustomAppActionTarget ==
                             CustomAppActionTarget.BuildInCLM
                             && clmMediaCustomAppAction.CustomAppActionAction !=
                             CustomAppActionCommand.PreClickContentItem)
                    {
                        WindowService.BringToFront(AppWindowType.Presentation);
                    }
                }
                else
                {
                    // The value is overwritten by the out parameter. If there is no activation
                    // argument or it fails to parse, this whole branch does nothing.
                    AppActivationTarget dialogTarget = new AppActivationTarget();

                    if (parsedAppArgs.AnyArg(x => x.IsActivationProtocol)
                       && AppArgumentService.TryParseActivationAction(
                           parsedAppArgs
                               .GetFirstOrDefaultArg(
                                   x =>
                                       x.IsActivationProtocol
                                       && x.IsValid
                               ),
                           out dialogTarget
                       ))
                    {
                        _logWrapper.Info(
                            $"CustomAppActionReactor.ProcessArguments: ActivationProtocol branch taken instead (dialogTarget={dialogTarget}).");

                        var navigationService =
                            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationServiceBase>();

                        // The two page checks are independent ifs. If both held, both handlers
                        // would receive dialogTarget.
                        if (navigationService.IsNavigatedViewModelVMCallReport())
                        {
                            UIDispatcherProvider.RunOnUIAsync(() =>
                            {
                                CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IHpcrService>()
                                    .OnMSAuthResponse(dialogTarget);
                            });
                        }

                        if (navigationService.IsNavigatedViewModelMediaLibaryRootVM()
                            || navigationService.IsCurrentPageHomePage()
                            || navigationService.IsCurrentPageMyScheduleView())
                        {
                            UIDispatcherProvider.RunOnUIAsync(() =>
                            {
                                CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Services.IMSIntegrationAuthService>()
                                    .OnMSAuthResponse(dialogTarget);
                            });
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logWrapper.WriteException(ex);
        }
        finally
        {
            _argProgressedLock.Release();
        }
    }
    #endregion

    #region External Start -> Call Window
    /// <summary>
    /// For external launches: when the launch corresponds to an already-started call, show the in-call window
    /// via HpcrService.StartCallModeForMeeting.
    /// </summary>
    private async Task TryShowCallModeForExternalStart()
    {
        var sessionContext = CommonServiceLocator.ServiceLocator.Current.GetInstance<SessionContextProvider>();
        string callId = sessionContext.MeetingContext.CallId;
        string meetingId = sessionContext.MeetingContext.MeetingId;
        string tortenexMeetingId = sessionContext.MeetingContext.TortenexMeetingId;

        // A start event means the context has a MeetingId but no TortenexMeetingId. For example,
        // MeetingId "m1", an empty TortenexMeetingId and CallId "c1" lead to
        // StartCallModeForMeeting("c1"). If TortenexMeetingId is set, or CallId is empty, the
        // method returns without showing anything.
        var isStartEvent = string.IsNullOrEmpty(tortenexMeetingId) && meetingId.IsSomething();

        _logWrapper.Info(
            $"TryShowCallModeForExternalStart: MeetingId='{meetingId}', TortenexMeetingId='{tortenexMeetingId}', CallId='{callId}', isStart={isStartEvent}.");

        if (!isStartEvent || string.IsNullOrEmpty(callId))
        {
            return;
        }

        try
        {
            // Failures here are logged and swallowed, so the main flow that ran before is not
            // affected.
            bool shown = await CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IHpcrService>()
                .StartCallModeForMeeting(callId);
            _logWrapper.Info($"TryShowCallModeForExternalStart: StartCallModeForMeeting(CallId='{callId}') returned {shown}.");
        }
        catch (Exception ex)
        {
            _logWrapper.WriteException(ex);
        }
    }

    #endregion
}
