using DynamicData;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

using CommonServiceLocator;

using SQLite;

using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Services.Collections;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.Universal.Commands;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.VelreVoModel.Biz;
using Tortenex.CrmDesktop.VelreVoModel.Grouping;
using Tortenex.CrmDesktop.VelreVoModel.Processor;
using Tortenex.CrmDesktop.VelreVoModel.Rules;
using Tortenex.CrmDesktop.SynoTor.Context;
using Tortenex.CrmDesktop.SynoTor.Service.MedicalInqFF;
using Tortenex.CrmDesktop.SynoTor.UserContext;
using Tortenex.CrmDesktop.SynoTor.UserContext.Entities;
using Tortenex.CrmDesktop.SynoTor.UserContext.Services;
using Tortenex.CrmDesktop.SeltaVoNavigation;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Services;
using MelneDor.Common.ViewModel;

using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Resources;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.Utils.Custom;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Call.CampaignSample2;
using SeltaVo.ViewModel.Call.CLM;
using SeltaVo.ViewModel.Call.CLM.VisualAid;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Expense;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.MedicalInqFF;
using SeltaVo.ViewModel.Remote.Shared;
using SeltaVo.ViewModel.SignatureControl;
using SeltaVo.Views.Call;
using SeltaVo.Views.Call.RemoteCall;
using SeltaVo.Views.Messages;

using SeltaVoUniversal;
using SeltaVoUniversal.Plugins;

namespace SeltaVo.ViewModel
{
	public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
	{

		public async Task SignNow()
		{			
			// The order matters: the signature is applied first, then the datetime override reads
			// signature_date__v, and the GPS stamp is taken before the single save that persists
			// all of them.
			_call.SignNow();


			// Update datetime_override based on the date of the signature and not leave it with the initial 'call_datetime' value.
			CheckAndUpdateDateTimeOverride();

			CallAsyncSignatureBanner?.UpdateSignatureStatus();

			await DoSignatureGPSCoordinateStamping();

			// If the save fails, no success pill is shown and no navigation happens.
			if (!DoSave(false))
				return;

			this.OpenSuccessPill(KnownCommand.Sign);

			// Ask to see if we want to resend email recommendations--do not send when this is called from CLM
			if (!ReturnToCLMAfterSign())
			{
				VMCallReport nextVMCall;
				// A child call goes back to the saved return state, else to its parent view model,
				// else opens a fresh edit view of itself. Only when none of these applies does it
				// fall through to the shared Navigate below.
				if (IsChildCallMode)
				{
					if (ReturnToParentcall && ReturnState != null)
					{
						NavigationService.NavigateTo(ReturnState);
						return; // No need to navigate.
					}
					else if (ReturnToParentCallAfterSign)
					{
						NavigationService.Navigate("call2__v", ParentVM);
						return; // No need to navigate.
					}
					else
					{
						nextVMCall = CreateChildCallVMAfterSave(eObjectState.Edit);
					}
				}
				else
				{
					// instead of going into readonly on a newly signed call - go into edit
					nextVMCall = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
						.CreateInstance(Model.id, "call2__v", Model.object_type__v, eObjectState.Edit, CreateEmailInfoParam()) as VMCallReport;
					if (ReturnState != null)
					{
						// Carries the caller's return state over to the new edit view model so
						// that leaving it still ends at the original screen.
						nextVMCall.ReturnState = ReturnState;
					}
				}
				NavigationService.Navigate("call2__v", nextVMCall);
			}
		}

		/// <summary>
		/// Clears the remote-signature fields, then saves and shows a Save pill rather than a Sign
		/// pill.
		/// </summary>
		public void CancelAsyncSignRemote()
		{			
			_call.signature_captured_remotely__v = false;
			_call.remote_signature_attendee_name__v = null;
			_call.signature_date__v = null;
			_call.signature_timestamp__v = null;

			DoSave(false);
			OpenSuccessPill(KnownCommand.Save);
		}

		public async Task SignRemote(DateTime signDateTime, string signeeName, bool isAsyncSignature)
		{			
			_call.SignRemote(signDateTime, signeeName, isAsyncSignature);

			// Update datetime_override based on the date of the signature and not leave it with the initial 'call_datetime' value.
			CheckAndUpdateDateTimeOverride();

			CallAsyncSignatureBanner?.UpdateSignatureStatus();

			// The DoSave result is ignored here, so the Sign pill is shown even when the save
			// fails.
			DoSave(false);
			OpenSuccessPill(KnownCommand.Sign);
		}

		public void StampAsyncSign(string signatureUUID)
		{			
			_call.signature_request_uuid__v = signatureUUID;
			CallAsyncSignatureBanner?.UpdateSignatureStatus();
			DoSave(false);
		}

		public void ClearAsyncSignatureRequest()
		{
			VmRemoteSignature.Value.ClearSignature();
			_call.signature_request_uuid__v = string.Empty;
			RequestReceipt = false;
			CallAsyncSignatureBanner?.UpdateSignatureStatus();
			DoSave(false);
		}

		private async Task DoSignatureGPSCoordinateStamping()
		{
			// Location is stamped only when location services are enabled and the user has field
			// access to the signature location fields.
			if (VMCallUtils.IsEnableLocationServicesActive && VMCallUtils.HasFLSToSignatureLocationFields)
			{
				await GeolocatorUtils.getLocationUpdate();
				// Coordinates are written only after a successful read, but the status is always
				// recorded, so a failed lookup still stores its status.
				if (GeolocatorUtils.IsLocationServiceRead)
				{
					_call.signature_location_latitude__v = GeolocatorUtils.LocationServiceLatitude.Value;
					_call.signature_location_longitude__v = GeolocatorUtils.LocationServiceLongitude.Value;
				}
				_call.location_services_status__v = GeolocatorUtils.LocationServiceStatus;
			}
		}

		internal bool ReturnToCLMAfterSign()
		{
			return false;
		}

		internal void InitSignatureType()
		{
			// Priority order: a sample call wins over detail-only signing, which needs at least
			// one call detail and the sign-details option; anything else is a plain
			// acknowledgement.
			if (IsSampleCall())
			{
				SignatureType = eCallSignatureType.SampleSignature;
			}
			else if (((CallDetails.Count > 0) && Detailing_SignDetails))
			{
				SignatureType = eCallSignatureType.DetailOnlySignature;
			}
			else
			{
				SignatureType = eCallSignatureType.CallAcknowlegement;
			}
		}

		private Dictionary<string, object> CreateEmailInfoParam()
		{
			// Returns null rather than an empty dictionary when no email info is selected.
			if (_selectedEmailInfo == null)
				return null;

			return new Dictionary<string, object>() { { SELECTED_EMAIL_INFO_PARAM, _selectedEmailInfo } };
		}

		private void CheckAndUpdateDateTimeOverride()
		{
			// The override runs only for a negative value, such as the default of -1 when the setting
			// is absent, as the sample limit check reads it; 0 or more keeps the original call_datetime.
			if (TortenexSettings.GetIntegerWithDefault("disable_call_datetime_overwrite__v", string.Empty, string.Empty, -1, "tortenex_settings__v") < 0)
			{
				Call.call_datetime__v = Call.signature_date__v;
				// A group parent pushes the signature date to its child calls and returns, so it
				// never reaches the child branch below; a group child updates its parent's call
				// date instead.
				if (IsGroupUnique)
				{
					UpdateChildCallDates(Call.signature_date__v);
					return;
				}
				if (IsGroupUniqueChild)
				{
					ParentVM.Call.call_datetime__v = Call.signature_date__v;
				}
			}
		}

		public MChildAccount ChildAccountRel
		{
			get
			{
				if (_call.References.ContainsKey("child_account__vr"))
					return _call.References["child_account__vr"] as MChildAccount;
				else
					return null;
			}
		}
		private void loadMIFFs()
		{
			if (!HasZvodMedicalInquiry)
				return;
			string userId = MetadataProvider.GetUserInfo().userId;
			// A new call builds its MIFF list from the account's fulfillments, or from the single
			// default MIFF when one was passed in. An existing call rebuilds its list from the
			// response children already on the call.
			if (VMState == eObjectState.Add)
			{
				// this is a new call with MIFFs. Generate the list of applicable MIFFs
				if (_defaultVMMIFF == null)
				{
					foreach (MMedicalInquiryFulfillment mff in RepoMedicalInqFF.getMedicalInqFFs(_call.account__v))
					{
						VMMedicalInqFF vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
							.CreateInstance(mff.id, "medical_inquiry_fulfillment__v", mff.object_type__v, eObjectState.Edit) as VMMedicalInqFF;
						vm.PostInitInstance();
						vm.Init(this, false);

						// Add existing MIFFs only if they don't have responses already
						// also handle cases where responses already exist when loading call with add state (may need to be made generic to all non-edit states?)

						// if we find a response that does not have an associated answer then do not add
						// this parent MIFF
						bool includeMIFF = true;
						// A fulfillment is skipped when this user owns a response to it that is
						// tied to an interaction and not yet completed.
						foreach (VMMedicalInqFFResponse vmResponse in vm.VMMedicalInqFFResponses)
						{
							if ((!String.IsNullOrEmpty(vmResponse.Response.interaction__v)) &&
								(vmResponse.Response.medical_inquiry_fulfillment_respo_status__v != "completed__v") &&
								(vmResponse.Response.ownerid__v == userId) &&
								(VMState == eObjectState.Add)) // Only add the MIFF if the call is new--allows user to resolve the MIFF from the interactions in other calls
							{
								includeMIFF = false;
								break;
							}
						}

						if (includeMIFF)
						{
							this._vmMIFFs.Add(vm);
						}
					}
				}
				else
				{
					_defaultVMMIFF.Init(this, true);
					_vmMIFFs.Add(_defaultVMMIFF);
				}
			}
			else
			{
				if (Call.GetChild("medical_inquiry_fulfillment_response__vr")!=null)
				{
					foreach (MMIFulfillmentResponse child in Call.GetChild("medical_inquiry_fulfillment_response__vr"))
					{
						// Ensure the parent is still there
						if (child.References.ContainsKey("medical_inquiry_fulfillment__vr"))
						{
							MMedicalInquiryFulfillment grandparent = child.References["medical_inquiry_fulfillment__vr"] as MMedicalInquiryFulfillment;
							VMMedicalInqFF vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
								.CreateInstance(grandparent.id, "medical_inquiry_fulfillment__v", grandparent.object_type__v, VMState) as VMMedicalInqFF;
							// The second argument passed to Init is true only when a default MIFF
							// was supplied to this call.
							vm.Init(this, _defaultVMMIFF != null);

                            _vmMIFFs.Add(vm);
                        }
					}
				}
			}
		}
		public bool ShowAttendeesInEdit()
		{
			return !IsPersonCall() || Attendees_PersonAllowAttendee;
		}
		private void loadChildCalls()
		{
			_childCalls.Clear();

			// The children are first copied into _childCalls, then indexed by account, user or
			// person id, checked in that order. A call that has an account is never indexed under
			// its user or person, and for duplicate ids the last call wins.
			var list = RepoCallReports.LoadChildCall(_call.id, _call.mobile_id__v, DataSvc, RelatedChildrenToSave());

			foreach (MCall call in list)
			{
				_childCalls.Add(call);
			}

			_idsInChildCalls.Clear();
			Dictionary<string, MCall> accountChildCalls = new Dictionary<string, MCall>();
			Dictionary<string, MCall> userCalls = new Dictionary<string, MCall>();
			Dictionary<string, MCall> personCalls = new Dictionary<string, MCall>();

			foreach (MCall call in _childCalls)
			{
				if (!string.IsNullOrWhiteSpace(call.account__v))
				{
					accountChildCalls[call.account__v] = call;
					_idsInChildCalls.Add(call.account__v);
				}
				else if (!string.IsNullOrWhiteSpace(call.user__v))
				{
					userCalls[call.user__v] = call;
					_idsInChildCalls.Add(call.user__v);
				}
				else if (!string.IsNullOrWhiteSpace(call.person__v))
				{
					personCalls[call.person__v] = call;
					_idsInChildCalls.Add(call.person__v);
				}
			}

			// Query for accounts referenced by child calls
            List<MAccount> accountIds = RepoCallReports.LoadAccountDetail(accountChildCalls.Keys);
            foreach (MAccount account in accountIds)
			{
				// Assumes every loaded account id is a key of accountChildCalls; the lookup throws
				// otherwise. The same applies to users and persons below.
				MCall call = accountChildCalls[account.id];
				MChildAccount childAccount = null;
				if (TortenexSettings.EnableChildAccount && call.References.ContainsKey("child_account__vr"))
				{
					childAccount = call.References["child_account__vr"] as MChildAccount;
				}
				VMCallEntity vmAttendee = new VMCallEntity(this, account, !account.ispersonaccount__v, childAccount);
				vmAttendee.Attending = true;
				vmAttendee.IsNewChildCallFromCLM = IsGroupUnique && IsCallLaunchedFromCLM;

                vmAttendee.InitAttendeeCall(call);
                
                // Business accounts referenced by child calls become locations; person accounts
                // become attendees.
                if (!account.ispersonaccount__v) 
				{
					this._locations.InsertByOrder(vmAttendee);
				}
				else
				{
					// For person accounts we are looking at the Attendees only, so we need to initialize the 
					// data relatated to signature collection
					if (call.signature_date__v != null && !IsGroupUnique)
					{
						this._call.signature_date__v = call.signature_date__v;
						this._call.signature_page_image__v = call.signature_page_image__v;
						this._call.signature__v = call.signature__v;
						this._call.signature_page_display_name__v = call.signature_page_display_name__v;
						this._call.signature_timestamp__v = call.signature_timestamp__v;
						vmAttendee.Signee = true;
						if (VMCallUtils.HasFLSToSignatureLocationFields)
						{
							this._call.signature_location_latitude__v = call.signature_location_latitude__v;
							this._call.signature_location_longitude__v = call.signature_location_longitude__v;
							this._call.location_services_status__v = call.location_services_status__v;
						}
					}
					this._attendees.InsertByOrder(vmAttendee);
				}
            }
			
            // Query for users referenced by child calls
            List<MUser> userIds = RepoCallReports.LoadUserDetail(userCalls.Keys);
            foreach (MUser user in userIds)
			{
				MCall call = userCalls[user.id];
				VMCallEntity vmAttendee = new VMCallEntity(this, user, null) { Attending = true, IsNewChildCallFromCLM = IsGroupUnique && IsCallLaunchedFromCLM };
				vmAttendee.InitAttendeeCall(call);
                _attendees.InsertByOrder(vmAttendee);
			}

            // Query for persons referenced by child calls
            List<MPerson> personIds = RepoCallReports.LoadPersonDetail(personCalls.Keys);
            foreach (MPerson person in personIds)
			{	
				MCall call = personCalls[person.id];
				VMCallEntity vmAttendee = new VMCallEntity(this, person, null) { Attending = true, IsNewChildCallFromCLM = IsGroupUnique && IsCallLaunchedFromCLM };
				vmAttendee.InitAttendeeCall(call);
                _attendees.InsertByOrder(vmAttendee);
			}
		}

		/// <summary>
		/// Initializes the <see cref="_locations"/> collection from the <see cref="_parentAccounts"/> list
		/// by removing the personal accounts, because they should not appear in the tracking location list 
		/// for a detail call.
		/// </summary>
		private void initLocations()
		{
			// Locations are built only for person-account calls.
			if (!_entity.IsPersonAccount)
				return;

			// when child accounts are enabled we can only use child accounts
			IEnumerable<MAccount> accountsToClone;
			if (!TortenexSettings.EnableChildAccount)
			{
				accountsToClone = _affiliatedAccounts.Union(_parentAccounts.Keys);
			}
			else
			{
				IEnumerable<MAccount> parentAccount = _parentAccounts.Keys;
				accountsToClone = parentAccount;
			}
			foreach (MAccount item in accountsToClone)
			{
				// For a business professional, only its primary parent qualifies as a location;
				// otherwise every non-person account qualifies. Accounts already present are not
				// added twice.
				if (!item.ispersonaccount__v && (Account.IsBussinesProfessional ? item.id == Account.primary_parent__v : true))
				{
					bool exist = this._locations.FirstOrDefault(x => x.Entity.id == item.id) != null;
					if (!exist)
					{
						MChildAccount childAccount = null;
						if (_parentAccounts.TryGetValue(item, out var obj) && obj is MChildAccount inner)
						{
							childAccount = inner;
						}
						VMCallEntity vmAttendee = new VMCallEntity(this, item, true, childAccount);
						this._locations.InsertByOrder(vmAttendee);
					}
				}
			}
		}

		private void initDefaultLocation()
		{
			if (!_entity.IsPersonAccount)
			{
				return;
			}

			if (IsChildCallMode)
				return;

			if (VMState == eObjectState.Add)
			{
				// In Add state a default location is picked only if business_account__v is on the
				// layout. The order of sources is: the child-account default, then the location
				// selector, then the primary parent, then the first location, unless the "default
				// call address none" setting applies.
				if (!MetadataProvider.IsControlOnLayout("call2__v", _call.object_type__v, "business_account__v"))
				{
					// If control is not visible on current page layout 
					return;
				}

				if (TortenexSettings.EnableChildAccount && _locations.Count > 0)
				{
					if (!string.IsNullOrEmpty(_defaultedLocationFromCA))
					{
                        CallLocation = _locations.FirstOrDefault(x => x.Entity.id == _defaultedLocationFromCA);
					}
					else if (_defaultedLocationFromLocationSelector != null && !_defaultedLocationFromLocationSelector.Equals(MAccount.AccountNone))
					{
                        CallLocation = _locations.FirstOrDefault(x => x.Entity.id == _defaultedLocationFromLocationSelector.id);
					}
					else
					{
						if (!TortenexSettings.GetBooleanWithDefault("default_call_address_none__v", false, "tortenex_settings__v"))
						{
							CallLocation = _locations.FirstOrDefault(x => x.Entity.id == Account.primary_parent__v);
							if (CallLocation == null)
								CallLocation = _locations.First(); 
						}
					}
				}
				// If CA is not enable set the default address default multi channel (by payer type)
				// OR If the call doesn't have a preferred account and we are editing a call child account
				else if (Account.IsBussinesProfessional)
					CallLocation = _locations.FirstOrDefault(x => x.Entity.id == Account.primary_parent__v);
				// ChLRE -- For LRE, set the Preffered Channel to the default location
				else if (Entity.AccountTSF != null && !string.IsNullOrEmpty(Entity.AccountTSF.preferred_account__v))
					CallLocation = _locations.FirstOrDefault(x => x.Entity.id == Entity.AccountTSF.preferred_account__v);

				if (CallLocation != null)
				{
					// A do-not-call account chosen as the default is cleared rather than selected.
					if ((CallLocation.Entity as MAccount).DoNotCall())
					{
						// do not call accounts are not allowed to be selected as location on a new call.
						CallLocation = null;
					}
					else
					{
						CallLocation.Attending = true;
					}
				}
            }
			else if (IsPersonCall() && !IsChildCallMode &&
				// Handle the default location for a Planned call
				 IsPlannedCall && TortenexSettings.EnableChildAccount && _locations.Count > 0 &&
					_defaultedLocationFromLocationSelector != null && !_defaultedLocationFromLocationSelector.Equals(MAccount.AccountNone))
			{
                if (_locations.FirstOrDefault(x => x.Entity.id == _defaultedLocationFromLocationSelector.id) != null)
				{
					// For a planned call whose selector location exists, that location becomes the
					// only attending one.
					foreach (var otherLocation in _locations)
					{
						otherLocation.Attending = false;
					}

                    _selectedLocation = _locations.FirstOrDefault(x => x.Entity.id == _defaultedLocationFromLocationSelector.id);
                    if (_selectedLocation != null)
                        _selectedLocation.Attending = true;
				}
			}
			else
			{
                _selectedLocation = _locations.FirstOrDefault(x => x.Attending);
			}

            // The child account is taken from the selected location paired with this call's
            // account.
            if (_selectedLocation != null)
				_entity.ChildAccount = MChildAccount.GetChildAccount(_selectedLocation.Entity.id, this.Account.id);
		}

		private void initStateDistribAddres()
		{
			// This method should be executed afterwards the initialization of the data involved (SampleDistributors, Locations, ...))
			if (string.IsNullOrEmpty(_call.state_distributor_address_id__v) || !IsStateDistribAddrEnabled)
				return;

			// Check from SampleDistributors first: current default address in call
			if (CallLocation != null)
			{
                // The address is looked up in the current location's state distributor addresses
                // first, and in CRM data only if it is not found there.
                MAddress addr = CallLocation.StateDistributorAddresses.FirstOrDefault(x => x.id == _call.state_distributor_address_id__v);
                if (addr != null)
                {
                    UpdateStateDistribAddress(addr, true);
                    return;
                }
            }

			// access CRM to out-of-sync data. In state distributors, but was removed from Sample Distributors
			MAddress crmAddr = (DataServiceUtils.GetObjectFromId("address__v", _call.state_distributor_address_id__v) as MAddress);
            UpdateStateDistribAddress(crmAddr, true);
        }
        /// <summary>
        /// To improve the speed of loading CallReport, postpone executing some slow processes till changes are needed.
        /// </summary>
        private void DeferInitAttendees()
		{
            initParentAccounts();
            initAffiliatedAccounts();
            initLocations();
			initDefaultLocation();
        }
        
		/// <summary>
		/// Initializes the <see cref="Attendees"/> collection.
		/// </summary>
		private void initAttendees()
		{
			// Skip if in mass detail mode
			if (IsMassDetailMode)
				return;

			_attendees.Clear();

            // Event calls and calls on the edit layout's medical event take attendees from child
            // calls. Other calls need parent and child accounts loaded before child calls, so that
            // attendees can be computed.
            if (IsEventCall())
            {
                loadChildCalls();
                initEventAttendees();
			}
			else
			{
				if (!string.IsNullOrEmpty(_call.medical_event__v) && MetadataProvider.IsFieldOnEditLayout("call2__v", RecordTypeId, "medical_event__v"))
				{
					initParentAccounts(); // needed to find locations
					loadChildCalls();
					initEventAttendees();
				}
				else
				{
					// Locations must be initilaized first to compute the applicable child accounts
					// It is required to compute child accounts to initialize attendees.
					initParentAccounts();
					initChildAccount();
					initAffiliatedAccounts();
					loadChildCalls();
				}
				initLocations();
				initDefaultLocation();

				IEnumerable<MAccount> accountsToClone;
				if (!TortenexSettings.EnableChildAccount)
				{
					accountsToClone = _affiliatedAccounts.Union(_childAccounts.Keys);
				}
				else
				{
					IEnumerable<MAccount> parentAccount = _childAccounts.Keys;
					accountsToClone = parentAccount;
				}
				// Candidates are sorted first, so attendees are inserted in account sort order;
				// toAddAttendee drops duplicates and non-person accounts.
				foreach (MAccount account in MAccount.Sort(accountsToClone))
				{
					if (toAddAttendee(account))
					{
						this._attendees.InsertByOrder(new VMCallEntity(this, account, null));
					}
				}
			}

			// if the AttendeeRequiredTargetField is on, remove any
			// non attendees that are not targets.
			if (Attendees_AttendeeTargetField)
			{
				List<VMCallEntity> toRemove = new List<VMCallEntity>();
				foreach (VMCallEntity active in _attendees)
				{
					if (!active.Attending)
					{
						// remove any accounts that aren't targets
						if (active.AccountTSF!=null)
						{
							if (!active.AccountTSF.my_target__v)
								toRemove.Add(active);
						}
						else
						{
							// a person account which is a non-attendee get remove
							toRemove.Add(active);
						}
					}
				}

				// only "remove" non-targets
				foreach (VMCallEntity active in toRemove)
				{
					_attendees.Remove(active);
				}
			}
		}

		internal MChildAccount GetChildAccount(MAccount account)
		{
			if (this._childAccounts.ContainsKey(account))
			{
				return this._childAccounts[account];
			}
			else
			{
				return null;
			}
		}

		private bool toAddAttendee(MAccount item)
		{
			if (item == null)
			{
				return false;
			}
			// Add only person HCPs
			if (!item.ispersonaccount__v)
			{
				return false;
			}
			// Remove attendee that already exists
			if (_attendees.FirstOrDefault(x => x.Entity.id == item.id) != null)
			{
				return false;
			}

            string activeBusProfId = MetadataProvider.GetActiveBusinessProfessionalObjectTypeId();
			// Filter child accounts based on current selected primary location
			if (activeBusProfId != string.Empty && Account != null)
			{
				if (Account.IsBussinesProfessional)
				{
					if((item.primary_parent__v != Account.primary_parent__v) || !item.IsBussinesProfessional)
                    {
						return false;
					}
					
				}
				else if (!Account.ispersonaccount__v)
				{
					// For HCO, located at the account level. Filter child accounts based on current selected primary location
					if (item.primary_parent__v != Account.id || !item.IsBussinesProfessional)
					{
						return false;
					}
				}
				else if (_selectedLocation != null && _selectedLocation.Entity.id != string.Empty)
				{
					if (!TortenexSettings.EnableChildAccount && (!item.IsBussinesProfessional || item.primary_parent__v != _selectedLocation.Entity.id))
					{
						// For Child Account disabled: filter child accounts based on current selected primary location
						return false;
					}

				}
				else if (item.object_type__v == activeBusProfId)
				{
					// For Child Account enabled: skip Business Professionals
					// BP should not be displayed if we are on a Person Account and no location is set.
					// Show Business Professionals later if we change the location ( if location is a person account )
					return false;
				}
			}
			return true;
		}

		public void UpdateAttendees()
		{
			// The current sample accounts are recorded before receivers are recomputed, since the
			// receiver list may change underneath them.
			foreach (CallSample call in _callPromotions)
				call.SavedAccount = call.Sample.account__v;
			foreach (CallSample call in _callOtherSamples)
				call.SavedAccount = call.Sample.account__v;
			foreach (CallSample call in _callHVPromotions)
				call.SavedAccount = call.Sample.account__v;

			initAvailableReceivers();
			updateOtherCallSamples();
			UpdateSampleReceiver();
			UpdateCallFollowups();
			InitCallActionItems();
			ResetCommercialInsightsPicklistEntries();
			RefreshIsSignEnabled();
		}

		private void initAvailableReceivers()
		{
			List<VMCallEntity> newReceivers = new List<VMCallEntity>();

			// if this is a person account, select the person as a receiver
			// and as the following
			if (IsPersonCall())
			{
				newReceivers.Add(_entity);
			}

			// add the selected receivers
			foreach (VMCallEntity entity in _attendees)
			{
				if (entity.Attending && entity.IsPersonAccount)
				{
					newReceivers.Add(entity);
				}
			}

			// remove any because they no longer exist
			for (int i = _availableReceivers.Count - 1; i >= 0; i--)
			{
				if (newReceivers.Contains(_availableReceivers[i]))
				{
					continue;
				}

				_availableReceivers.RemoveAt(i);
			}

			// add the new ones in order.
			for (int i = 0; i < newReceivers.Count; i++)
			{
				if (_availableReceivers.Contains(newReceivers[i]))
				{
					continue;
				}

				// the index can be greater than remove!
				if (i > _availableReceivers.Count)
				{
					_availableReceivers.Add(newReceivers[i]);
				}
				else
				{
					_availableReceivers.Insert(i, newReceivers[i]);
				}
			}

			// initialize when updating the attendees. since the available receivers
			// may have changed
			UpdateFollowups();
			InitExpenseEntities();
		}

		private void UpdateFollowups()
		{
			string userId = MetadataProvider.GetUserInfo().userId;

			// iterate and remove.
			for (int i = _followUps.Count - 1; i >= 0; i--)
			{
				VMFollowup followup = _followUps[i];
				// Followups owned by another user are left untouched unless this user can edit
				// them; a null owner counts as the current user's.
				if (followup.Followup.ownerid__v != null &&
					!followup.Followup.ownerid__v.Equals(userId) &&
					!followup.CanEdit)
				{
					continue;
				}

				// An unassigned followup (empty WhoId) goes to the first available receiver. With
				// no receivers at all, the empty WhoId matches no PersonId and the followup is
				// deleted below.
				if (followup.Followup.WhoId == string.Empty && _availableReceivers.Count >= 1)
				{
					followup.Followup.WhoId = _availableReceivers[0].PersonId;
				}
				else if (_availableReceivers.FirstOrDefault(x => x.PersonId == followup.Followup.WhoId) == null)
				{
					// delete the followup. must call delete on the SObject.
					followup.Followup.IsDeleted = true;
					_followUps.RemoveAt(i);
				}
			}
		}
	}
}
