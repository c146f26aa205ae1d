/*
 * Routes app-activation outcomes to the active call-report view model and tells that view model
 * when a CLM call ends. Its navigation and dispatcher services come from the service locator on
 * first use. After a Microsoft sign-in, OnMSAuthResponse asks the app to come to the front. On
 * success it resumes the Teams action the sign-in began with, and on failure it shows a dialog on
 * the UI thread. When the call report is not the current view, it brings the root window forward
 * instead.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.UI.Dispatching;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;

namespace Tortenex.CrmDesktop.SynoTor;

public class HpcrServiceBase
{
    /// <summary>
    /// Each BringToFront call pushes true through this subject.
    /// </summary>
    private Subject<bool> _bringToFrontRequestedSubject = new();
    private IObservable<bool> _bringToFrontRequested;
    /// <summary>
    /// Subscribers get a read-only view, built on first read, so only this class can emit.
    /// </summary>
    public IObservable<bool> BringToFrontRequested =>
        _bringToFrontRequested ?? (_bringToFrontRequested = _bringToFrontRequestedSubject.AsObservable());

    private INavigationServiceBase _navigationService;
    /// <summary>
    /// The service is resolved on the first read and reused after that.
    /// </summary>
    private INavigationServiceBase NavigationService => _navigationService ?? (_navigationService = ServiceLocator.Current.GetInstance<INavigationServiceBase>());

    private IUIDispatcherProvider _uiDispatcherProvider;
    private IUIDispatcherProvider UIDispatcherProvider => _uiDispatcherProvider ?? (_uiDispatcherProvider = ServiceLocator.Current.GetInstance<IUIDispatcherProvider>());

    public void BringToFront()
    {
        _bringToFrontRequestedSubject.OnNext(true);
    }

    public async Task OnMSAuthResponse(AppActivationTarget dialogTarget)
    {
        if (NavigationService.IsNavigatedViewModelVMCallReport() == true)
        {
            var hpcrVM = NavigationService.GetActiveHpcrVM();
            BringToFront();
            if (dialogTarget == AppActivationTarget.MSAuthSuccess)
            {
                // An entry point other than these three is ignored.
                switch (hpcrVM.MSAuthEntryPoint)
                {
                    case MSAuthEntryPoint.SwitchTo:
                        await hpcrVM.SwitchToMSTeamsAsync();
                        break;
                    case MSAuthEntryPoint.MeetNow:
                        hpcrVM.CommandMeetNowMSTeams.Execute(null);
                        break;
                    case MSAuthEntryPoint.Schedule:
                        hpcrVM.CommandScheduleMSTeams.Execute(null);
                        break;
                }
            }
            else if (dialogTarget == AppActivationTarget.MSAuthFail)
            {
                // The failure dialog is queued on the UI thread and not awaited.
                UIDispatcherProvider.RunOnUI(async () =>
                {
                    await hpcrVM.ShowFailedMSAuthDialog();
                }, DispatcherQueuePriority.Normal);
            }
        }
        else
        {
            ServiceLocator.Current.GetInstance<IWindowService>().BringRootToFront();
        }
    }

    public async Task<bool> CLMCallFinished()
    {
        //we need to get back on the UI thread for the following to avoid unobserved exceptions
        bool result = true;
        // This is awaited before result is returned, because the lambda assigns it.
        await UIDispatcherProvider.RunOnUIAsync(() =>
        {
            var hpcrVM = NavigationService.GetActiveHpcrVM();
            if (hpcrVM != null)
            {
                result = hpcrVM.SignalCLMEnded();
            }
        }, DispatcherQueuePriority.Normal);

        return result;
    }


}
