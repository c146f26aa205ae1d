using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Wrappers;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.EngageMeeting;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.SynoTor;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;
using SeltaVo.View.Call;
using SeltaVo.View.Email;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.ViewModel.MedicalInquiry;
using SeltaVo.ViewModel.MedicalInsights;
using MelneDor.Common.Applications.Models;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.Service
{
    /// <summary>
    /// Implementation of the IHpcrService that provides HPCR consumption specific services
    /// </summary>
    public class HpcrService : HpcrServiceBase, IHpcrService
    {
        public bool IsHpcrInitialized
        {
            get
            {
                return _isInitialized;
            }
        }

        private readonly INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
        private readonly IMetadataProvider _metadataProvider =  ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
        private readonly IViewModelBuilder _viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
        private readonly IDialogService _dialogService;
        private bool _isInitialized;
        private SemaphoreSlim _initLock = new SemaphoreSlim(1, 1);

        public HpcrService(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        /// <summary>
        /// Initializes the hpcr through executing the 'SignIn' method
        /// </summary>
        /// <returns></returns>
        public async Task<bool> InitializeHPCR(string arguments = null)
        {
            // The semaphore serialises concurrent callers so sign-in runs once; later callers wait
            // and then see the cached result.
            await _initLock.WaitAsync();

            try
            {
                // Only a successful sign-in is cached; a false result leaves the flag unset so the
                // next call tries again.
                if (_isInitialized)
                {
                    return true;
                }

                CommFunc.AppxLaunchedByProtocol = false;

                await ThreadingUtil.RunOnUIAsync(async () =>
                {
                    //SyncWindow has to be initialized on the ui thread
                    var syncWindow = SyncWindow.Instance;

                    _isInitialized = await ServiceLocator.Current.GetInstance<VMPageLogin>().SignIn(true);
                });

                return _isInitialized;
            }
            finally
            {
                // Released in finally so a sign-in exception cannot leave every later caller
                // waiting forever.
                _initLock.Release();
            }
        }

        /// <summary>
        /// Resets last sync's errors
        /// </summary>
        /// <returns></returns>
        public async Task ClearSyncErrors()
        {
            await ThreadingUtil.RunOnUIAsync(() => VMSyncWindow.Instance.ResetSync(true));
        }

        public async Task CreateCallReportAndLaunchMedia(string objectTypeId, Dictionary<string, object> initParams, bool triggerNavigation = true)
        {
            await ThreadingUtil.RunOnUIAsync(async () =>
            {
                var callReport = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                    .CreateInstance(null, "call2__v", objectTypeId, SeltaVo.Metadata.eObjectState.New, initParams) as VMCallReport;

                if (callReport != null)
                {
                    callReport.PostInitInstance();
                    await callReport.InitiateStartMedia(true, triggerNavigation);
                }
            });
        }

        /// <summary>
        /// Navigates to the Call Report by Call Id
        /// </summary>
        /// <param name="callId"></param>
        /// <returns></returns>
        public async Task NavigateToCallReport(string callId)
        {
            await ThreadingUtil.RunOnUIAsync(() =>
            {
                var viewModel = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                               .CreateInstance(callId, "call2__v", null, SeltaVo.Metadata.eObjectState.Edit) as VMCallReport;
                _navigationService.Navigate("call2__v", viewModel);
            });
        }
        /// <summary>
        /// Sets the call status to InProcess, navigates to the call report, and launches the Engage Meeting media.
        /// </summary>
        /// <param name="callId">The call to start.</param>
        /// <returns>True if the call is in call mode and False otherwise.</returns>
        public async Task<bool> StartCallModeForMeeting(string callId)
        {
            var logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
            var result = false;
            // The result is written inside the UI-thread delegate and read only after that await
            // completes, so it is false whenever the instance could not be built.
            await ThreadingUtil.RunOnUIAsync(async () =>
            {
                var vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                                .CreateInstance(callId,
                                            "call2__v",
                                            null,
                                            SeltaVo.Metadata.eObjectState.Edit)
                                as VMCallReport;
                logger.Info($"StartCallModeForMeeting: CreateInstance(CallId='{callId}') returned {(vm == null ? "null" : "a VMCallReport")}.");
                if (vm != null)
                {
                    vm.PostInitInstance();
                    result = await vm.SendLocalCallToHostApp(triggerNavigation: true);
                    logger.Info($"StartCallModeForMeeting: SendLocalCallToHostApp(CallId='{callId}') returned {result}.");
                }
            });
            return result;
        }

        /// <summary>
        /// Triggers navigation to a child entity when one exists.
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public async Task NavigateToChildEntity(string entityId)
        {
            await ThreadingUtil.RunOnUIAsync(() =>
            {
                var viewModel = GetCallReport();

                // GetCallReport can return null here, and then nothing is opened; the attendee is
                // opened only for a unique group with a non-empty id.
                if (viewModel != null && viewModel.IsGroupUnique && entityId.IsSomething())
                {
                    var attendee = viewModel.Attendees.FirstOrDefault(x => x.Entity.id == entityId);
                    attendee?.OpenEntity.Execute(null);
                }
            });
        }

        /// <summary>
        /// Launches media for the active call, does not support running in the background
        /// </summary>
        /// <returns></returns>
        public async Task<bool> TriggerLaunchMedia()
        {
            var retVal = false;

            await ThreadingUtil.RunOnUIAsync(async () =>
            {
                //Any non-call page should attempt to save and navigate back
                var page = GetCurrentNonCallVmBase();
                if (page != null)
                {
                    // A non-call page in edit mode must save first; on a failed save the page
                    // stays put and no media is launched.
                    if (page.IsEditMode() && !page.SaveWithoutNavigation())
                    {
                        //If data failed to save, don't navigate back and launch media
                        retVal = false;
                        return;
                    }
                    // Navigating back first makes the call report the current page, so
                    // GetCallReport below can find it.
                    page.NavigateBack();
                }

                var viewModel = GetCallReport();

                if (viewModel != null)
                {
                    retVal = await viewModel.InitiateStartMedia(false);
                }
            });

            return retVal;
        }

        /// <summary>
        /// Triggers a save on the active call
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Verified")]
        public async Task<bool> SaveCurrentCallReport(bool closeCall)
        {
            var retVal = true;

            // The non-call page is read before switching to the UI thread; the call report is
            // looked up again only after that page has navigated back.
            var vmBase = GetCurrentNonCallVmBase();

            if (vmBase != null)
            {
                await ThreadingUtil.RunOnUIAsync(() =>
                {
                    //Any non-call page should attempt to save and navigate back
                    if (vmBase.IsEditMode() && vmBase.SObjectName != "sent_email__v")
                    {
                        retVal = vmBase.SaveWithoutNavigation();
                    }

                    if (retVal)
                    {
                        vmBase.NavigateBack();
                    }
                });

                if (!retVal)
                {
                    return false;
                }
            }

            //If on signature, never save
            if (_navigationService.NavigatedViewModel is VMSignaturePage)
            {
                return false;
            }

            var viewModel = _navigationService.NavigatedViewModel as VMCallReport;

            if (viewModel != null)
            {
                await ThreadingUtil.RunOnUIAsync(() =>
                {
                    retVal = viewModel.SaveWithoutNavigation();

                    // Non-short-circuit AND: both sides are plain bools, so the result matches &&
                    // and GoBack runs only after a successful save with closeCall set.
                    if (retVal & closeCall)
                    {
                        _navigationService.GoBack();
                    }
                });
            }

            return retVal;
        }

        /// <summary>
        /// Executes the add key message sequence on the active call, if possible
        /// </summary>
        /// <param name="callKeyMessage"></param>
        /// <returns></returns>
        public async Task AddCallKeyMessageAsync(MCallKeyMessage callKeyMessage, string ThumbnailPath, HashSet<string> EntityIds = null)
        {
            await ThreadingUtil.RunOnUIAsync(() =>
            {
                if (callKeyMessage == null)
                {
                    return;
                }
                try
                {
                    var viewModel = GetCallReport();
                    if (viewModel == null)
                    {
                        return;
                    }

                    //Use the slide document if the feature flag is on
                    var clmConfigService = ServiceLocator.Current.GetInstance<IClmConfigService>();
                    // Which id is looked up depends on the document-model feature flag, so the
                    // same call key message can resolve to a slide document or a key message.
                    var keyMessageId = clmConfigService.IsClmDocumentModelEnabled() ? callKeyMessage.slide_document__v
                        : callKeyMessage.key_message__v;
                    var keyMessage = ServiceLocator.Current.GetInstance<ICustomPresentationService>().GetKeyMessages([keyMessageId]).FirstOrDefault();
                    viewModel.AddCallKeyFromCRMDesktop(keyMessage, callKeyMessage, ThumbnailPath, EntityIds);
                }
                catch { }
            });
        }

        /// <summary>
        /// Returns the current view model if it is edit mode and not a call
        /// </summary>
        /// <returns></returns>
        private VMBase GetCurrentNonCallVmBase()
        {
            var vmBase = _navigationService.NavigatedViewModel as VMBase;

            // Records with no object name count as neither call nor non-call and give null.
            if (vmBase != null && !string.IsNullOrEmpty(vmBase.SObjectName) && vmBase.SObjectName != "call2__v")
            {
                return vmBase;
            }

            return null;
        }

        /// <summary>
        /// Returns the most appropriate CallReport object which is associated with the current page
        /// </summary>
        /// <returns>VMCallReport i.e. best found match of the CallReport object if there is exist any. If the match is not found returns null.</returns>
        private VMCallReport GetCallReport()
        {
            // Later checks can override the earlier branches; the last match wins, except that an
            // order's ParentCallReport parameter returns at once.
            var pageType = _navigationService.GetCurrentPageOrFrameType();
            VMCallReport callReport = null;

            //View only sections will return the parent call, if it exists
            if (pageType == typeof(VerticalSectionPage)
                && _navigationService.NavigatedViewModel is VMCallReport)
            {
                var sectionCall = (VMCallReport)_navigationService.NavigatedViewModel;
                // On sub-pages the parent call is preferred, so content goes to the top-level call
                // rather than a nested one.
                callReport = sectionCall.ParentVM ?? sectionCall;
            }
            else if (pageType == typeof(SignaturePage) && _navigationService.NavigatedViewModel is VMSignaturePage)
            {
                var signatureCall = ((VMSignaturePage)_navigationService.NavigatedViewModel).VMCallReport;
                callReport = signatureCall.ParentVM ?? signatureCall;
            }
            else if (pageType == typeof(SamplesOptInPage) && _navigationService.NavigatedViewModel is VMSampleOptInPage)
            {
                var optInCall = ((VMSampleOptInPage)_navigationService.NavigatedViewModel).CallReport;
                callReport = optInCall.ParentVM ?? optInCall;
            }

            if (pageType == typeof(ApprovedEmailPage) && ApprovedEmailUtils.ApprovedEmailPageObject is ApprovedEmailPage mePage && mePage.BackState != null)
            {
                //Check if it's from or outside Call so that calling the SavePDF function from a call, while composing a ME, won't save the call.
                _ = mePage.BackState.ReturnVM is VMCallReport backVM && (callReport = backVM) != null;
            }

            if ((pageType == typeof(VerticalSectionPage) && _navigationService.NavigatedViewModel is VMMedicalInquiry medicalInquiryVm))
            {
                var inquiryCall = medicalInquiryVm.CallReport?.ParentVM ?? medicalInquiryVm.CallReport;
                // Walked up twice, so an inquiry two levels below the top call still resolves to
                // it.
                inquiryCall = inquiryCall?.ParentVM ?? inquiryCall;
                if (inquiryCall != null)
                {
                    callReport = inquiryCall;
                }
            }

            if ((pageType == typeof(VerticalSectionPage) && _navigationService.NavigatedViewModel is VMMedicalInsight vmMedicalInsight && vmMedicalInsight.CallReport != null))
            {
                callReport = vmMedicalInsight.CallReport.ParentVM ?? vmMedicalInsight.CallReport;
            }

            if ((pageType == typeof(VerticalSectionPage) || pageType == typeof(MasterDetailSectionPage)) && _navigationService.NavigatedViewModel is VMOrder vmorder)
            {

                if (vmorder.Parameters.TryGetValue("ParentCallReport", out var parentCallReport))
                {
                    if(parentCallReport is VMCallReport vmcallreport)
                    {
                        return vmcallreport;
                    }
                }

                if (vmorder.ReturnState != null)
                {
                    var returnState = vmorder.ReturnState;

                    if (returnState.ReturnVM is VMCallReport vm)
                    {
                        callReport = vm;
                    }
                    else if (returnState.SObject == "call2__v")
                    {
                        // When the order came from a call that is no longer held in memory, a
                        // fresh instance is rebuilt from the saved return state; it may be null if
                        // the cast fails.
                        callReport = _viewModelBuilder.CreateInstance(returnState.ModelId,
                            returnState.SObject,
                            returnState.RecordType,
                            returnState.State,
                            returnState.Parameters) as VMCallReport;
                    }

                    /* VMOrder has the return state to hold the response object as in that case, it doesn't hold the VMCall object as navigated source */
                }
            }

            return callReport;
        }

        /// <summary>
        /// Determines whether the 'Send MS Teams Invite' email below can be triggered the current context (e.g. HCP / account in meeting) or not. 
        /// </summary>
        /// <returns></returns>
        public bool CanSendMSTeamInviteEmail()
        {
            return VMEngageMeetingSchedule.IsSendInvitationsEnabled(ApprovedEmailEntryPoint.MSTeams);
        }

        /// <summary>
        /// Open the 'Send MS Teams Invite' email  dialog on UI thread
        /// </summary>
        public void OpenMSTeamsAE()
        {
            ThreadingUtil.RunOnUI(() =>
            {
                var viewModel = GetCallReport();
                viewModel?.SendTeamsAEInvite();
            });
        }

    }
}
