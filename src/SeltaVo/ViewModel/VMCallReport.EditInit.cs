/*
 * Sets up a call report view model for editing: it builds the launch-media and sign commands,
 * trims picklists of fields pulled in from account, address or TSF records, runs the sign flow and
 * performs post-load initialization. postInitForEdit loads related records, addresses, receivers
 * and samples, then subscribes handlers so sample, promotion and detail changes re-run
 * RefreshIsSignEnabled. SignAction branches on IsGroupUnique: a normal call is validated and sent
 * to a signature page or a signee flyout, while a unique group call is only validated and signs
 * through a child call built for the chosen attendee. postInitForEditInProgress is true while
 * postInitForEdit runs.
 */
#nullable enable
using Metadata.MelneDor.Common.MetadataProvider.VaultObject.Objects.Managed.Call__v;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using ReactiveUI;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using Microsoft.UI;
using Tortenex.CrmDesktop.Common;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.UI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.WinUI.Extensions;
using DynamicData;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Views.MediaServices;
using SeltaVo.Service;
using SeltaVo.Service.RemoteMeeing;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Call;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Call.TDDD;
using SeltaVo.ViewModel.Core;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.User;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel.Location;
using SeltaVo.View.Pages.Call;
using Tortenex.CrmDesktop.SynoTor.RestClients;
using SeltaVo.ViewModel.Call.MIFF;
using SeltaVo.Model.MIFF;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.ViewModel.Dialog;
using DataModelsShared.Miff;
using MelneDor.Common;
using MelneDor.Common.Settings;
using Metadata.MelneDor.Common.Mvvm.MetadataConstants;
using Metadata.MelneDor.Common.MetadataProvider;
using Metadata.MelneDor.Common.MetadataProvider.VaultObject.Managed;
using System.Linq.Expressions;
using CommonServiceLocator;



namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {
        /// <summary>
        /// Builds the launch-media and sign commands on top of the base commands; each command's
        /// can-execute follows a property through WhenAnyValue, so setting IsLaunchMediaEnabled or
        /// IsSignEnabled enables or disables the matching button.
        /// </summary>
        internal override void CreateVMCommands()
        {
            IsLaunchMediaEnabled = true;
            // The submit button is hidden when this view model is in child call mode.
            SubmitCmdVM.IsShowing = !IsChildCallMode;

            base.CreateVMCommands();

            RefreshDeleteStatus();
            // IsEditable() is passed to the launch-media command, while the sign command gets no
            // such argument.
            LaunchMediaCmdVM = new VMCommand(ReactiveCommand.Create(LaunchMediaAction, this.WhenAnyValue(vm => vm.IsLaunchMediaEnabled)), "launch_media__v", GetLaunchMediaButtonLabel(), KnownCommand.LaunchMedia, IsEditable());
            // The sign command takes the clicked Button as its parameter so SignAction can anchor
            // a signee flyout to it; the lambda returns Unit.Default only to fit the
            // Button-to-Unit command signature.
            SignCmdVM = new VMCommand<Button, Unit>(ReactiveCommand.Create<Button, Unit>(b => { SignAction(b); return Unit.Default; }, this.WhenAnyValue(vm => vm.IsSignEnabled)), "sign__v", GetSignButtonLabel(), KnownCommand.Sign);
        }

        /// <summary>
        /// After the base fills the picklist, pull-in fields drop entries that the source record's
        /// picklist no longer offers, so a value copied from an account, address or TSF cannot be
        /// chosen once the source stops supporting it.
        /// </summary>
        internal override void populatePicklist(global::Metadata.SeltaVo.Metadata.VaultObject.Field field, ref ObservableCollection<TortenexPicklistEntry> coll, bool toAddCurrentValue)
        {
            base.populatePicklist(field, ref coll, toAddCurrentValue);

            if (SeltaVo.Model.MCall.IsCallPullInFields(field.Name))
            {
                string sourceField = null;
                string objectName = null;
                // The field name prefix selects both the source mapping and the source object; a
                // name with no matching prefix, or one missing from its mapping, leaves
                // sourceField or objectName null and the picklist is left as the base built it.
                if (field.Name.StartsWith("zvod_acc_") && MetadataProvider.GetCallFieldsPullinFromAccount().TryGetValue(field.Name, out sourceField))
                {
                    objectName = "account__v";
                }
                else if (field.Name.StartsWith("zvod_adp_") && MetadataProvider.GetCallFieldsPullinFromParentAddress().TryGetValue(field.Name, out sourceField))
                {
                    objectName = "address__v";
                }
                else if (field.Name.StartsWith("zvod_ads_") && MetadataProvider.GetCallFieldsPullinFromShipToAddress().TryGetValue(field.Name, out sourceField))
                {
                    objectName = "address__v";
                }
                else if (field.Name.StartsWith("zvod_tsf_") && MetadataProvider.GetCallFieldsPullinFromTSF().TryGetValue(field.Name, out sourceField))
                {
                    objectName = "tsf__v";
                }

                if (sourceField != null && objectName != null)
                {
                    Field sourceFieldObject = MetadataProvider.GetObjectField(sourceField, objectName, true);
                    // Only the values of the source picklist are kept, as a set, for the matching
                    // below.
                    HashSet<string> sourcePicklistEntries = MetadataProvider.GetTortenexPicklistEntries(sourceFieldObject, objectName).Select(x => x.Value).ToHashSet();

                    HashSet<string> destinationPicklistEntries = new();
                    List<TortenexPicklistEntry> destinationPicklistEntriesToCheck = new();

                    foreach (var destinationPicklistEntry in coll)
                    {
                        // An entry is kept when its value is in the source set or when its label
                        // is the none placeholder, so the empty choice always survives.
                        if (sourcePicklistEntries.Contains(destinationPicklistEntry.Value) || MessageManager.StringNone == destinationPicklistEntry.Label)
                        {
                            // Full match - both label and value are the same in source and destination
                            destinationPicklistEntries.Add(destinationPicklistEntry.Value);
                            // Removing the matched value means the suffix check below compares
                            // only against source values that no destination entry matched
                            // exactly.
                            sourcePicklistEntries.Remove(destinationPicklistEntry.Value);
                        }
                        else
                        {
                            // Need to check if the item was already used.
                            // Checks for the items that still showing source information.
                            // This can happen when user selects an item from source, then changes the source.
                            // Items that already pulled in most cases are correct.
                            destinationPicklistEntriesToCheck.Add(destinationPicklistEntry);
                        }
                    }

                    // Example: with source values {A, B} and destination entries A and X, A is
                    // kept and removed from the set, X is checked against the suffix-stripped form
                    // of B alone, and X is removed unless both strip to the same name.
                    var sourcePicklistEntriesWithNoSuffix = sourcePicklistEntries.Select(x => ApiNameSuffixHelper.RemoveFieldSuffix(x)).ToHashSet();
                    var picklistEntriesToRemove = destinationPicklistEntriesToCheck.Where(x => !sourcePicklistEntriesWithNoSuffix.Contains(ApiNameSuffixHelper.RemoveFieldSuffix(x.Value)));
                    coll.RemoveMany(picklistEntriesToRemove);
                }
            }
        }
        public bool IsMyFavoriteEnabled { get; private set; } = false;

        /// <summary>
        /// Entry point of the sign command; sender is the button that raised it and is used only to
        /// anchor the signee flyout.
        /// </summary>
        private void SignAction(Button? sender = null)
        {
            // While an asynchronous signature request is still open the call cannot be signed
            // again; the user sees an informational modal and nothing else happens.
            if (!string.IsNullOrWhiteSpace(Call.signature_request_uuid__v))
            {
                OpenSingleButtonModal(VmCallAsyncSignatureRequestBanner.SignatureRequestActiveTitleLabel,
                                        VmCallAsyncSignatureRequestBanner.SignatureRequestActiveTextLabel,
                                        CommonMessageManager.OKMessage);
                return;
            }

            // Records Sign as the current command before any validation runs.
            CommandName = KnownCommand.Sign;

            if (IsGroupUnique == false)
            {
                // The signature type has to be set before ValidateCallSignable and the switch
                // below read it.
                InitSignatureType();
                if (ValidateCallSignable())
                {
                    // Normal sign call flow:
                    switch (SignatureType)
                    {
                        // Customer signatures go to the remote signature page when remote or async
                        // remote signing is enabled and remote validation passes; otherwise they
                        // fall back to the local signature page, and both paths return here.
                        case eCallSignatureType.Customer:
                            if (SignatureUtils.IsRemoteSignatureEnabled(Account, SignatureUtils.IsRemoteMeetingActive(this), _call) || SignatureUtils.IsAsyncRemoteSignatureEnabled(Account, _call))
                            {
                                if (ValidateCallRemoteSignable())
                                {
                                    // The remote page gets its translation, signature and meeting
                                    // services from the service locator, plus the call's remote
                                    // meeting id.
                                    NavigationService.Navigate("CallRemoteSignaturePage",
                                    new VMRemoteSignaturePage(
                                        this,
                                        ServiceLocator.Current.GetInstance<IRemoteMeetingTranslationService>(),
                                        new VMRemoteSignature(new RemoteSignatureController(
                                            ServiceLocator.Current.GetInstance<ICrmDesktopRemoteSignatureService>(),
                                            ServiceLocator.Current.GetInstance<IRemoteMeetingServiceAPI>(),
                                            Call.tortenex_remote_meeting_id__v))));
                                    return;
                                }
                            }
                            NavigationService.Navigate("CallSignaturePage", new VMSignaturePage(this));
                            return;
                        // Canvasing and device-user signatures leave the switch and continue into
                        // signee selection below.
                        case eCallSignatureType.Canvasing:
                        case eCallSignatureType.DeviceUser:
                            break;
                    }
                    // this could also be a normal Call with 0 or 1 Attendee
                    // if there are more the user must select a Singee:
                    UpdateAvailableSignees();
                    // With exactly one signee, or a call that already has a signature date, the
                    // signature page opens directly. Example: an already signed call with three
                    // signees opens the page without marking any signee, and zero signees with no
                    // signature date does nothing.
                    if ((_availableSignees.Count == 1) || (Call.signature_date__v != null))
                    {
                        // only Call2: sign right away because there is only one Signee
                        // of if it was already signed and user wants to update the Signature
                        if (_availableSignees.Count == 1)
                        {
                            _availableSignees[0].Signee = true;
                        }
                        NavigationService.Navigate("CallSignaturePage", new VMSignaturePage(this));

                    }
                    else if (_availableSignees.Count > 1)
                    {
                        // We don't know which Attendee is the Signee several choices -> open Popup
                        var flyoutPlacement = (sender?.DataContext as ActionItem)?.FlyoutPlacementModeOverride ?? FlyoutPlacementMode.BottomEdgeAlignedRight;
                        // Create a Flyout anchored to the Button.
                        var flyout = new Flyout()
                        {
                            Placement = flyoutPlacement,
                            AreOpenCloseAnimationsEnabled = false,
                            FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style
                        };
                        flyout.Content = new SelectSignee(this, flyout);
                        // The flyout is attached to the button, not shown directly; SelectSignee
                        // receives both this view model and the flyout.
                        sender!.Flyout = flyout;
                    }
                }
            }
            else // IsParentCall == true -> do not save the parent just validate it
            {
                // Unique group calls validate the parent call but never save it; signing happens
                // on a child call.
                if (ValidateParentCall()) // but first validate Parentcall
                {
                    UpdateAvailableSignees();

                    // Several signees require a button to anchor the selection flyout; with no
                    // sender this branch is skipped.
                    if (sender != null && _availableSignees.Count > 1) // multiple Attendees?
                    {
                        var flyoutPlacement = (sender?.DataContext as ActionItem)?.FlyoutPlacementModeOverride ?? FlyoutPlacementMode.BottomEdgeAlignedRight;
                        // We don't know which Attendee is the Signee several choices -> open Popup
                        var flyout = new Flyout()
                        {
                            Placement = flyoutPlacement,
                            AreOpenCloseAnimationsEnabled = false,
                            FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style
                        };
                        flyout.Content = new SelectSignee(this, flyout);
                        sender.Flyout = flyout;
                    }
                    else if (_availableSignees.Count == 1) // only one Attendee
                    {
                        _availableSignees[0].Signee = true;

                        // Signee selecteted could invalidated the call.
                        // E.g. need samples to be signed
                        // Validate the call.

                        var newCall = CreateChildCallVM(_availableSignees[0], true, true); //save the child call without changing the parent
                        // The child call is built for the single attendee and flagged so its page
                        // offers a way back to the parent call.
                        newCall.ReturnToParentcall = true; // there should be a back button to return to parent
                        // On success the signature page opens for the child call; on failure each
                        // child error is copied both to the signee's Errors list and to this
                        // call's record errors.
                        if (newCall.ValidateCallSignable())
                        {
                            NavigationService.Navigate("CallSignaturePage", new VMSignaturePage(newCall));
                        }
                        else
                        {
                            foreach (string str in newCall.RecordErrors)
                            {
                                _availableSignees[0].Errors.Add(str);
                                AddRecordError(str);
                            }
                        }
                    }
                }
            }
        }

        #region Init

        /// <summary>
        /// Called when a CLM session ends: stamps GPS, records Save as the current command, then
        /// validates and saves. It returns true only if both succeed, and DoSave is not reached
        /// when validation fails.
        /// </summary>
        public bool SignalCLMEnded()
        {
            doCLMGPSStamping();
            CommandName = KnownCommand.Save;
            if (Validate(false, false) && DoSave(false))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Nothing changes unless sample opt-in consent is active and the entity is a person
        /// account; then an invalid opt-in gives "Invalid", and otherwise the result follows
        /// sample_status__v of the receiver sample address in child call mode or of the call
        /// address, with a missing address giving "Invalid".
        /// </summary>
        public void initSampleOptInStatus()
        {
            if (IsSampleOptInConsentActive && Entity != null && Entity.IsPersonAccount)
            {
                if (!Entity.SampleOptInStatusVM.HasValidSampleOptIn)
                {
                    SampleOptInStatus = "Invalid";
                }
                else
                {
                    //if child call, check on receiver address, else check on parent address.
                    if (IsChildCallMode)
                    {
                        SampleOptInStatus = "Valid".Equals(ReceiverSampleAddr?.sample_status__v) ? "Valid" : "Invalid";
                    }
                    else
                    {
                        SampleOptInStatus = "Valid".Equals(CallAddress?.sample_status__v) ? "Valid" : "Invalid";
                    }
                }
            }
        }

        /*
		 * populate calldetails, call samples, keymesages,
		 * participants and callobjectives.
		 */
        private void loadRelatedObjects()
        {
            // initProductsInSignedCall runs after the load steps above it because it reads
            // CallDetails and the sample collections.
            loadCallDetails();

            loadCallSamples();

            loadCallKeyMessages();

            loadCallClickstreams();

            loadCallObjectives();

            initCallDiscussion();

            initMedicalDiscussion();

            initCallFollowups();

            initProductsInSignedCall();

            InitCommercialInsights();

            loadMIFFs();
        }

        /// <summary>
        /// Completes edit setup after the call is loaded; postInitForEditInProgress marks the span
        /// between its first and last statements.
        /// </summary>
        public void postInitForEdit()
        {
            postInitForEditInProgress = true;
            initMySetup();

            RepoVMCallReport.InitCallProducts(this);
            initKeyMessages();

            // Attendees are either initialized now or deferred, depending on DeferAttendeeInit.
            if (DeferAttendeeInit)
                DeferInitAttendees();
            else
                initAttendees();
            initAvailableReceivers();
            //add gps stamping to call
            if (!IsCallCreatedFromCLM && VMCallUtils.IsEnableLocationServicesActive && VMCallUtils.HasFLSToSubmitLocationFields)
            {
                // Location services start only for calls not created from CLM; SignalCLMEnded
                // stamps GPS through doCLMGPSStamping instead.
                GeolocatorUtils.startLocationServices();
            }
            loadRelatedObjects();
            // Call address, parent address and sample receiver are set up after
            // loadRelatedObjects, and UpdateCallAddress runs between the address initializers and
            // the receiver setup.
            initCallAddress();
            initParentAddress();
            UpdateCallAddress();
            initSampleReceiver();
            initStateDistribAddres();
            InitRelatedOrders();
            if (IsEditMode())
            {
                // Sample limits and quantities are refreshed only in edit mode.
                VMCallUtils.UpdateSampleLimitsAndQuantities(this);
            }
            if (IsChildCallMode)
            {
                // Child calls also set up their sample address and child-call address.
                initSampleAddress();
                InitChildCallModeAddress();
            }

            updateEnableSampleSelect();
            // The sign state is computed once here; the handlers below recompute it whenever these
            // collections change.
            RefreshIsSignEnabled();
            _callBRCSamples.CollectionChanged += (object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
            {
                RefreshIsSignEnabled();
            };

            _callSamples.CollectionChanged += (object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
            {
                RefreshIsSignEnabled();
            };

            _callAltSamples.CollectionChanged += (object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
            {
                RefreshIsSignEnabled();
            };

            _callHVPromotions.CollectionChanged += (object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
            {
                RefreshIsSignEnabled();
            };

            // Call detail changes affect signing only when Detailing_SignDetails is on, so the
            // detail handler is added only then.
            if (Detailing_SignDetails)
            {
                CallDetails.CollectionChanged += (object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
                {
                    RefreshIsSignEnabled();
                };
            }

            // Further changes to the call record are handled in Call_PropertyChanged from here on.
            Call.PropertyChanged += Call_PropertyChanged;
            // The unique group flag on the record is written to match IsGroupUnique each time the
            // view model is initialized.
            if (IsGroupUnique)
            {
                Call.zvod_unique_group_activities__v = true;
            }
            else
            {
                Call.zvod_unique_group_activities__v = false;
            }
            SetDefaultBusinessAccountLocationIfNeeded();
            // The business location wizard is created after the default business account location
            // has been set.
            _businessLocationWizard = new VMCallTDDDWizard(this);
            // Keeps only the date part of the call date, or null when the call has no date.
            InitialCallDate = Call.call_date__v?.Date;
            postInitForEditInProgress = false;
        }
        /// <summary>
        /// Sample selection is allowed only while the call is unsigned and the sample UI is not
        /// locked; the quantity lock is refreshed at the same time.
        /// </summary>
        private void updateEnableSampleSelect()
        {
            EnableSampleSelect = !Call.IsSigned() && !CallDataSamples.IsSampleUiLocked();
            CallDataSamples.UpdateIsSampleQuantityLocked();
        }

        /// <summary>
        /// Outside edit mode nothing happens. Otherwise both lists are cleared, and for a signed
        /// call they are refilled with the product ids of every call detail and of every sample,
        /// alternative sample, promotion, BRC and other sample line; an unsigned call leaves them
        /// empty.
        /// </summary>
        private void initProductsInSignedCall()
        {
            if(!IsEditMode())
            {
                return;
            }
            
            DetailProductsInSignedCall.Clear();
            SampleProductsInSignedCall.Clear();
            if(_call.signature_date__v != null)
            {
                foreach(var callDetail in CallDetails)
                {
                    DetailProductsInSignedCall.Add(callDetail.Product.id);
                }

                foreach(var sample in _callSamples)
                {
                    SampleProductsInSignedCall.Add(sample.Product.Product.id);
                }

                foreach (var sample in _callAltSamples)
                {
                    SampleProductsInSignedCall.Add(sample.Product.Product.id);
                }

                foreach (var sample in _callHVPromotions)
                {
                    SampleProductsInSignedCall.Add(sample.Product.Product.id);
                }

                foreach (var sample in _callBRCSamples)
                {
                    SampleProductsInSignedCall.Add(sample.Product.Product.id);
                }

                foreach (var sample in _callPromotions)
                {
                    SampleProductsInSignedCall.Add(sample.Product.Product.id);
                }

                foreach (var sample in _callOtherSamples)
                {
                    SampleProductsInSignedCall.Add(sample.Product.Product.id);
                }
            }
        }
        #endregion
    }
}
