/*
 * View model for a single child-account record, which links a child account (child_account__v) to
 * a parent account (parent_account__v). It starts calls for the child account, either directly or
 * through a call-channel picker flyout. It checks the relationship and builds DCR data. On save it
 * can set the child account's primary_parent__v and build a default display name. When an
 * unverified child account is allowed, it does a send/receive round trip and re-saves the record
 * locally under the server id. The static getDCRModeByRT family maps the child and parent record
 * types and country codes to an RTManageMode, which UpdateChildAccountRecord and InitDCR read
 * through RecordTypeManageMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Metadata;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls.Call;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.View.Metadata;
using static SeltaVo.Sync.MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Interfaces;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Database;
using Tortenex.CrmDesktop.Services.Interfaces;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Interfaces;
using MelneDor.Common.Applications.Services;

namespace SeltaVo.ViewModel
{
  public class VMChildAccount : VMBaseDCR
  {
    /// <summary>
    /// Backing field for AccountSunrisebar; it is created on first read of the property, with this
    /// view model as its owner.
    /// </summary>
    private IAccountSunrisebar       _AccountSunrisebar;
    /// <summary>
    /// Set only by InitVMAcctTerrInfo, which runs in MVIEW state when a childaccount_tsf__v
    /// describe exists; otherwise it stays null.
    /// </summary>
    public  VMBase                   VMTerrAccountInfo;
    internal bool                    HasTSF;

    #region Sunrisebar

    /// <summary>
    /// Lazily created, so the AccountId that PostInitInstance assigns and any later reads go to the
    /// same instance.
    /// </summary>
    public IAccountSunrisebar AccountSunrisebar
    {
      get
      {
        return _AccountSunrisebar ?? (_AccountSunrisebar = new VMChildAccountSunrisebar(this));
      }
    }

    /// <summary>
    /// Filled by Save after a successful shadow-account send/receive; GetShadowAddressId and
    /// SetShadowChildAccountValues read it.
    /// </summary>
    public UploadAndParseShadowAccountResult ShadowChildAccountResult { get; set; }

    #endregion


    /// <summary>
    /// Both commands share IsCallEnabledCommand and differ only in the flyout placement they record
    /// before calling CommandRecordCall.
    /// </summary>
    private RelayCommand<Button> _commandrecord_call__v;
    private RelayCommand<Button> _commandRecord_a_Call_vodFromMoreBtn;
    public RelayCommand<Button> Commandrecord_call__v
    {
      get
      {
        return _commandrecord_call__v ??
               ( _commandrecord_call__v =
                 new RelayCommand<Button>(OnCommandrecord_call__v, IsCallEnabledCommand));
      }
    }

    public RelayCommand<Button> CommandRecord_a_Call_vodFromMoreBtn
    {
      get
      {
        return _commandRecord_a_Call_vodFromMoreBtn ??
               (_commandRecord_a_Call_vodFromMoreBtn =
                  new RelayCommand<Button>(OnCommandRecord_a_Call_vodFromMoreBtn, IsCallEnabledCommand));
      }
    }

    /// <summary>
    /// The button argument is ignored; enablement mirrors IsCallEnabled, which InitInstance sets
    /// from the do-not-call check.
    /// </summary>
    private bool IsCallEnabledCommand(Button btn)
    {
      return IsCallEnabled;
    }

    /// <summary>
    /// Opens the picker above the More button; the other command opens it below its own button.
    /// </summary>
    private void OnCommandRecord_a_Call_vodFromMoreBtn(Button btn)
    {
      _callChannelTargetBtn = btn;
      _callChannelPlacementMode = FlyoutPlacementMode.TopEdgeAlignedLeft;
      CommandRecordCall();
    }

    private void OnCommandrecord_call__v(Button btn)
    {
      _callChannelTargetBtn = btn;
      _callChannelPlacementMode = FlyoutPlacementMode.BottomEdgeAlignedLeft;
      CommandRecordCall();
    }

    /// <summary>
    /// Starts a media-mode call offline for the child account, with the parent passed as the
    /// default location account. The call object type comes from the child Account's record type,
    /// not from this child-account record.
    /// </summary>
    protected override void LaunchMediaAction()
    {
      Dictionary<string,object> initParams = new Dictionary<string, object>();
      var account__v = ((MChildAccount)Model).child_account__v;
      initParams.Add("account__v", account__v);
      initParams.Add("Default_Location_Account", ((MChildAccount)Model).parent_account__v);

      var childAcctRecordTypeId = AccountUtils.getRecordTypeId(account__v);
      var defaultCallObjectTypeId = ServiceLocator.Current
        .GetInstance<IMetadataProvider>().GetDefaultCallObjectTypeId(childAcctRecordTypeId);

      ServiceLocator.Current
        .GetInstance<ICallReportService>().StartAccountModeOffline(account__v, childAcctRecordTypeId, defaultCallObjectTypeId, initParams);
    }

    /// <summary>
    /// In picker mode (picker required and formula disabled), no navigation happens here: a flyout
    /// is attached to the stored button and the call opens from the CallChannelOptionSelected
    /// handler. If no button is stored in that mode, the method does nothing.
    /// </summary>
    private void CommandRecordCall()
    {
      MChildAccount model = Model as MChildAccount;

        if (CallChannelUtils.IsRequiredCallChannelPickerEnabled && !CallChannelUtils.IsCallChannelFormulaEnabled)
      {
        if (_callChannelTargetBtn is not null)
        {
          var flyout = new Flyout
          {
            Placement = _callChannelPlacementMode,
            ShouldConstrainToRootBounds = false,
            AreOpenCloseAnimationsEnabled = false,
            FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style
          };

          CallChannelOptionsCtrl callChannelOptionsCtrl = new CallChannelOptionsCtrl();
          // The handler is attached only when the action item is first created, so repeated clicks
          // do not stack handlers; the lambda captures the model read on that first call.
          if (_callChannelVM is null)
          {
            _callChannelVM = new CallChannelActionItem();
            _callChannelVM.CallChannelOptionSelected += (sender, e) =>
            {
              Dictionary<string, object> initParams = new Dictionary<string, object>();
              initParams.Add("account__v", model.child_account__v);
              initParams.Add("Default_Location_Account", model.parent_account__v);
              // The chosen option is copied and then cleared, so the next pick starts empty; with
              // no selection the call opens without call_channel__v.
              if (_callChannelVM.SelectedOption is not null)
              {
                initParams.Add("call_channel__v", _callChannelVM.SelectedOption.Value);
                _callChannelVM.SelectedOption = null;
              }
              // Clears the stored button, so a later picker-mode call does nothing until a command
              // stores a button again.
              _callChannelTargetBtn = null;

              string recordTypeId = MetadataProvider.GetDefaultCallObjectTypeId(AccountUtils.getRecordTypeId(model.child_account__v));
              VMBase viewModel = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                .CreateInstance(null, "call2__v", recordTypeId, eObjectState.NEW, initParams);
              ServiceLocator.Current.GetInstance<INavigationService>().Navigate("call2__v", viewModel);
            };
          }

          // The new flyout replaces whatever flyout the button already had.
          callChannelOptionsCtrl.DataContext = CallChannelVM;
          flyout.Content = callChannelOptionsCtrl;
          _callChannelTargetBtn.Flyout = flyout;
        }
      }
      else
      {
        Record_A_Call(model);
      }
    }

    /// <summary>
    /// Static entry point with the same init params as the picker path but no call_channel__v; it
    /// opens a NEW call2__v view model.
    /// </summary>
    public static void Record_A_Call(MChildAccount model)
    {
      IMetadataProvider metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
      Dictionary<string, object> initParams = new Dictionary<string, object>();
      initParams.Add("account__v", model.child_account__v);
      initParams.Add("Default_Location_Account", model.parent_account__v);

      string recordTypeId = metadataProvider.GetDefaultCallObjectTypeId(AccountUtils.getRecordTypeId(model.child_account__v));
      VMBase viewModel = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", recordTypeId, eObjectState.NEW, initParams);
      ServiceLocator.Current.GetInstance<INavigationService>().Navigate("call2__v", viewModel);
    }

    private bool _isCallEnabled;
    /// <summary>
    /// The setter is private; each assignment also sets IsLaunchMediaEnabled, so media launch
    /// follows the same do-not-call state.
    /// </summary>
    public bool IsCallEnabled
    {
      get
      {
        return _isCallEnabled;
      }

      private set
      {
        _isCallEnabled = value;
        IsLaunchMediaEnabled = _isCallEnabled;
      }
    }

    /// <summary>
    /// A new command instance is built on every read of the property; nothing is cached.
    /// </summary>
    public RelayCommand Commandview_hierarchy__v
    {
      get
      {
        return new RelayCommand(
          () =>
          {
          ViewHierarchy();
          }
        );
      }
    }

    /// <summary>
    /// Navigates to ProductRatings with the command parameter, not with this instance.
    /// </summary>
    public RelayCommand<VMChildAccount> Commandratings__v
    {
      get
      {
        return new RelayCommand<VMChildAccount>(
          (VMChildAccount vm) =>
          {
            vm.NavigationService.Navigate(typeof(ProductRatings), vm);
          }
        );
      }
    }

    /// <summary>
    /// With child accounts enabled, the hierarchy opens on this child-account record; otherwise it
    /// opens on the child's Account record. Both open in MVIEW, and a null Model does nothing.
    /// </summary>
    protected virtual void ViewHierarchy()
    {
      if (Model == null)
      {
        return;
      }

      if (TortenexSettings.EnableChildAccount)
      {
        NavigationService.Navigate("AccountHierarchy", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(Model.id, TortenexObject.ChildAccount, null, eObjectState.MVIEW, null));
      }
      else
      {
        NavigationService.Navigate("AccountHierarchy", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(((MChildAccount)Model).child_account__v, TortenexObject.Account, null, eObjectState.MVIEW, null));
      }
    }

    /// <summary>
    /// Uses parent_child_name__v only when child accounts are enabled and the name is non-empty;
    /// otherwise the base title.
    /// </summary>
    public override string GetTitle()
    {
      if (TortenexSettings.EnableChildAccount && Model != null
        && !string.IsNullOrEmpty(((MChildAccount)Model).parent_child_name__v))
      {
        return ((MChildAccount)Model).parent_child_name__v;
      }
      return base.GetTitle();
    }

    /// <summary>
    /// CommandName is set to SaveAsPrimary first, so DoSave skips its own name building and
    /// primary-parent update; UpdateChildAccountRecord is called here instead. When DCR notes
    /// exist, nothing is saved unless the modal returns OK. Save then validates again because
    /// validate defaults to true.
    /// </summary>
    public RelayCommand Commandsave_primary__v
    {
      get
      {
        return new RelayCommand(async () =>
        {
          CommandName = KnownCommand.SaveAsPrimary;
          if (Validate())
          {
            if (DCRSubmitNotes == null)
            {
              UpdateChildAccountRecord();
              Save();
            }
            else if(await ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().ShowModal(DCRSubmitNotes) == ExecResult.OK)
            {
              UpdateChildAccountRecord();
              Save(allowAutoSend: true);
            }
          }
        });
      }
    }

    /// <summary>
    /// CountryCode is resolved from the child's Account only when it is empty or equals the login
    /// user's country. IsCallEnabled is set inside that branch too, so when CountryCode differs
    /// from the user's country it keeps its default of false.
    /// </summary>
    internal override void InitInstance(Dictionary<string,object> initParams)
    {
      base.InitInstance(initParams);

      if (Model != null)
      {
        if (string.IsNullOrEmpty(CountryCode) || CountryCode == MUser.LoginUser.country_code__v)
        {
          var accountId = ((MChildAccount)Model).child_account__v;
          if (!string.IsNullOrEmpty(accountId))
          {
            var objAccount = DataServiceUtils.GetObjectFromId(TortenexObject.Account, accountId);
            if (objAccount != null)
            {
              CountryCode = NetworkCRMMappingUtil.GetCountryCodeBasedOnMapping
                (TortenexObject.Account, accountId, ((MAccount)objAccount).ispersonaccount__v);
            }
          }
          IsCallEnabled = !AccountUtils.IsDoNotCallEnabled(((MChildAccount)Model).child_account__v);
        }
      }
    }

    /// <summary>
    /// The extra fields are added only when SelectFields is non-null, but the parent join on
    /// child_account__vr is always added. The join fetches the child Account's id and
    /// record_type__v.
    /// </summary>
    protected override void InitDataService()
    {
      base.InitDataService();
      if (DataSvc.SelectFields != null)
      {
        DataSvc.SelectFields.Add("entity_reference_id__v");
        DataSvc.SelectFields.Add("primary__v");
        DataSvc.SelectFields.Add("child_account__v");
        DataSvc.SelectFields.Add("parent_account__v");
        DataSvc.SelectFields.Add("parent_child_name__v");
        DataSvc.SelectFields.Add("best_times__v");
        DataSvc.SelectFields.Add("child_record_type__v");
      }
      var dsInfo = DataServiceFactory.GetInstance();
      dsInfo.ObjectName = TortenexObject.Account;
      dsInfo.SelectFields = new HashSet<string> { "id", "record_type__v" };
      DataSvc.AddParent("child_account__vr", dsInfo);
    }

    /// <summary>
    /// Looks for a territory that the user holds on both the child and the parent account. Example:
    /// child in [T1, T2] and parent in [T2] gives T2. The TSF row for that territory and this
    /// record becomes VMTerrAccountInfo; otherwise a NEW TSF view model is built as a fallback.
    /// </summary>
    private void InitVMAcctTerrInfo()
    {
      string terrName = null;

      var usrTerrsWCA = RepoTerritory.GetAccountTerritoriesForUser(((MChildAccount)Model).child_account__v, false);
      var usrTerrsWPA = RepoTerritory.GetAccountTerritoriesForUser(((MChildAccount)Model).parent_account__v, false);

      if ((usrTerrsWCA.Count > 0) && (usrTerrsWPA.Count > 0))
      {
        // Intersect keeps only the territories found in both lists, and the first of them supplies
        // the name.
        var commonUsrTerrs = usrTerrsWCA.Intersect(usrTerrsWPA);
        if (commonUsrTerrs.Count() > 0)
        {
          terrName = commonUsrTerrs.First().Name;
        }
      }

      if (terrName != null)
      {
        var tsf = RepoTSF.GetChildAccountTSFRow(terrName, Model.id);
        if (tsf != null)
        {
          Dictionary<string, object> additionalFields = null;

          // When the row carries no territory__v, the name is passed in so the TSF view model
          // still knows its territory.
          if (tsf.territory__v == null)
          {
            additionalFields = new Dictionary<string, object>();
            additionalFields.Add("territory_name__v", terrName);
          }

          VMTerrAccountInfo = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance
            (tsf.id, "childaccount_tsf__v", tsf.object_type__v, VMState, additionalFields);
        }
      }

      // Fallback when no TSF row was found: it reuses the common territory name if there is one,
      // else the user's first territory. If the user has no territories, VMTerrAccountInfo stays
      // null.
      if (VMTerrAccountInfo == null)
      {
        List<ITerritoryObject> userTerritories = RepoTerritory.GetUserTerritories();
        if (userTerritories.Count > 0)
        {
          string terrName2 = string.IsNullOrEmpty(terrName) ? userTerritories[0].Name : terrName;
          Dictionary<string, object> additionalFields = new Dictionary<string, object>();

          additionalFields.Add("territory_name__v", terrName2);
          VMTerrAccountInfo = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance
            (null, "childaccount_tsf__v", null, eObjectState.NEW, additionalFields);
        }
      }

      // Only a view model actually created here gets PostInitInstance.
      if (VMTerrAccountInfo != null)
      {
        VMTerrAccountInfo.PostInitInstance();
      }
    }//InitVMAcctTerrInfo
    
    /// <summary>
    /// Writes this record's parent into primary_parent__v on the child's Account. It is skipped
    /// during clone validation, and it runs only when child-account objects are created and the
    /// mode is None or DCR.
    /// </summary>
    private void UpdateChildAccountRecord()
    {
      if (InCloneValidation == true)
      {
        return;
      }

      MChildAccount childAcct = Model as MChildAccount;
      if (MChildAccount.CreateChildAcctObject)
      {
        if (RecordTypeManageMode == RTManageMode.None || RecordTypeManageMode == RTManageMode.DCR)
        {
          // Under simple hierarchy, when the object is deletable, every child-account record
          // returned by GetExistingParents for this child is deleted before the new primary parent
          // is set.
          if (TortenexSettings.GetBooleanWithDefault("enable_simple_hierarchy__v", false))
          {
            var describeResult = MetadataProvider.GetDescribeObjectResult(TortenexObject.ChildAccount);
            if ((describeResult != null) && (describeResult.Deletable == true))
            {
              IDataService deletedChildAccDs = DataServiceFactory.GetInstance();
              deletedChildAccDs.ObjectName = TortenexObject.ChildAccount;
              List<MChildAccount> existingParents = RepoAccounts.GetExistingParents(childAcct.child_account__v);
              if (existingParents.Count > 0)
              {
                foreach (var parent in existingParents)
                {
                  deletedChildAccDs.Delete(parent);
                }
              }
            }
          }

          // Single quotes are doubled for the literal, so an id such as a'b becomes 'a''b'; a null
          // child id yields id = ''.
          string whereCaluse = "id = '" + childAcct.child_account__v?.Replace("'", "''") + "'";
          // When the account has both ids, the query matches either the id or mobile_id__v, so the
          // row is found under either key.
          if (MetadataProvider.DoesFieldExist(TortenexObject.Account, "mobile_id__v"))
          {
            MAccount account = (MAccount) DataServiceUtils.GetObjectFromId
              (TortenexObject.Account, childAcct.child_account__v, new List<string> { "id", "mobile_id__v" });
            if (account != null && !string.IsNullOrEmpty(account.id) && !string.IsNullOrEmpty(account.mobile_id__v))
            {
              whereCaluse = $"id = '{account.id.Replace("'", "''")}' or {"mobile_id__v"} = '{account.mobile_id__v.Replace("'", "''")}'";
            }
          }
          IDataService ds = DataServiceFactory.GetInstance();
          ds.ObjectName = TortenexObject.Account;
          ds.SelectFields = new HashSet<string> { "id", "mobile_id__v", "primary_parent__v" };
          ds.WhereClause = whereCaluse;
          ds.ResultType = SObjectBuilder.GetModelType(TortenexObject.Account);
          ds.Execute(true);

          // Only the first matched account is updated and saved.
          var queriedAccounts = ds.GetSObjects();
          if (queriedAccounts != null && queriedAccounts.Count > 0)
          {
            ((MAccount)queriedAccounts[0]).primary_parent__v = childAcct.parent_account__v;
            ds.Save(queriedAccounts[0]);
          }
        }
      }
    }//UpdateChildAccountRecord

    /// <summary>
    /// Clone validation is used when rules exist; any exception from it falls back to offline
    /// rules. Custom validations run only when no errors were found so far, and the result is true
    /// exactly when RecordErrors is empty.
    /// </summary>
    public override bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
    {
      if (useCloneValidation == true && HasValidationRules() == true)
      {
        try
        {
          ValidateByClone(usePageLayout);
        }
        catch
        {
          RunOfflineValidationRules(usePageLayout);
        }
      }
      else
      {
        RunOfflineValidationRules(usePageLayout);
      }

      if (RecordErrors.Count == 0)
      {
        CustomValidations();
      }

      return (RecordErrors.Count == 0);
    }

    /// <summary>
    /// Adds three checks: the parent must not be a person account, the parent/child pair must not
    /// already exist, and the parent and child must differ. DCR objects are built only when all of
    /// these pass and DCR creation is allowed.
    /// </summary>
    public override void CustomValidations()
    {
      base.CustomValidations();

      MChildAccount childAcct = Model as MChildAccount;
      if (string.IsNullOrEmpty(childAcct.parent_account__v) == false)
      {
        MAccount account = DataServiceUtils.GetObjectFromId(TortenexObject.Account, childAcct.parent_account__v, new List<string> { "ispersonaccount__v" }) as MAccount;

        if (account != null && account.ispersonaccount__v == true)
        {
          RecordErrors.Add
            (MessageManager.getMessageCatalogWithDefault("PARENT_MUST_BE_BUSINESS", "CHILD_ACCOUNT", "The parent account must be a business account."));
        }
      }

      if (RepoAccounts.ChildParentExisting(Model.id, childAcct.child_account__v, childAcct.parent_account__v))
      {
        RecordErrors.Add
          (MessageManager.getMessageCatalogWithDefault("DUPLICATE_RELATIONSHIP", "CHILD_ACCOUNT", "This relationship already exists."));
      }

      if (!string.IsNullOrWhiteSpace(childAcct.parent_account__v) &&
          !string.IsNullOrWhiteSpace(childAcct.child_account__v) &&
          childAcct.parent_account__v == childAcct.child_account__v)
      {
        RecordErrors.Add
          (MessageManager.getMessageCatalogWithDefault("PARENT_AND_CHILD_SAME", "CHILD_ACCOUNT", "Parent and child accounts must be different."));
      }

      if ((RecordErrors.Count == 0) && ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.ChildAccount))
      {
        CreateDCRObjects();
      }
    }

    /// <summary>
    /// A shadow child account is created when the record is NEW, unverified child accounts are
    /// allowed and a DCR is pending. Auto-send is turned off, and after DoSave the DCR is sent and
    /// received. On success the record is re-saved locally and the view navigates to it; any
    /// failure falls through to the normal navigation below.
    /// </summary>
    public override async void Save(bool validate = true, bool allowAutoSend = true)
    {
      if (validate && !Validate(false, true))
      {
        return;
      }

      var isCreatingShadowChildAccount = VMState == eObjectState.NEW && TortenexSettingsHelper.CanCreateUnverifiedChildAccount && DCRTobeSaved != null;
      if (isCreatingShadowChildAccount)
      {
        allowAutoSend = false;
      }

      if (DoSave(allowAutoSend))
      {
        if (isCreatingShadowChildAccount)
        {
          var result = await VMSyncWindow.Instance.SendReceiveShadowAccount(DCRTobeSaved.id);
          if (result != null && result.IsSuccess)
          {
            ShadowChildAccountResult = result;
            var acctAddressId = GetShadowAddressId();
            if (!string.IsNullOrEmpty(acctAddressId) && SaveShadowChildAccount() == true)
            {
              NavigateToShadowChildAccount(acctAddressId);
              return;
            }
          }
        }

        // Normal navigation: go back when DCRGoBack is set, else open this record in MVIEW when
        // there is no return state, else return to that state.
        if (DCRGoBack)
        {
          NavigationService.GoBack();
        }
        else if (ReturnState == null)
        {
          NavigationService.Navigate(SObjectName, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(Model.id, SObjectName, RecordTypeId, eObjectState.MVIEW, null));
        }
        else
        {
          NavigateBacktoReturnState();
        }
      }
    }

    /// <summary>
    /// Returns the SavedId of the first ChildAccount object in the transaction, or an empty string
    /// when there is none, which makes Save skip shadow navigation.
    /// </summary>
    private string GetShadowAddressId()
    {
      string acctAddressId = string.Empty;
      if (ShadowChildAccountResult != null && ShadowChildAccountResult.MobileTransaction != null &&
          ShadowChildAccountResult.MobileTransaction.Objects != null && ShadowChildAccountResult.MobileTransaction.Objects.Count > 0)
      {
        var shadowAcctObj = ShadowChildAccountResult.MobileTransaction.Objects.FirstOrDefault(x => x.Name == TortenexObject.ChildAccount);
        if(shadowAcctObj != null)
        {
          acctAddressId = shadowAcctObj.SavedId;
        }
      }
      return acctAddressId;
    }

    /// <summary>
    /// DCRTobeSaved is cleared first, so the following save runs with no pending DCR. It calls
    /// base.DoSave directly, which skips this class's name building and primary-parent update.
    /// </summary>
    private bool SaveShadowChildAccount()
    {
      DCRTobeSaved = null;

      MChildAccount childAcct = Model as MChildAccount;
      SetShadowChildAccountValues(ref childAcct);

      return base.DoSave();
    }

    /// <summary>
    /// Copies the server id and the created/modified/owner ids from the returned record. Field
    /// names are compared upper-cased, and each id falls back to the current user's id when
    /// missing. The record is marked not new but shadow-new.
    /// </summary>
    private void SetShadowChildAccountValues(ref MChildAccount childAcct)
    {
      if (ShadowChildAccountResult != null && ShadowChildAccountResult.MobileTransaction != null &&
          ShadowChildAccountResult.MobileTransaction.Objects != null && ShadowChildAccountResult.MobileTransaction.Objects.Count > 0
          && childAcct != null)
      {
        GetUserInfoResult userInfo = MetadataProvider.GetUserInfo();
        var acctShadowRecord = ShadowChildAccountResult.MobileTransaction.Objects.FirstOrDefault(x => x.Name == TortenexObject.ChildAccount);

        if (acctShadowRecord != null && TortenexSettingsHelper.CanCreateUnverifiedChildAccount)
        {
          string shadowCreatedById = acctShadowRecord.Fields.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "CREATEDBYID")?.Value;
          string shadowLastModifiedById = acctShadowRecord.Fields.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "LASTMODIFIEDBYID")?.Value;
          string shadowOwnerId = acctShadowRecord.Fields.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "OWNERID")?.Value;
          string _savedId = acctShadowRecord.SavedId;

          childAcct.id = _savedId;
          childAcct.created_by__v = !string.IsNullOrEmpty(shadowCreatedById) ? shadowCreatedById : userInfo?.userId;
          childAcct.modified_by__v = !string.IsNullOrEmpty(shadowLastModifiedById) ? shadowLastModifiedById : userInfo?.userId;
          childAcct.ownerid__v = !string.IsNullOrEmpty(shadowOwnerId) ? shadowOwnerId : userInfo?.userId;
          childAcct.IsNew_vod = false;
          childAcct.IsShadowNew_vod = true;
        }
      }
    }

    private void NavigateToShadowChildAccount(string childAcctId)
    {
      NavigationService.Navigate(TortenexObject.ChildAccount, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(childAcctId, TortenexObject.ChildAccount, null, eObjectState.MVIEW, null));
    }

    /// <summary>
    /// Unless saving as primary, a new record with a blank name gets one. A business child gives
    /// "Parent Child"; a person child gives "Parent Last First", for example Acme, Ann, Lee gives
    /// "Acme Lee Ann", and only when at least two name values return. The primary parent is then
    /// updated when the child has none or DCRPrimary is set.
    /// </summary>
    public override bool DoSave(bool allowAutoSend = true)
    {
      if (CommandName != KnownCommand.SaveAsPrimary)
      {
        MChildAccount childAcct = Model as MChildAccount;
        if ((string.IsNullOrWhiteSpace(childAcct.parent_child_name__v)) && childAcct.IsNew_vod)
        {
          string parentAcctName = AccountUtils.getNameFromId(childAcct.parent_account__v);
          if (AccountUtils.isPersonAccount(childAcct.child_account__v))
          {
            // Values come back in request order, so names[0] is the first name and names[1] the
            // last name.
            var names = AccountUtils.getTextFieldValuesFromId(childAcct.child_account__v, new string[] { "first_name_cda__v", "last_name_cda__v" });
            if (names.Count >= 2)
            {
              childAcct.parent_child_name__v = $"{parentAcctName} {names[1]} {names[0]}";
            }
          }
          else
          {
            string childAcctName = AccountUtils.getNameFromId(childAcct.child_account__v);
            childAcct.parent_child_name__v = parentAcctName + " " + childAcctName;
          }
        }

        if (string.IsNullOrEmpty(AccountUtils.getPrimaryParent(childAcct.child_account__v)) || childAcct.DCRPrimary)
        {
          UpdateChildAccountRecord();
        }
      }
      if (Model.IsNew_vod)
      {
        AddParametersForNonDCRsFieldsBeforeSave(false);
      }

      return base.DoSave(allowAutoSend);
    }

    /// <summary>
    /// The primary parent is cleared before the base delete, using this record's id.
    /// </summary>
    public override void Delete(bool goBack)
    {
      AccountUtils.clearPrimaryParent(Model.id);
      base.Delete(goBack);
    }

    /// <summary>
    /// Passes DCRCountryCode, derived from the child's Account, into a new EDIT view model; a null
    /// Model does nothing.
    /// </summary>
    public override void Edit()
    {
      Dictionary<string, object> initparam = new Dictionary<string, object>();

      if (Model == null)
      {
        return;
      }

      var accountId = ((MChildAccount)Model).child_account__v;
      if (!string.IsNullOrEmpty(accountId))
      {
        var objAccount = DataServiceUtils.GetObjectFromId(TortenexObject.Account, accountId);
        if (objAccount != null)
        {
          initparam.Add("DCRCountryCode", NetworkCRMMappingUtil.GetCountryCodeBasedOnMapping
            (TortenexObject.Account, accountId, ((MAccount)objAccount).ispersonaccount__v));
        }
      }

      NavigationService.Navigate(SObjectName, ServiceLocator.Current.GetInstance<IViewModelBuilder>()
        .CreateInstance(Model.id, SObjectName, RecordTypeId, eObjectState.EDIT, initparam));
    }

    /// <summary>
    /// Looked up from the child Account on first read and cached; while the account id is empty the
    /// getter returns null and retries on the next read. The setter overrides the cached value.
    /// </summary>
    private string _childRecordTypeId;
    public string ChildRecordTypeId
    {
      get
      {
        if (string.IsNullOrEmpty(_childRecordTypeId))
        {
          if (!string.IsNullOrEmpty(((MChildAccount)Model).child_account__v))
          {
            _childRecordTypeId = AccountUtils.getRecordTypeId(((MChildAccount)Model).child_account__v);
          }
        }
        return _childRecordTypeId;
      }

      set
      {
        _childRecordTypeId = value;
      }
    }

    private string _parentRecordTypeId;
    public string ParentRecordTypeId
    {
      get
      {
        if (string.IsNullOrEmpty(_parentRecordTypeId))
        {
          if (!string.IsNullOrEmpty(((MChildAccount)Model).parent_account__v))
          {
            _parentRecordTypeId = AccountUtils.getRecordTypeId(((MChildAccount)Model).parent_account__v);
          }
        }
        return _parentRecordTypeId;
      }

      set
      {
        _parentRecordTypeId = value;
      }
    }

    /// <summary>
    /// Pending DCR lines are reset and reloaded only for existing records when DCR metadata exists.
    /// The sunrisebar gets the record id outside edit mode, and the TSF section is built only in
    /// MVIEW when both the describe and the page's HasTSF allow it.
    /// </summary>
    internal override void PostInitInstance()
    {
      base.PostInitInstance();

      _pendingDCRLinesByField.Clear();
      IDataChangeRequestService dataChangeRequestService = ServiceLocator.Current.GetInstance<IDataChangeRequestService>();
      if (!Model.IsNew_vod && dataChangeRequestService.HasDCRMetadata())
      {
        _pendingDCRLinesByField = dataChangeRequestService.GetDCRLinesByApiName(dataChangeRequestService.GetPendingDCRIds(VObjectName.ChildAccount, Model.id).ToArray());
      }

      if (!IsEditMode())
      {
        AccountSunrisebar.AccountId = Model.id;
      }

      if (MetadataProvider.GetDescribeObjectResult("childaccount_tsf__v") != null
        && ((DescribeChildAccountPage)DescrPageControl).HasTSF
        && VMState == eObjectState.MVIEW)
      {
        InitVMAcctTerrInfo();
      }
    }

    /// <summary>
    /// Keyed by field API name; HasPendingDRC tests only whether a field has any pending lines.
    /// </summary>
    private Dictionary<string, List<data_change_request_line__v>> _pendingDCRLinesByField = new Dictionary<string, List<data_change_request_line__v>>();

    public override bool HasPendingDRC(string field)
    {
      return _pendingDCRLinesByField.ContainsKey(field);
    }

    /// <summary>
    /// child_account__v is set only when editing, so it points to this existing record. The network
    /// master mode is forced to 0 when either end has a third-party record type; otherwise it comes
    /// from the network settings, defaulting to 0.
    /// </summary>
    internal override void InitDCR(SeltaVo.Model.Network.MDataChangeRequest dcr)
    {
      var objectType = MetadataProvider.GetObjectTypeByApiName(
        TortenexObject.ChildAccount, nameof(data_change_request__v));
      if (objectType != null)
      {
        dcr.object_type__v = objectType.id;
      }

      var account__v = ((MChildAccount)Model).child_account__v;
      // In LocalBased mode an account id longer than 18 characters is left off the DCR; in other
      // modes any non-null id is copied.
      if (account__v != null && (account__v.Length <= 18 || RecordTypeManageMode != RTManageMode.LocalBased))
      {
        dcr.account__v = account__v;
      }
      
      if(VMState == eObjectState.EDIT)
      {
        dcr.child_account__v = Model.id;
      }

      if (TortenexSettingsHelper.IsThirdPartyRecordType(ChildRecordTypeId) || TortenexSettingsHelper.IsThirdPartyRecordType(ParentRecordTypeId))
      {
        dcr.network_customer_master_mode__v = 0;
      }
      else
      {
        dcr.network_customer_master_mode__v = ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().NetworkSettings?.network_customer_master_mode__v ?? 0;
      }

      dcr.country_mapping__v = CountryCode;
    }

    /// <summary>
    /// Returns the picklist label for the parent's country code, which may be null when no entry
    /// matches. It falls back to CountryCode when there is no parent, no parent record or a blank
    /// code.
    /// </summary>
    private string GetParentAccountCountryCode()
    {
      MChildAccount childAcctModel = (MChildAccount)Model;
      if (string.IsNullOrWhiteSpace(childAcctModel?.parent_account__v))
      {
        return CountryCode;
      }

      var account = DataServiceUtils.GetObjectFromId(TortenexObject.Account, childAcctModel.parent_account__v, ["id", nameof(MAccount.country_code__v)]);
      if (account == null)
      {
        return CountryCode;
      }

      string countryCode = (string)account.GetValue(nameof(MAccount.country_code__v));
      if (string.IsNullOrWhiteSpace(countryCode))
      {
        return CountryCode;
      }

      return AccountUtils.GetCountryPicklistEntry(countryCode)?.Label;
    }

    internal override RTManageMode GetRTManagedMode()
    {
      return getDCRModeByRT(ChildRecordTypeId, CountryCode, ParentRecordTypeId, GetParentAccountCountryCode());
    }

    /// <summary>
    /// Order of checks: not a record-type-based network org gives None; a missing record type gives
    /// Unknown. From the wizard, a non-CRM-managed child whose parent is CRM-managed or whose ends
    /// mismatch gives Unknown. Either end CRM-managed gives DCR, a mismatch gives DCR, and
    /// otherwise the result is LocalBased. Example: neither end third-party nor CRM-managed gives
    /// LocalBased.
    /// </summary>
    internal static RTManageMode getDCRModeByRT(string childRT, string childCountryCode, string parentRT, string parentCountryCode, bool isFromWizard = false)
    {
      if (!TortenexSettings.IsRecordTypeBasedNetworkOrg())
      {
        return RTManageMode.None;
      }

      if (string.IsNullOrEmpty(parentRT) || string.IsNullOrEmpty(childRT))
      {
        return RTManageMode.Unknown;
      }

      bool isRTMatched = IsRTMatchedForBothEnds(childRT, childCountryCode, parentRT, parentCountryCode);
      if (isFromWizard)
      {
        if (!TortenexSettingsHelper.IsCRMManagedRecordType(childRT, childCountryCode)
          && (TortenexSettingsHelper.IsCRMManagedRecordType(parentRT, parentCountryCode) || isRTMatched == false))
        {
          return RTManageMode.Unknown;
        }
      }

      if (IsCRMEnabledForChildAcccountObj(childRT, childCountryCode, parentRT, parentCountryCode))
      {
        return RTManageMode.DCR;
      }

      if (isRTMatched == false)
      {
        return RTManageMode.DCR;
      }

      return RTManageMode.LocalBased;
    }

    /// <summary>
    /// True when both ends are third-party or neither is.
    /// </summary>
    internal static bool IsRTMatchedForBothEnds(string caRT, string caCountryCode, string paRT, string paCountryCode)
    {
      bool isThirdPartyChildAccount = TortenexSettingsHelper.IsThirdPartyRecordType(caRT, caCountryCode);
      bool isThirdPartyParentAccount = TortenexSettingsHelper.IsThirdPartyRecordType(paRT, paCountryCode);

      if ((isThirdPartyChildAccount == isThirdPartyParentAccount))
        return true;
      else
        return false;
    }

    /// <summary>
    /// True when either end has a CRM-managed record type for its country.
    /// </summary>
    internal static bool IsCRMEnabledForChildAcccountObj(string caRT, string caCountryCode, string paRT, string paCountryCode)
    {
      if (TortenexSettingsHelper.IsCRMManagedRecordType(paRT, paCountryCode) || TortenexSettingsHelper.IsCRMManagedRecordType(caRT, caCountryCode))
      {
        return true;
      }
      return false;
    }
  }
}
