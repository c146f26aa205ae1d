/*
 * View model for one contract partner record. It finds the parent contract either from the
 * contract__vr navigation parameter or by loading it through contract__v, and shows the contract's
 * dates as short-date strings. It then routes save, cancel, delete, edit, activate and sign
 * actions. When the page was opened from a call objective, save and cancel report to that
 * objective first and return to the call report. For agreement contracts, edit and sign open the
 * parent contract rather than the partner, and delete can also remove the contract.
 * PostInitInstance sets ContractPartnerModel and ContractModel, which most members read, so it
 * must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Service;
using SeltaVo.Utils;
using System.Reflection;
using SeltaVo.ViewModel.Call;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Settings;
using SeltaVo.Localization;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.NotesAndAttachments;
namespace SeltaVo.ViewModel.Contracts
{
    public class VMContractPartner : VMBase
    {
        public MContractPartner ContractPartnerModel { get; set; }
        public MContract ContractModel { get; set; }
        public VMContract ContractVM { get; set; }

        string _contractStartDate;
        string _contractEndDate;

        public VMContractPartner() :
            base()
        {
            this.SObjectName = "contract_partner__v";
        }
        /// <summary>
        /// Starts true, so a freshly loaded partner can be activated if its model allows it; the
        /// setter also raises CanActivate because CanActivate reads this value.
        /// </summary>
        private bool _isUnlocked = true;
        public bool IsUnlocked
        {
            get
            {
                return _isUnlocked;
            }
            set
            {
                _isUnlocked = value;
                RaisePropertyChanged("IsUnlocked");
                RaisePropertyChanged("CanActivate");
            }
        }

        /// <summary>
        /// False after the activate command clears IsUnlocked; otherwise the model decides. It
        /// reads ContractPartnerModel, which is only assigned in PostInitInstance.
        /// </summary>
        public bool CanActivate
        {
            get
            {
                if (!IsUnlocked)
                    return false;
                return ContractPartnerModel.canActivate();
            }
        }

        public bool AllowUserSignature
        {
            get
            {
                // True only when user_signature__v is on the view layout for this partner's object
                // type.
                return MetadataProvider.IsFieldOnViewLayout("contract_partner__v", ContractPartnerModel.object_type__v, "user_signature__v");
            }
        }
        public string ContractStartDate
        {
            get
            {
                return _contractStartDate;
            }
            set
            {
                _contractStartDate = value;
                RaisePropertyChanged("ContractStartDate");
            }
        }
        public string ContractEndDate
        {
            get
            {
                return _contractEndDate;
            }
            set
            {
                _contractEndDate = value;
                RaisePropertyChanged("ContractEndDate");
            }
        }
        //Defines update settings in DataService and names used for each object record
        protected override void InitDataService()
        {
            base.InitDataService();
            // New records also select device_type__v and the two dates, so the values filled in by
            // PostInitInstance and DoSave are written on save.
            if (VMState == eObjectState.New) // Init new CP with device_type field.
            {
                DataSvc.SelectFields.Add("device_type__v");
                DataSvc.SelectFields.Add("start_date__v");
                DataSvc.SelectFields.Add("end_date__v");
            }
            //Add all properties of the base model to the select fields
            foreach (PropertyInfo element in typeof(SeltaVo.Model.MContractPartner).GetTypeInfo().DeclaredProperties)
            {
                DataSvc.SelectFields.Add(element.Name);
            }
        }

        public string CompanyName { get; private set; }
        public string LogoImage { get; private set; }
        public string Disclaimer { get; set; }

        /// <summary>
        /// The contract start date used in Contract UI.
        /// </summary>
        public DateTime? start_date__v { get; set; }

        /// <summary>
        /// The contract end date used in Contract UI.
        /// </summary>
        public DateTime? end_date__v { get; set; }

        internal override void PostInitInstance()
        {
            // A second call returns here when Initialized is already set, so the contract lookup
            // and date formatting are not repeated.
            if (Initialized)
            {
                return;
            }
            base.PostInitInstance();
            //if in new state this contract partner is being created so set device type field
            if (VMState == eObjectState.New && string.IsNullOrEmpty((Model as SeltaVo.Model.MContractPartner).device_type__v))
            {
                (Model as SeltaVo.Model.MContractPartner).device_type__v = "winmodern__v";
            }
            // Assigned after the device type default, so the value is set on the same model object
            // this property exposes.
            ContractPartnerModel = Model as MContractPartner;
            // A contract page passes its VMContract under contract__vr; that gives both the
            // contract model and the view model that receives validation errors.
            if (Parameters.ContainsKey("contract__vr"))
            {
                ContractVM = Parameters["contract__vr"] as VMContract;
                ContractModel = (Parameters["contract__vr"] as VMContract).Contract;
            }
            // Without that parameter, the contract is loaded by the id stored on the partner; if
            // neither exists, ContractModel stays null and the date strings stay unset.
            if (ContractModel == null && ContractPartnerModel != null && !string.IsNullOrEmpty(ContractPartnerModel.contract__v))
            {
                MContract contractModel = DataServiceUtils.GetObjectFromId("contract__v", ContractPartnerModel.contract__v) as MContract;
                ContractModel = contractModel;
            }

            if (ContractModel != null)//we need ContractModel
            {
                // Each date is cut to its date part and then formatted with the current culture's
                // short date pattern, so any time of day stored on the contract is never shown.
                string format = LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern;
                DateTime pDate;
                if (ContractModel.start_date__v != null)
                {
                    pDate = (DateTime)(ContractModel.start_date__v);
                    pDate = pDate.Date;
                    this.ContractStartDate = pDate.ToString(format);
                }
                if (ContractModel.end_date__v != null)
                {
                    pDate = (DateTime)(ContractModel.end_date__v);
                    pDate = pDate.Date;
                    this.ContractEndDate = pDate.ToString(format);
                }
            }
        }

        public bool CanSignTemplateAgreement()
        {
            // Avoid any signature on contracts that have its status different from "Saved" or without contract.
            return ContractModel != null && ContractModel.CanSignTemplateAgreement();
        }

        /// <summary>
        /// Returns to the appropriate screen on a cancel
        /// </summary>
        public override RelayCommand Commandcancel__v
        {
            get
            {
                // The call objective check comes first; otherwise cancel returns to ReturnState
                // when one is set, or to the previous page.
                return new RelayCommand(new Action(() =>
                {
                    VMCallObjectiveInCallReport callObjective;
                    bool launchedByCallObjective = CallObjectiveUtils.IsLaunchedByCallObjective(this, out callObjective);
                    if (launchedByCallObjective)
                    {
                        // cancelMode true tells the call objective helper that this is a cancel
                        // rather than a save.
                        CallObjectiveUtils.ContractPartnerSaveCancelOperation(callObjective, this.ContractPartnerModel, cancelMode: true);
                        CallObjectiveUtils.NavigateBackToCallReport(this, false);
                    }
                    //Normal flow (if no call objective identified)
                    else if (this.ReturnState != null)
                    {
                        this.NavigationService.NavigateTo(this.ReturnState);
                    }
                    else
                    {
                        this.NavigationService.GoBack();
                    }
                }));
            }
        }

        /// <summary>
        /// Delete model, including contract.
        /// </summary>
        public override void Delete(bool goBack)
        {
            // Merge status stays off during both deletes and is restored at the end from the
            // current navigation state.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            // A partner of an agreement contract takes the contract with it only while the
            // contract is saved__v or rejected__v; in other statuses only the partner is deleted.
            if (ContractModel != null && ContractModel.agreement__v)
            {
                if (ContractModel.contract_status__v == "saved__v" || ContractModel.contract_status__v == "rejected__v")
                {
                    DataSvc.Delete(ContractModel);
                    ActivityLog.updateActionLog("Delete", ContractModel.SObjName, "Delete " + ContractModel.SObjName + " with id " + ContractModel.id);
                    NotifyDataFetcher(ContractModel);
                    // The first pop removes this page; a second pop follows only when the page now
                    // on top is the contract page.
                    NavigationService.Pop();//pop the page, but not the View Model
                    if (NavigationService.Peek().SObject == "contract__v")
                    {
                        NavigationService.Pop();
                    }
                }
            }

            // The partner record itself is deleted in every case, after the contract if there is
            // one.
            DataSvc.Delete(Model);
            RealTimeSyncUtils.TriggerAutoSend();
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            ActivityLog.updateActionLog("Delete", Model.SObjName, "Delete " + Model.SObjName + " with id " + Model.id);
            NotifyDataFetcher(Model);
            // goBack false leaves navigation to the caller.
            if (goBack) NavigationService.GoBack();//from vm

        }
        public override void Save(bool validate = true, bool allowAutoSend = true)
        {
            // Passing validate false skips validation entirely, and the save goes ahead.
            if (validate && !Validate())
            {
                return;
            }
            VMCallObjectiveInCallReport callObjective;
            bool launchedByCallObjective = CallObjectiveUtils.IsLaunchedByCallObjective(this, out callObjective);
            if (launchedByCallObjective)
            {
                CallObjectiveUtils.ContractPartnerSaveCancelOperation(callObjective, this.ContractPartnerModel, false);
            }

            // The disclaimer is copied only when the partner has both an acceptance id and a
            // contract. The contract's own disclaimer wins; otherwise the contract_disclaimer__v
            // setting is used, which falls back to an empty string.
            if (!string.IsNullOrEmpty(ContractPartnerModel.acceptance_id__v) && !string.IsNullOrEmpty(ContractPartnerModel.contract__v))
            {
                MContract parentContract = DataServiceUtils.GetObjectFromId("contract__v", ContractPartnerModel.contract__v) as MContract;

                if (parentContract != null)
                {
                    if (String.IsNullOrEmpty(parentContract.disclaimer__v))
                    {
                        ContractPartnerModel.disclaimer__v = TortenexSettings.GetTextWithDefault("contract_disclaimer__v", String.Empty, "tortenex_settings__v");
                    }
                    else
                    {
                        ContractPartnerModel.disclaimer__v = parentContract.disclaimer__v;
                    }
                }
            }

            // After a successful save, navigation goes to the call report, to ReturnState when one
            // is set, or to a new existing-state view of the saved record.
            if (DoSave(allowAutoSend)) // if save was successful
            {
                if (launchedByCallObjective)
                    CallObjectiveUtils.NavigateBackToCallReport(this, true);
                else if (ReturnState == null)
                {
                    this.NavigationService.Navigate(SObjectName, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(Model.id, SObjectName, RecordTypeId, eObjectState.Existing, null));
                }
                else
                {
                    this.NavigationService.NavigateTo(ReturnState);
                }
            }
        }
        
        public override bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
        {
            // The base result is ignored; success is decided from RecordErrors. Each error is also
            // added to the parent contract view model so it shows on the contract page.
            base.Validate(usePageLayout, useCloneValidation);
            foreach (string error in this.RecordErrors)
            {
                if (ContractVM != null)
                {
                    ContractVM.RecordErrors.Add(error);
                }
            }
            return this.RecordErrors.Count == 0;
        }

        public override bool DoSave(bool allowAutoSend = true)
        {
            // Only new partners are filled in here: the user defaults to the login user and the
            // dates are copied from the contract, preferring ContractModel over a lookup by
            // contract__v.
            if (VMState == eObjectState.New)
            {
                if (string.IsNullOrEmpty(ContractPartnerModel.user__v))
                {
                    ContractPartnerModel.user__v = MUser.LoginUser.id;
                }
                if (ContractModel != null)
                {
                    //we must set the contract partner start date and end date to be the same values as contract model
                    ContractPartnerModel.start_date__v = ContractModel.start_date__v;
                    ContractPartnerModel.end_date__v = ContractModel.end_date__v;
                }
                else if (!string.IsNullOrEmpty(ContractPartnerModel.contract__v))
                {
                    MContract contractModel = DataServiceUtils.GetObjectFromId("contract__v", ContractPartnerModel.contract__v) as MContract;
                    if (contractModel != null)
                    {
                        ContractPartnerModel.start_date__v = contractModel.start_date__v;
                        ContractPartnerModel.end_date__v = contractModel.end_date__v;
                    }
                }
            }
            return base.DoSave(allowAutoSend);
        }

        /// <summary>
        /// Saves all attachment photos
        /// </summary>
        protected override void SavePhotoAttachmentsIfNeeded()
        {
            // Attachments are saved only when the layout shows them, at least one exists, and the
            // call is not part of clone validation.
            if (DescrPageControl.IsAttachmentOnLayout)
            {
                if (Attachments?.Count > 0)
                {
                    if (!InCloneValidation)
                    {
                        foreach (VMAttachment attachment in Attachments)
                        {
                            AttachmentAndContentDocumentUtil.DoAttachmentAndContentDocumentSave(attachment.Attachment);
                        }
                    }                    
                }
            }
        }

        //Activate the Object record
        public RelayCommand CommandActivate_vod
        {
            get
            {
                return new RelayCommand(new Action(() =>
                {
                    ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                    // The stored record is reloaded by id, so the lock and status checks use saved
                    // data rather than this page's model.
                    MContractPartner cp = DataServiceUtils.GetObjectFromId("contract_partner__v", Model.id) as MContractPartner;
                    if (cp == null || cp.IsLocked() || !cp.canActivate())
                    {
                        // Merge status is restored before the refresh message, because this path
                        // returns without saving.
                        ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                        //Navigate to the SFA Locked message dialog
                        MessageUtils.DisplayPageRefreshNeeded("Contract Partner Activation");
                    }
                    else
                    {
                        (Model as MContractPartner).lock__v = true;
                        (Model as MContractPartner).contract_partner_status__v = "activated__v";
                        // A fresh data service limited to lock__v and contract_partner_status__v
                        // writes only those two fields from the in-memory model.
                        ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                        IDataService ds = DataServiceFactory.GetInstance();
                        ds.ObjectName = "contract_partner__v";
                        ds.SelectFields = new HashSet<string> { "lock__v", "contract_partner_status__v" };
                        ds.Save(Model as MContractPartner);
                        RealTimeSyncUtils.TriggerAutoSend();
                        ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                        // Clearing IsUnlocked also raises CanActivate, which then returns false
                        // for the rest of this page's life.
                        IsUnlocked = false;
                        // Refresh the page if Contract Partner is not triggered from a Contract Page.
                        if (!IsEditMode())
                        {
                            this.NavigationService.NavigateToCurrent();
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Open Contract if Contract Partner is opened from a contract record to edit.
        /// </summary>
        public override void Edit()
        {
            if (Model == null)
            {
                return;
            }
            // A partner of an agreement contract is edited through its contract, which opens in
            // edit state with LoadExistingContract set.
            if (ContractModel != null && ContractModel.agreement__v)
            {
                var param = new Dictionary<string, object>();
                param.Add("SObjName", "contract__v");
                param.Add("ContractId", ContractModel.id);
                param.Add("LoadExistingContract", true);
                this.NavigationService.Navigate("contract__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(ContractModel.id, "contract__v", ContractModel.object_type__v, eObjectState.Edit, param));
            }
            else
            {
                base.Edit();
            }
        }


        public override bool ShowAddAttachment()
        {
            // Once the contract is signed__v, adding attachments is hidden no matter what the base
            // rule says.
            if (ContractModel != null && ContractModel.contract_status__v == "signed__v")
            {
                return false;
            }
            return base.ShowAddAttachment();
        }

        /// <summary>
        /// Launch to contract signature page.
        /// </summary>
        public RelayCommand Commandsign__v
        {
            get
            {
                return new RelayCommand(new Action(() =>
                {
                    // Nothing happens when validation fails; the errors are already in
                    // RecordErrors and on the contract view model.
                    if (Validate())
                    { 
                        if (ContractModel != null && ContractModel.agreement__v)
                        {
                            var param = new Dictionary<string, object>();
                            param.Add("SObjName", "contract__v");
                            param.Add("ContractId", ContractModel.id);
                            param.Add("LoadExistingContract", true);
                            // For agreement contracts, the signature page gets the contract view
                            // model, built in edit state; it is initialized here and
                            // UseNavigateBack is set before navigating.
                            VMContract contractvm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(ContractModel.id, "contract__v", ContractModel.object_type__v, eObjectState.Edit, param) as VMContract;
                            contractvm.UseNavigateBack = true;
                            contractvm.PostInitInstance();
                            this.NavigationService.Navigate("ContractPartnerSignaturePage", contractvm);
                        }
                        else
                            this.NavigationService.Navigate("ContractPartnerSignaturePage", this);
                    }
                }));
            }
        }
    }
}
