/*
 * Builds the view model behind one activity card on an account timeline. It wraps a single record
 * (a call, sent email, medical inquiry, medical event, order, inventory monitoring, multichannel
 * activity, publication, clinical trial, case or outbound attempt) and classifies it into an
 * ActivityType. Construction resolves the owner name and the lock and case icons. The four
 * observable sub-task lists are filled lazily, the first time IsOpened changes after Initialize;
 * each per-type builder queries local records through the data service and the metadata provider
 * and appends display rows. ActivityName is computed on a background task and assigned on the UI
 * thread, while NavigateCommand either opens the record or, for approved emails, shows the
 * rendered email after access checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.UI;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.Common.Features;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Database;
using SeltaVo.Excetion;
using SeltaVo.Localization;
using SeltaVo.Logs;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Model.Search;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls.AccountOverview;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.VMSearch;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.Dialogs;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Menu;
using SeltaVo.ViewModel.MobileContent;
using SeltaVo.ViewModel.OrderManagement;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using SQLite;
using MelneDor.Common.Applications.Models;
using SeltaVo.ViewModel.Case;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.Account.Overview;

/// <summary>
/// Holds one timeline record in _model. Most members branch on the runtime model type, and the same
/// chain of type checks appears in Initialize, CheckLock, BuildSubTasks, GetActivityTime and
/// GetActivityName, so a new activity kind has to be added to each of them.
/// </summary>
public class VMActivityDetails : TortenexObservableObject
{
    /// <summary>
    /// The record shown by this card. RefreshModel replaces it and calls Cleanup on the previous
    /// instance only after the new one has been initialized.
    /// </summary>
    private SeltaVo.Model.SObject _model;
    /// <summary>
    /// Owner display name, taken from ownerid__v or else created_by__v in Initialize.
    /// GetActivityName appends it after " - " when it is not empty. Initialize does not clear it,
    /// so a failed lookup leaves whatever value it already held.
    /// </summary>
    private string _ownerName;
    /// <summary>
    /// Created only while call sub-tasks are built for a call with attendees; it is used to read
    /// the attendee list and is cleaned up in the same method.
    /// </summary>
    private VMCallReport _vmCallRep;
    /// <summary>
    /// Resolved from the service locator when the instance is created, so the locator must be
    /// configured before any activity card is built.
    /// </summary>
    private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

    /// <summary>
    /// Reset to false by every Initialize and set to true at the start of BuildSubTasks. IsOpened
    /// uses it so that the sub-task queries run once per model rather than on every open and close.
    /// </summary>
    private bool _SubTasksInitialized;
    /// <summary>
    /// When true, approved-email events are listed newest first instead of oldest first. It is
    /// assigned after Initialize runs, which is harmless because the email lists are built later.
    /// </summary>
    private bool _invertEmailDetails;
    /// <summary>
    /// Set only through the three-argument constructor. Medical event cards need it to look up this
    /// account's attendee status; without it that row is skipped.
    /// </summary>
    private SeltaVo.Model.MAccount _account;
    /// <summary>
    /// Main rows of the card (address, products, samples, statuses, amounts and so on), bound
    /// through SubTasks. The lists are cleared at the start of every BuildSubTasks.
    /// </summary>
    private ObservableCollection<VMSubActivityDetails> _subTasks = new ObservableCollection<VMSubActivityDetails>();
    /// <summary>
    /// Second group of rows: call attendees, group email recipients, approved email events or
    /// Engage slide views.
    /// </summary>
    private ObservableCollection<VMSubActivityDetails> _secondarySubTasks = new ObservableCollection<VMSubActivityDetails>();
    /// <summary>
    /// CLM slide rows for calls, headed by a bold slide-count row when any slides are shown.
    /// </summary>
    private ObservableCollection<VMSubActivityDetails> _CLMSubTasks = new ObservableCollection<VMSubActivityDetails>();
    /// <summary>
    /// Co-browse slide views for submitted calls. The UI reads them through
    /// CoBrowseSubTasksDisplayList, which caps them at five.
    /// </summary>
    private ObservableCollection<VMSubActivityDetails> _coBrowseSubTasks = new ObservableCollection<VMSubActivityDetails>();
    /// <summary>
    /// Arrow flags set by the hosting timeline; IsTopActivity is derived from them.
    /// </summary>
    private bool _showLeftArrow;
    private bool _showRightArrow;
    bool _isOnRight;
    bool _isVisible;
    string _activityName;
    bool _isOpened;
    bool _showLock;
    bool _showCaseClosedIcon;
    bool _showCaseEscalatedIcon;
    /// <summary>
    /// Stays Blank when the model matches none of the types checked in Initialize. It also feeds
    /// ActivityAutomationName.
    /// </summary>
    ActivityType _activityType = ActivityType.Blank;
    /// <summary>
    /// True only for multichannel activities of a custom record type (not engage__v or clm__v) when
    /// the field icon__v exists on multichannel_activity__v. The same rule with color__v sets the
    /// flag below.
    /// </summary>
    bool _hasFLS_MC_Icon;
    bool _hasFLS_MC_Color;
    /// <summary>
    /// Custom multichannel summary (up to six fields and seven related rows). It is created once by
    /// BuildMultiChannelSubTasks and then reused.
    /// </summary>
    VMCustomMCInfo _mcCustomInfo;

    /// <summary>
    /// Parameterless constructor for the XAML designer. Outside design mode it initializes nothing,
    /// so _model stays null and NavigateCommand is never assigned.
    /// </summary>
    public VMActivityDetails()
	{
		// Designer-only sample: a submitted call with a date, address and products, so that the
		// card's bindings have values to show.
		if (DesignMode.DesignModeEnabled)
		{
			var call = new MCall();
			call.call_datetime__v = DateTime.Now;
			call.address__v = "123 Nowhere Road Nicholson, GA";
			call.detailed_products__v = "Product1, Product2";
			call.call2_status__v = "submitted__v";
			Initialize(call);
		}
	}
	
	/// <summary>
	/// Initialize runs first and synchronously performs the owner lookup, so constructing a card
	/// already touches the local database. The navigate command receives a bool that forces record
	/// navigation even for approved emails.
	/// </summary>
	public VMActivityDetails(SeltaVo.Model.SObject sobj, bool InvertEmailActivityDetails = false)
	{
        Initialize(sobj);
		NavigateCommand = new RelayCommand<bool>(NavigateToActivity);
		_invertEmailDetails = InvertEmailActivityDetails;
	}

	/// <summary>
	/// Chains to the two-argument constructor and assigns the account afterwards. Initialize
	/// therefore never sees _account; only the later sub-task build for medical events reads it.
	/// </summary>
	public VMActivityDetails(SeltaVo.Model.SObject sobj, SeltaVo.Model.MAccount account, bool InvertEmailActivityDetails = false) : this(sobj, InvertEmailActivityDetails)
	{
		_account = account;
	}

    /// <summary>
    /// Stores the model, derives _activityType, computes the case icons, resolves the owner name,
    /// marks the sub-tasks as unbuilt and updates ShowLock. Both the constructors and RefreshModel
    /// rely on this order.
    /// </summary>
    private void Initialize(SeltaVo.Model.SObject sobj)
    {
		_model = sobj;

		if (_model is MCall)
		{
			_activityType = ActivityType.Call;
        }
        else if (_model is MSentEmail)
        {
            _activityType = ActivityType.ApprovedEmail;
        }
        else if (_model is MMedicalInquiry)
        {
            _activityType = ActivityType.MedicalInquiry;
        }
        else if (_model is MMedicalEvent)
        {
            _activityType = ActivityType.MedicalEvent;
        }
        else if (_model is MOrder)
        {
            _activityType = ActivityType.Order;
        }
        else if (_model is MInventoryMonitoring)
        {
            _activityType = ActivityType.InventoryMonitoring;
        }
        else if (_model is MMultiChannelActivity)
        {
            _activityType = ActivityType.MultiChannel;

            // Multichannel activities get their icon and color capabilities from the record type's
            // API name. Engage and the clm__v name are treated as the built-in types, which never
            // use custom icons or colors.
            var mcType = _metadataProvider.GetObjectTypeApiNameById(_model.object_type__v, "multichannel_activity__v", ObjectTypeFilter.ALL);

            // Using 'engage__v' api name which was present in 15.1 and also.
            // Using 'clm__v' api name which for older builds was this name

            if (!string.IsNullOrEmpty(mcType) && mcType != "engage__v" && mcType != "clm__v")
            {
                // These flags gate ShowMCACustomImage, ShowMCACustomColor and whether
                // BuildMultiChannelSubTasks builds VMCustomMCInfo.
                _hasFLS_MC_Icon = _metadataProvider.DoesFieldExist("multichannel_activity__v", "icon__v");
                _hasFLS_MC_Color = _metadataProvider.DoesFieldExist("multichannel_activity__v", "color__v");
            }
            else
            {
                _hasFLS_MC_Icon = false;
                _hasFLS_MC_Color = false;
            }
        }
        else if (_model is MPublication)
        {
            _activityType = ActivityType.Publication;
        }
        else if (_model is SeltaVo.Model.MClinicalTrial)
        {
            _activityType = ActivityType.ClinicalTrial;
        }
        else if (_model is MCase)
        {
            _activityType = ActivityType.Case;
        }
        else if (_model is SeltaVo.Model.MOutboundTargetActivity)
        {
            _activityType = ActivityType.OutboundAttempt;
        }

        // Returns at once for anything other than a case, so it can run for every model type.
        ComputeCaseHeaderIcon();
        // The designer has no database, so a fixed owner name stands in for the lookup.
        if (DesignMode.DesignModeEnabled)
        {
            _ownerName = "The Owner";
        }
        else
        {
            // Prefers the record owner and falls back to the creator. For example, an empty
            // ownerid__v and a created_by__v of "U1" leads to a lookup of user "U1".
            string ownerUserId = string.Empty;
            if (!string.IsNullOrEmpty(_model.ownerid__v))
            {
                ownerUserId = _model.ownerid__v;
            }
            else if (!string.IsNullOrEmpty(_model.created_by__v))
            {
                ownerUserId = _model.created_by__v;
            }

            if (!string.IsNullOrEmpty(ownerUserId))
            {
                // Fetches only name__v. When the user is not found or the name is empty,
                // _ownerName is left unchanged.
                MUser owner = DataServiceUtils.GetObjectFromId("user__sys", ownerUserId, new List<string>{"name__v"}, null) as MUser;
                if (owner != null && !string.IsNullOrEmpty(owner.name__v))
                {
                    _ownerName = owner.name__v;
                }
            }
        }


        // Forces the next IsOpened change to rebuild the lists for this model.
        _SubTasksInitialized = false;
        // Lock state depends on the model's status fields, so it is recomputed after every model
        // change.
        CheckLock();
    }

    /// <summary>
    /// Swaps in a newer copy of the record without recreating the card, so existing bindings to the
    /// lists and properties stay valid.
    /// </summary>
    public void RefreshModel(SeltaVo.Model.SObject newModel)
    {
        var prevModel = _model;

        // Clearing the cached name makes the next ActivityName read start a fresh background
        // computation for the new model.
        _activityName = string.Empty;

        // Initialize also resets _SubTasksInitialized, so a closed card rebuilds its lists the
        // next time it is opened.
        Initialize(newModel);

        // Build SubTasks if we are already opened, otherwise they will be built when the First View More
        // but we need to call this functionally BuildSubTasks again or else when the model gets new items
        // on it you will never see the activities since will be false since we needed to show more items
        if (IsOpened)
        {
            // BuildSubTasks runs synchronously only up to its first await. For calls, CLM rows
            // with thumbnails can therefore still be added after RefreshModel returns.
            BuildSubTasks();
        }

        // The old model is released only after the new one is fully in place, so nothing bound to
        // the card reads a cleaned-up record in between.
        prevModel.Cleanup();
    }


    /// <summary>
    /// Shows a lock for submitted calls, submitted medical inquiries, locked orders and inventory
    /// monitoring with status submitted__v. Emails, medical events and multichannel activities are
    /// set to false. Other types leave ShowLock as it was.
    /// </summary>
    private void CheckLock()
    {
        if (_model is MCall)
        {
            var call = (MCall)_model;
            ShowLock = call.IsSubmitted();
        }
        else if (_model is MSentEmail)
        {

            ShowLock = false;
        }
        else if (_model is MMedicalInquiry)
        {
            var medInq = (MMedicalInquiry)_model;
            ShowLock = medInq.IsSubmitted();
        }
        else if (_model is MMedicalEvent)
        {
            ShowLock = false;
        }
        else if (_model is MOrder)
        {
            var order = (MOrder)_model;
            ShowLock = order.IsOrderLocked();
        }
        else if (_model is MInventoryMonitoring)
        {
            var inv = (MInventoryMonitoring)_model;
            ShowLock = inv.inventory_monitoring_status__v == "submitted__v";
        }
        else if (_model is MMultiChannelActivity)
        {
            ShowLock = false;
        }
    }


    /// <summary>
    /// Rebuilds every list from the current model and dispatches on its type. Only the call builder
    /// is asynchronous; the other builders finish before this method returns.
    /// </summary>
    private async Task BuildSubTasks()
    {
        // The flag is set before any work starts, so an IsOpened change arriving mid-build does
        // not start a second build.
        _SubTasksInitialized = true;
        // All four lists are cleared together so that a rebuild after RefreshModel never mixes
        // rows from the old model with the new ones.
        _subTasks.Clear();
        _secondarySubTasks.Clear();
        _CLMSubTasks.Clear();
        _coBrowseSubTasks.Clear();
        if (_model is MCall)
        {
            await BuildCallSubTasks();
        }
        else if (_model is MSentEmail)
        {
            BuildApprovedEmailSubTasks();
        }
        else if (_model is MMedicalInquiry)
        {
            BuildMedicalInquirySubTasks();
        }
        else if (_model is MMedicalEvent)
        {
            BuildMedicalEventSubTasks();
        }
        else if (_model is MOrder)
        {
            BuildOrderSubTasks();
        }
        else if (_model is MInventoryMonitoring)
        {
            BuildInventoryMonitoringSubTasks();
        }
        else if (_model is MMultiChannelActivity)
        {
            BuildMultiChannelSubTasks();
        }
        else if (_model is MPublication)
        {
            BuildPublicationSubTasks();
        }
        else if (_model is MClinicalTrial)
        {
            BuildClinicalTrialSubTasks();
        }
        else if (_model is MCase)
        {
            BuildCaseSubTasks();
        }
        else if (_model is MOutboundTargetActivity)
        {
            BuildOutboundTargetActivitySubTasks();
        }

    }

    /// <summary>
    /// Calls the base cleanup, then calls Cleanup on every row of the main, secondary and CLM lists
    /// before emptying each list.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();

        var taskLists = new List<ObservableCollection<VMSubActivityDetails>>() {_subTasks, _secondarySubTasks, _CLMSubTasks };
        foreach (var taskList in taskLists)
        {
            foreach (var task in taskList)
            {
                task.Cleanup();
            }
            taskList.Clear();
        }
    }

    /// <summary>
    /// Approved emails open the email viewer unless alwaysGotoRecord is true. Every other case
    /// navigates to the record's detail page.
    /// </summary>
    private void NavigateToActivity(bool alwaysGotoRecord)
    {
		// Example: the card's "View Email" action passes false and shows the rendered email, while
		// a caller passing true goes to the sent email record itself.
		if (_activityType == ActivityType.ApprovedEmail && !alwaysGotoRecord)
		{
			ShowRawEmail();
			return;
		}

		// Pages open read-only by default. EDIT is chosen only when the user can update the
		// object, the type is a call, medical inquiry, inventory monitoring or order, and the
		// record reports itself editable.
		var navService = ServiceLocator.Current.GetInstance<INavigationService>();
		var action = eObjectState.VIEW;

		// Example: an editable, unsubmitted call with update permission opens in EDIT; a medical
		// event always opens in VIEW, whatever the permission.
		if (_metadataProvider.CanUpdate(_model.SObjName)) {
			switch (_activityType) {
				case ActivityType.MedicalEvent:
				case ActivityType.CalendarEvent:
					break;
				case ActivityType.Call:
				case ActivityType.MedicalInquiry:
				case ActivityType.InventoryMonitoring:
				case ActivityType.Order:
					action = _model.IsEditable() ? eObjectState.EDIT : eObjectState.VIEW;
					break;
			}
		}

		// The detail view model is built from the record's id, object name and record type, and
		// navigation is keyed by the object name.
		var viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
		var viewModel = viewModelBuilder.CreateInstance(Model.id, Model.SObjName, Model.object_type__v, action);
        navService.Navigate(_model.SObjName, viewModel);
    }

    /// <summary>
    /// Renders an approved email in a full-window popup, or shows a single "no access" warning when
    /// the required metadata, template, HTML file or permission is missing.
    /// </summary>
    private void ShowRawEmail()
    {
		// One localized message serves every denial path below, so the user cannot tell which
		// check failed.
		string noAccessMsg = MessageManager.getMessageCatalogWithDefault(
			MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_VIEWER_ACCESS_DENIED,
			MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
			"You do not have access to view this email", null);
		var sentEmail = (MSentEmail) _model;
		var emailParentageCompleted = true;
		// All five fields must be defined on sent_email__v; if any is missing, the flag is cleared
		// and the warning appears later, after the group lookup has run.
		var fieldsToVaildateRequiredFieldsExist = new List<string>()
		{
			"approved_email_template__v",
			"email_config_values__v",
			"product__v",
			"detail_group__v",
			"email_fragments__v"
		};
		foreach (var field in fieldsToVaildateRequiredFieldsExist)
		{
			if (_metadataProvider.GetFieldDefn("sent_email__v", field) == null)
			{
				emailParentageCompleted = false;
				break;
			}
		}
		if (emailParentageCompleted)
		{
			// Checked only when the sent email fields exist: both HTML file fields must also be
			// defined on approved_document__v.
			var fieldsToVaildateRequiredApprovedDocFieldsExist = new List<string>()
			{
				"email_html_file__v",
				"email_fragment_html_file__v"
			};
			foreach (var field in fieldsToVaildateRequiredApprovedDocFieldsExist)
			{
				if (_metadataProvider.GetFieldDefn("approved_document__v", field) == null)
				{
					emailParentageCompleted = false;
					break;
				}
			}
        }

        // A group email is a parent record. Its content comes from a child email, so the children
        // are queried by parent id and, when present, by mobile id.
        if (sentEmail.sent_email_status__v == "group__v")
        {
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "sent_email__v";
            dataService.SelectFields = new HashSet<string>() { "account__v" };
            var bindVariables = new List<object>() { sentEmail.id };
            // Placeholders and bind variables are appended in step, so they must stay in the same
            // order: id, then mobile id, then id again for the sub-select.
            if (string.IsNullOrEmpty(sentEmail.mobile_id__v))
            {
                dataService.WhereClause = "parent_email__v = ?";
            }
            else
            {
                dataService.WhereClause = "parent_email__v = ? OR parent_email__v = ?";
                bindVariables.Add(sentEmail.mobile_id__v);
            }
            // Ids longer than 18 characters, when mobile_id__v exists, also match children whose
            // parent is the record that stores this id as its mobile_id__v.
            if (sentEmail.id.Length > 18 && _metadataProvider.GetFieldDefn("sent_email__v", "mobile_id__v") != null)
            {
                dataService.WhereClause += " OR parent_email__v = (Select id from sent_email__v where mobile_id__v = ?)";
                bindVariables.Add(sentEmail.id);
            }
            dataService.SetBindVariables(bindVariables);
            dataService.Execute();

            var sentEmails = dataService.GetSObjects().Cast<MSentEmail>();

            // Keeps one child email per formatted account name, namely the first one seen. The
            // names are then sorted and the email of the alphabetically first account is chosen.
            var accountCache = new Dictionary<string, MSentEmail>();
            foreach (var email in sentEmails)
            {
                if (!string.IsNullOrEmpty(email.account__v))
                {
                    var account = DataServiceUtils.GetObjectFromId("account__v", email.account__v,
                        new List<string> { "formatted_name__v" }) as MAccount;
                    if (account != null && !accountCache.ContainsKey(account.FormattedName))
                    {
                        accountCache.Add(account.formatted_name__v, email);
                    }
                }
            }
            // Example: children for accounts "Baker" and "Adams" sort to "Adams", and that child
            // email is reloaded below. With no resolvable accounts, first is null and the group
            // parent itself is used.
            var keys = accountCache.Keys.ToList();
            keys.Sort();
            var first = keys.Count > 0 ? accountCache[keys[0]] : null;

			if (first != null)
			{
				var groupEmailRetrievalFields = new HashSet<string> {
					"email_sent_date__v",
					"approved_email_template__v",
					"product__v",
					"account_email__v",
					"sent_email_status__v",
					"ownerid__v",
					"created_by__v",
					"object_type__v",
					"parent_email__v",
					"created_date__v",
					"product_display__v",
					"email_config_values__v",
					"email_fragments__v",
					"detail_group__v"
				};
				// Replaces sentEmail with the chosen child, reloaded with the listed fields, so
				// the template, owner and viewer below all work on the child rather than the group
				// parent.
				sentEmail = DataServiceUtils.GetObjectFromId("sent_email__v", first.id, groupEmailRetrievalFields) as MSentEmail;
			}
        }

        // Denies when metadata is incomplete or the email has no template.
        if (!emailParentageCompleted || string.IsNullOrEmpty(sentEmail.approved_email_template__v))
        {
			new ScrollableDialogBox(string.Empty, noAccessMsg).ShowWarning();
            return;
        }

        // The template must resolve to an approved document that carries an HTML file.
        var approvedEmail = DataServiceUtils.GetObjectFromId("approved_document__v", sentEmail.approved_email_template__v,
            new HashSet<string> { "id", "email_html_file__v" }) as MApprovedDocument;
        if (approvedEmail == null || string.IsNullOrEmpty(approvedEmail.email_html_file__v))
        {
			new ScrollableDialogBox(string.Empty, noAccessMsg).ShowWarning();
            return;
        }

        // Looks up stored attachments named "AppEmail__" plus the template name, newest first. The
        // warning below fires only when no attachment is found and the template also has no HTML
        // file.
        var dataService1 = DataServiceFactory.GetInstance();
        dataService1.ObjectName = "attachment__sys";
        dataService1.SelectFields = new HashSet<string>()
            {
                "id",
                "name__v",
                "Body"
            };

        dataService1.WhereClause = "Name = ? order by modified_date__v DESC";
        dataService1.SetBindVariables(new List<object>() { "AppEmail__" + approvedEmail.name__v });

        dataService1.Execute();

        if (dataService1.GetSObjects().FirstOrDefault() == null && string.IsNullOrEmpty(approvedEmail.email_html_file__v))
        {
			new ScrollableDialogBox(string.Empty, noAccessMsg).ShowWarning();
            return;
        }

        var allowed = false;
        // The setting defaults to 0. Values of 0 or below, or above 2, allow anyone to view. A
        // value of 2 allows only the email owner. A value of 1 allows the owner and any user whose
        // role is above the owner's role.
        int emailLinkType = TortenexSettings.GetIntegerWithDefault("timeline_view_email_link__v", string.Empty, string.Empty, 0, "approved_email_settings__v");
        if (emailLinkType <= 0 || emailLinkType < 0 || emailLinkType > 2)
        {
            allowed = true;
        }
        else if (emailLinkType == 2)
        {
            // Find emails sent user id and my user id, if same then its mine
            if (sentEmail.ownerid__v == MUser.LoginUser.id) // same user
            {
                allowed = true;
            }
        }
        else
        {
            // Mode 1: the owner is allowed directly; other users are checked through the role
            // hierarchy, but only when the user_role__sys object is described.
            MUser loginUser = MUser.LoginUser;
            if (sentEmail.ownerid__v == loginUser.id)
            {
                allowed = true;
            }
            else if (_metadataProvider.GetDescribeObjectResult("user_role__sys") != null)
            {
                MUser owner1 = null;
                MUserRole ownerUserRole = null;
                // Get myRoleId
                // Get Owners User and Role
                // Navigate up the Managers Roles to see if
                // Any are my role if so ok, else declined
                var myRoleSObj = DataServiceUtils.GetObjectFromId("user_role__sys",
                    loginUser.userroleid__v, new List<string>() { "id" });
                if (myRoleSObj != null)
                {
                    string myRoleId = myRoleSObj.id;

                    owner1 = DataServiceUtils.GetObjectFromId("user__sys", sentEmail.ownerid__v,
                                new List<string>() { "userroleid__v" }) as MUser;

                    if (owner1 != null)
                    {
                        ownerUserRole = DataServiceUtils.GetObjectFromId("user_role__sys", owner1.userroleid__v,
                                new List<string>() { "id", "ParentRoleId" }) as MUserRole;
                        if (ownerUserRole != null)
                        {
                            // Other guy is owner
                            // See if I'm in his tree
                            string nextRoleId = ownerUserRole.ParentRoleId;
                            // The walk ends on a match, on a role that cannot be read, or at a
                            // role without a parent.
                            while (!string.IsNullOrEmpty(nextRoleId))
                            {
                                if (nextRoleId == myRoleId)
                                {
                                    allowed = true;
                                    break;
                                }
                                else
                                {
                                    ownerUserRole = DataServiceUtils.GetObjectFromId("user_role__sys", nextRoleId,
                                    new List<string>() { "id", "ParentRoleId" }) as MUserRole;
                                    if (ownerUserRole != null)
                                    {
                                        nextRoleId = ownerUserRole.ParentRoleId;
                                    }
                                    else
                                    {
                                        nextRoleId = string.Empty; // Quit loop
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        
        // The viewer is created first; a popup sized to the whole window opens only if the viewer
        // could process the email, otherwise the same warning is shown.
        if (allowed)
		{
			var popup = new Popup();
			var emailViewer = new EmailViewer(sentEmail, this);
			if (emailViewer.HasProcessedEmail)
			{
				popup.XamlRoot = App.XamlRoot;
				popup.Height = App.Window.Bounds.Height;
				popup.Width = App.Window.Bounds.Width;
				popup.Child = emailViewer;
				popup.IsOpen = true;
			} else 
			{
				new ScrollableDialogBox(string.Empty, noAccessMsg).ShowWarning();
			}
		}
		else
		{
			new ScrollableDialogBox(string.Empty, noAccessMsg).ShowWarning();
		}
    }


    #region Sub Tasks

    /// <summary>
    /// Loads the sample rows for the call and its child calls together with each row's product, and
    /// returns them sorted by product name.
    /// </summary>
    private List<SObject> GetCallSamples(MCall parentCall, IList<SObject> childCalls)
    {
        var models = new List<SObject>();
        var productService = DataServiceFactory.GetInstance();
        productService.ObjectName = "product__v";
        productService.SelectFields = new HashSet<string>() { "name__v", "product_type__v" };
        productService.OrderByClause = " ORDER BY name__v";
        var dataService = DataServiceFactory.GetInstance();
        dataService.ObjectName = "call2_sample__v";
        dataService.SelectFields = new HashSet<string>() { "id", "call2__v", "quantity__v" };
        // Child call ids come first and the call's own id is added last. A null child list gives a
        // query on the call alone.
        var callIds = childCalls?.Select(x => x.id).ToList() ?? new List<string>();
        callIds.Add(parentCall.id);
        dataService.WhereClause = "call2__v ";
        // Adds one placeholder per id. Example: two child calls plus the parent produce "call2__v
        // in (?, ?, ?)".
        dataService.WhereClause += "in (" + string.Join(", ", callIds.Select(x => "?")) + ")";
        dataService.SetBindVariables(callIds.Cast<object>().ToList());

        // Joins each sample's product under the relation name product__vr, which BuildCallSubTasks
        // reads through References.
        dataService.AddParent("product__vr", productService);
        dataService.Execute();
        foreach (MCallSample sample in dataService.GetSObjects())
        {
            models.Add(sample);
        }

        return models.OrderBy(x => x.GetParent("product__vr")?.name__v).ToList();
    }

    /// <summary>
    /// Fills all four lists for a call. Main rows come in this order: address, business accounts,
    /// products, samples, co-browse presentation, status. Attendees go to the secondary list,
    /// co-browse views to their own list, and key message slides to the CLM list.
    /// </summary>
    private async Task BuildCallSubTasks()
    {
        var call = (MCall)(_model);

        if (!string.IsNullOrWhiteSpace(call.address__v))
        {
            _subTasks.Add(new VMSubActivityDetails() { SubActivityType = SubActivityType.Address, ActivityText = call.address__v });
        }

        IList<SObject> childCalls = null;

        if (DesignMode.DesignModeEnabled)
        {
            _subTasks.Add(new VMSubActivityDetails() { SubActivityType = SubActivityType.Building, ActivityText = "Fake Business Name" });
        }
        else
        {
            // Child Call Accounts First
            HashSet<string> accountIds = new HashSet<string>();

            // Group call accounts are gathered only when the call object has a parent_call__v
            // field: first the child calls' accounts, then the parent call's account. The HashSet
            // removes duplicates.
            if (_metadataProvider.GetFieldDefn(_model.SObjName, "parent_call__v") != null)
            {
                // Child Accounts First

                string whereClause = string.Empty;
                // Child calls can point at the server id or at the mobile id, so both are matched
                // when a mobile id exists.
                if (string.IsNullOrEmpty(_model.mobile_id__v))
                {
                    whereClause = $"parent_call__v = '{_model.id}'";
                }
                else
                {
                    whereClause = $"parent_call__v = '{_model.id}' or parent_call__v = '{_model.mobile_id__v}'";
                }

                // Long ids also match children whose parent is the call that stores this id as its
                // mobile id, using the same rule as the email query.
                if (_model.id.Length > 18 && _metadataProvider.GetFieldDefn("call2__v", "mobile_id__v") != null)
                {
                    whereClause += $" OR parent_call__v = (Select id from call2__v where mobile_id__v = '{_model.id}')";
                }

                childCalls = DataServiceUtils.GetObjectsByQuery(_model.SObjName,
                    new HashSet<string> { "account__v" },
                    whereClause);
                // The children are cleaned right after their account is read. The same list is
                // still passed to GetCallSamples, which reads only their ids.
                foreach (var sobj in childCalls)
                {
                    MCall childCall = (MCall)sobj;

                    accountIds.Add(childCall.account__v);
                    sobj.Cleanup();
                }

                // Parent Account Second
                if (!string.IsNullOrEmpty(call.parent_call__v))
                {
                    // The parent call contributes its account too, so a child call's card also
                    // lists the group's main account.
                    MCall parentCall = DataServiceUtils.GetObjectFromId("call2__v", call.parent_call__v, new List<string>{ "account__v" }) as MCall;
                    if (parentCall != null)
                    {
                        accountIds.Add(parentCall.account__v);
                        parentCall.Cleanup();
                    }
                }

            }

            // Each collected account is loaded to check its kind. Person accounts are skipped, and
            // business accounts are shown only when the business account control or the group
            // activities field is on the call's layout.
            foreach (var accountId in accountIds)
            {
                var account = DataServiceUtils.GetObjectFromId("account__v", accountId, new List<string> { "name__v", "ispersonaccount__v" }) as MAccount;

                if (account != null)
                {
					if (!account.ispersonaccount__v)
					{
						if (_metadataProvider.IsControlOnLayout("call2__v", call.object_type__v, "business_account__v") ||
							IsOnPageLayout("call2__v", call.object_type__v, "zvod_unique_group_activities__v"))
						{
							_subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Building, ActivityText = account.name__v });
						}
					}
					account.Cleanup();
                }
            }
        }

        // Products appear only when the products section or the group activities field is on the
        // layout; the designer always shows them.
        if (!string.IsNullOrWhiteSpace(call.detailed_products__v))
        {
            if (DesignMode.DesignModeEnabled || _metadataProvider.IsControlSectionOnPageLayout("call2__v", call.object_type__v, ControlSectionType.Products) || IsOnPageLayout("call2__v", call.object_type__v, "zvod_unique_group_activities__v"))
            {
				// Double spaces in the stored product list become ", ". Example: "ProdA  ProdB" is
				// shown as "ProdA, ProdB".
				_subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Product, ActivityText = call.detailed_products__v.Replace("  ", ", ") });
			}
        }

        // Samples from child calls are included, so a group call shows the totals for the whole
        // group.
        List<SObject> sampleList = GetCallSamples(call, childCalls);

        // Quantities are summed per product name. Example: samples of X with quantities 2 and 3
        // and one sample of Y with quantity 1 give the text "X (5), Y (1)".
        Dictionary<string, int> sampleDictionary = new Dictionary<string, int>();

        foreach (MCallSample sample in sampleList)
        {
            if (sample.References.ContainsKey("product__vr"))
            {
                var product = (MProduct)sample.References["product__vr"];
                if (!sampleDictionary.ContainsKey(product.name__v))
                {
                    sampleDictionary.Add(product.name__v, sample.quantity__v);
                }
                else
                {
                    sampleDictionary[product.name__v] = sampleDictionary[product.name__v] + sample.quantity__v;
                }
            }
        }

        // Builds the comma-separated text; the separator is added only before the second and later
        // entries.
        string samples = string.Empty;
        foreach (KeyValuePair<string, int> sample in sampleDictionary)
        {
            if (samples != string.Empty)
            {
                samples += ", ";
            }
            samples = $"{samples}{sample.Key} ({sample.Value})";
        }
        if (!string.IsNullOrWhiteSpace(samples))
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Samples, ActivityText = samples });
        }

        // A planned co-browse session (call saved__v with a presentation and presenter URL, both
        // objects described, and the co-browse field on the layout) shows the content name,
        // resolved through the deployment record.
        if (DesignMode.DesignModeEnabled)
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.CoBrowse, ActivityText = "CoBrowse" });
        }
        else if (call.call2_status__v == "saved__v" && !string.IsNullOrEmpty(call.cobrowse_presentation__v)
                 && !string.IsNullOrEmpty(call.cobrowse_url_presenter__v)
                 && _metadataProvider.GetDescribeObjectResult("content_deployment__v") != null
                 && _metadataProvider.GetDescribeObjectResult("multichannel_content__v") != null
                 && IsOnPageLayout("call2__v", call.object_type__v, "cobrowse__v"))
        {
            MContentDeployment deployment = DataServiceUtils.GetObjectFromId("content_deployment__v",
                call.cobrowse_presentation__v, new List<string> { "multichannel_content__v" }) as MContentDeployment;
            if (deployment != null)
            {
                MMultiChannelContent content = DataServiceUtils.GetObjectFromId("multichannel_content__v",
                deployment.multichannel_content__v, new List<string> { "name__v" }) as MMultiChannelContent;
                if (content != null)
                {
                    _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.CoBrowse, ActivityText = content.name__v });
                    content.Cleanup();
                }
                deployment.Cleanup();
            }
        }

        // Adds the call status as a picklist label; a blank status adds no row.
        TryAddStatusSubTask(_model.SObjName, call.call2_status__v, "call2_status__v");

        if (DesignMode.DesignModeEnabled)
        {
            _secondarySubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Person, ActivityText = "Mickey Mouse" });
            _secondarySubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Person, ActivityText = "Bugs Bunny" });
            _secondarySubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Blank, ActivityText = " + 6 more (15 total)", DisplayBold = true });
        }
        else if (call.attendees__v > 0)
        {
            // Attendee names are read through a full call report view model in VIEW state, so this
            // path also runs that model's initialization.
            _vmCallRep = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(_model.id, _model.SObjName, _model.object_type__v, eObjectState.VIEW) as VMCallReport;
            _vmCallRep.PostInitInstance();
            var attendingAttendees = _vmCallRep.Attendees.Where(x => x.Attending == true).ToList();

            // The counter starts at 1 and the loop breaks once it passes 10, so at most ten names
            // are added.
            int cnt = 1;
            foreach (var att in attendingAttendees)
            {
                _secondarySubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Person, ActivityText = att.DisplayName });
                cnt++;
                if (cnt > 10)
                {
                    break;
                }
            }

            // Example: 13 attending attendees give ten name rows followed by " +3 more (13 Total)"
            // in bold.
            if (attendingAttendees.Count > 10)
            {
                var extra = $" +{attendingAttendees.Count - 10} more ({attendingAttendees.Count} Total)";
                _secondarySubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Blank, ActivityText = extra, DisplayBold = true });
            }
            _vmCallRep.Cleanup();
        }


        if (DesignMode.DesignModeEnabled)
        {
            _coBrowseSubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.View, ActivityText = "Cobrowse viewed x in y" });
            _coBrowseSubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.View, ActivityText = "Cobrowse viewed b in y" });
            _coBrowseSubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.View, ActivityText = "Cobrowse viewed b in y" });
            _coBrowseSubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.View, ActivityText = "Cobrowse viewed b in y with super long text description haahah which is not quite long enough but this should do it" });
            _coBrowseSubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.View, ActivityText = "Cobrowse viewed b in y another long text description" });
            _coBrowseSubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.View, ActivityText = "Cobrowse viewed b in y" });
        }
        else if (call.call2_status__v == "submitted__v" &&
                 _metadataProvider.GetDescribeObjectResult("multichannel_activity_line__v") != null
                 && _metadataProvider.GetDescribeObjectResult("multichannel_content__v") != null
                 && _metadataProvider.GetDescribeObjectResult("multichannel_content_asset__v") != null
                 && !string.IsNullOrEmpty(call.cobrowse_url_presenter__v)
                 && IsOnPageLayout("call2__v", call.object_type__v, "cobrowse__v"))
        {
            // Submitted co-browse calls list slide views. This first resolves the id of the active
            // cobrowse__v record type of multichannel_activity_line__v, used to filter the lines.
            var dataService1 = DataServiceFactory.GetInstance();
            dataService1.ObjectName = "object_type__v";
            dataService1.SelectFields = new HashSet<string> { "id" };
            dataService1.WhereClause = "status__v='active__v' AND object_name__v = 'multichannel_activity_line__v' AND api_name__v = 'cobrowse__v'";
            dataService1.Execute();
            var ot = dataService1.GetSObjects().FirstOrDefault();
            string cobro_type = string.Empty;
            if (ot != null)
            {
                cobro_type = ot.id;
            }

            // Activity lines are matched to the call by id, by mobile id and by the long-id
            // sub-select, then restricted to the co-browse record type.
            var dataService2 = DataServiceFactory.GetInstance();
            dataService2.ObjectName = "multichannel_activity_line__v";
            dataService2.SelectFields = new HashSet<string>{ "multichannel_content_asset__v", "multichannel_content__v" };

            // The OR alternatives sit inside parentheses, so the record type condition applies to
            // all of them. Example: "(call__v = ? OR call__v = ?) AND object_type__v = ?".
            StringBuilder sb = new StringBuilder("(");

            List<object> bindVars = new List<object>();
            bindVars.Add(call.id);

            if (string.IsNullOrEmpty(call.mobile_id__v))
            {
                sb.Append("call__v = ?");
            }
            else
            {
                sb.Append("call__v = ? OR call__v = ?");
                bindVars.Add(call.mobile_id__v);
            }

            if (call.id.Length > 18 && _metadataProvider.GetFieldDefn("call2__v", "mobile_id__v") != null)
            {
                sb.Append(" OR call__v = (Select id from call2__v where mobile_id__v = ?)");
                bindVars.Add(call.id);
            }

            sb.Append(") AND object_type__v = ?");
            bindVars.Add(cobro_type);

            dataService2.WhereClause = sb.ToString();
            dataService2.SetBindVariables(bindVars);
            dataService2.Execute();
            // Lines are shown in the order they were viewed.
            var coBrowseLines = dataService2.GetSObjects().Cast<MMultiChannelActivityLine>().OrderBy(x => x.datetime__v).ToList();

            // With no lines, a single "did not occur" row is shown. Lines lacking either a content
            // id or an asset id are skipped without a row.
            if (coBrowseLines.Count == 0)
            {
                string noAccessMsg = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_ENGAGE_COBROWSE_ZVOD_NEVER_HAPPENED,
                    MessageCatalogConstants.MSG_CAT_ENGAGE,
                    "Presentation did not occur", null);
                _coBrowseSubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.View, ActivityText = noAccessMsg });
            }
            else
            {
                string viewMsgFmt = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_MULTICHANNEL_COBROWSE_SLIDE_PRESENTATION_VIEWED_NOTIFICATION,
                    MessageCatalogConstants.MSG_CAT_MULTICHANNEL,
                    "Viewed {0} in {1}", null);

                // Each row reads "Viewed {asset} in {content}". A name that cannot be loaded is
                // left empty in the text.
                foreach (var line in coBrowseLines)
                {
                    string contentName = string.Empty;
                    string assetName = string.Empty;
                    if (!string.IsNullOrEmpty(line.multichannel_content__v) && !string.IsNullOrEmpty(line.multichannel_content_asset__v))
                    {
                        MMultiChannelContent content = DataServiceUtils.GetObjectFromId("multichannel_content__v", line.multichannel_content__v, new List<string>{"name__v"}) as MMultiChannelContent;
                        if (content != null)
                        {
                            contentName = content.name__v;
                            content.Cleanup();
                        }

                        MMultiChannelContentAsset asset =
                            DataServiceUtils.GetObjectFromId("multichannel_content_asset__v", line.multichannel_content_asset__v, new List<string> {"name__v"}) as MMultiChannelContentAsset;
                        if (asset != null)
                        {
                            assetName = asset.name__v;
                            asset.Cleanup();
                        }
                        _coBrowseSubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.View, ActivityText = string.Format(viewMsgFmt, assetName, contentName) });
                    }
                }
            }
        }
        // CoBrowseSubTasksDisplayList is built anew on each read, so it needs an explicit
        // notification after the underlying list changes.
        RaisePropertyChanged("CoBrowseSubTasksDisplayList");


        if (DesignMode.DesignModeEnabled)
        {
            _CLMSubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.CLM, ActivityText = "Test CLM no Image asdasdasdasd ad asdasdasdasdasd asdasdasasdasdasdasdasdasdsadasdassdasd" });
            _CLMSubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.CLMWithImage, ActivityText = "Test CLM with Image ad asd asda sdasdasda sdasasddasdasdasdasdasdasddasdasdasdasdasdasd", Image = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/icon_timeline_document.png")) });
        }
        else if (_metadataProvider.GetDescribeObjectResult("call2_key_message__v") != null
                 && _metadataProvider.IsControlSectionOnPageLayout("call2__v", call.object_type__v, ControlSectionType.key_messages_section__v))
        {
            // Key message slides are listed only when call2_key_message__v is described and its
            // section is on the call layout.
            string noSlideText = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CLM_SLIDE_INFO_NOT_AVAILABLE,
                    MessageCatalogConstants.MSG_CAT_CLM,
                    "Slide information not available.", null);

            string noDescText = MessageManager.getMessageCatalogWithDefault(
                   MessageCatalogConstants.MSG_CLM_SLIDE_NO_DESCRIPTION,
                   MessageCatalogConstants.MSG_CAT_CLM,
                   "No description", null);

            IList<SeltaVo.Model.SObject> keys = null;

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "call2_key_message__v";
            dataService.SelectFields = new HashSet<string>{ "key_message__v", "start_time__v", "slide_document__v", "share_channel__v" };
            var keyMessageBindVariables = new List<object>() { call.id };
            // Key messages are matched to the call in the same three ways as the other child
            // queries, with their bind variables kept in step.
            if (string.IsNullOrEmpty(call.mobile_id__v))
            {
                dataService.WhereClause = "call2__v = ?";
            }
            else
            {
                dataService.WhereClause = "call2__v = ? OR call2__v = ?";
                keyMessageBindVariables.Add(call.mobile_id__v);
            }

            if (call.id.Length > 18 && _metadataProvider.GetObjectField("mobile_id__v", "call2__v") != null)
            {
                dataService.WhereClause += " OR call2__v = (Select id from call2__v where mobile_id__v = ?)";
                keyMessageBindVariables.Add(call.id);
            }
            dataService.SetBindVariables(keyMessageBindVariables);
            dataService.Execute();

            keys = dataService.GetSObjects();
            var slideCount = 0;
            if (keys != null && keys.Count > 0)
            {
                // Slides are listed in the order they were presented.
                var orderedKeys = keys.OrderBy(x => x.GetValue("start_time__v"));
                foreach (SObject sobj in orderedKeys)
                {
                    var call_Key_Message = (MCallKeyMessage)sobj;

                    // Without the key_message__v object, each record becomes a "not available"
                    // row; these rows do not count toward slideCount.
                    if (_metadataProvider.GetDescribeObjectResult("key_message__v") != null)
                    {
                        if (call_Key_Message.key_message__v.IsSomething() || call_Key_Message.slide_document__v.IsSomething())
                        {
                            LogicalKeyMessage logicalKeyMessage = null;
                            // A key message reference is preferred over a slide document; the bool
                            // tells VMCLM which kind of id is passed.
                            if (call_Key_Message.key_message__v.IsSomething())
                            {
                                logicalKeyMessage = VMCLM.GetKeyMessage(call_Key_Message.key_message__v, true);
                            }
                            else
                            {
                                logicalKeyMessage = VMCLM.GetKeyMessage(call_Key_Message.slide_document__v, false);
                            }

                            // Only slides that resolve to a CLM id or a media file are shown and
                            // counted. An empty description is replaced by the "No description"
                            // text and shown in italics.
                            if (logicalKeyMessage != null && (logicalKeyMessage.CLM_ID.IsSomething() || logicalKeyMessage.MediaFileName.IsSomething()))
                            {
                                var desc = logicalKeyMessage.Description;
                                if (string.IsNullOrWhiteSpace(desc))
                                {
                                    desc = noDescText;
                                }

                                string shareChannelLabel = null;

                                // Shows the share channel's picklist label when one is set and
                                // resolves.
                                if (!string.IsNullOrEmpty(call_Key_Message.share_channel__v))
                                {
                                    var picklistValue = _metadataProvider.GetPicklistLabel(call_Key_Message.share_channel__v, "call2_key_message__v", "share_channel__v");
                                    if (!string.IsNullOrEmpty(picklistValue)) {
                                        shareChannelLabel = picklistValue;
                                    }
                                }

                                // Awaits the stored thumbnail. Slides with an image use the image
                                // row type, and the others fall back to a text-only row.
                                BitmapImage slideImage = await RepoOverview.getStoredThumbnail(logicalKeyMessage);
                                if (slideImage != null)
                                {
                                    _CLMSubTasks.Add(new VMSubActivityDetails{ SubActivityType = SubActivityType.CLMWithImage, ActivityText = desc, Image = slideImage, DisplayItalic = (desc == noDescText), ShareChannelLabel = shareChannelLabel});
                                }
                                else
                                {
                                    _CLMSubTasks.Add(new VMSubActivityDetails{ SubActivityType = SubActivityType.CLM, ActivityText = desc, DisplayItalic = (desc == noDescText), ShareChannelLabel = shareChannelLabel});
                                }
                                slideCount++;
                                shareChannelLabel = null;
                            }
                        }
                    }
                    else
                    {
                        _CLMSubTasks.Add(new VMSubActivityDetails{ SubActivityType = SubActivityType.CLM, ActivityText = noSlideText, DisplayItalic = true });
                    }

                    sobj.Cleanup();
                }

                // The bold "{n} slides" header is inserted at the top only when at least one slide
                // was counted. Example: three shown slides give "3 slides" first.
                if (slideCount > 0)
                {
                    var fmt = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_CLM_SLIDE_COUNT_N,
                        MessageCatalogConstants.MSG_CAT_CLM,
                        "{0} slides", null);
                    _CLMSubTasks.Insert(0, new VMSubActivityDetails { SubActivityType = SubActivityType.Document, ActivityText = string.Format(fmt, slideCount), DisplayBold = true });

                }
            }
        }
    }

    /// <summary>
    /// Group emails list their recipients; other emails list their details and tracking events.
    /// </summary>
    private void BuildApprovedEmailSubTasks()
    {
        var sentEmail = (MSentEmail)_model;

        if (sentEmail.sent_email_status__v == "group__v")
        {
            BuildGroupEmailSubTasks(sentEmail);
            return;
        }

        BuildStandardEmailSubTasks(sentEmail);
    }

    /// <summary>
    /// Shows the template name and products, then the sorted formatted names of all child emails'
    /// accounts, capped like the attendee list: ten names, then a bold "+n more (total Total)" row.
    /// </summary>
    private void BuildGroupEmailSubTasks(MSentEmail sentEmail)
    {
        if (!string.IsNullOrWhiteSpace(sentEmail.approved_email_template__v))
        {
            MApprovedDocument approvedDoc = DataServiceUtils.GetObjectFromId("approved_document__v",
                sentEmail.approved_email_template__v, new List<string> { "name__v" }) as MApprovedDocument;
            if (approvedDoc != null)
            {
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Document, ActivityText = approvedDoc.name__v });
                approvedDoc.Cleanup();
            }
        }

        if (!string.IsNullOrWhiteSpace(sentEmail.product_display__v))
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Product, ActivityText = sentEmail.product_display__v });
        }

        // Uses the same three-way parent match as ShowRawEmail to find the child emails.
        var dataService = DataServiceFactory.GetInstance();
        dataService.ObjectName = "sent_email__v";
        dataService.SelectFields = new HashSet<string>{ "account__v" };
        var bindVariables = new List<object>() { sentEmail.id };
        if (string.IsNullOrEmpty(sentEmail.mobile_id__v))
        {
            dataService.WhereClause = "parent_email__v = ?";
        }
        else
        {
            dataService.WhereClause = "parent_email__v = ? OR parent_email__v = ?";
            bindVariables.Add(sentEmail.mobile_id__v);
        }
        if (sentEmail.id.Length > 18 && _metadataProvider.GetFieldDefn("sent_email__v", "mobile_id__v") != null)
        {
            dataService.WhereClause += " OR parent_email__v = (Select id from sent_email__v where mobile_id__v = ?)";
            bindVariables.Add(sentEmail.id);
        }
        dataService.SetBindVariables(bindVariables);
        dataService.Execute();
        IList<SObject> sentEmails = dataService.GetSObjects();
        var names = new List<string>();
        foreach (MSentEmail email in sentEmails)
        {
            if (!string.IsNullOrEmpty(email.account__v))
            {
                MAccount account = DataServiceUtils.GetObjectFromId("account__v", email.account__v, new List<string>{ "formatted_name__v" }) as MAccount;
                if(account != null)
                {
                    names.Add(account.formatted_name__v);
                }
            }
        }
        // Names are sorted alphabetically; accounts that cannot be loaded are left out.
        names.Sort();

        int cnt = 1;
        foreach (string name in names)
        {
            _secondarySubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Person, ActivityText = name });
            cnt++;
            if (cnt > 10)
            {
                break;
            }
        }

        if (names.Count > 10)
        {
            var extra = $" +{names.Count - 10} more ({names.Count} Total)";
            _secondarySubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Blank, ActivityText = extra, DisplayBold = true });
        }

    }

    /// <summary>
    /// Shows the parent email's account, template, products, recipient address and status in the
    /// main list, then the tracked events in the secondary list.
    /// </summary>
    private void BuildStandardEmailSubTasks(MSentEmail sentEmail)
    {
        // For a child of a group email, the parent's account is shown with the mail icon.
        if (!string.IsNullOrWhiteSpace(sentEmail.parent_email__v))
        {
            MSentEmail parentEmail =
                DataServiceUtils.GetObjectFromId("sent_email__v", sentEmail.parent_email__v, new List<string>() { "account__v" }) as
                    MSentEmail;
            if (parentEmail != null)
            {
                var accountId = parentEmail.account__v;
                parentEmail.Cleanup();
                if (!string.IsNullOrWhiteSpace(accountId))
                {
                    MAccount account = DataServiceUtils.GetObjectFromId("account__v", accountId, new List<string>() { "name__v" }) as MAccount;
                    if (account != null)
                    {
                        _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Mail, ActivityText = account.name__v });
                        account.Cleanup();
                    }
                }
            }
        }

        if (!string.IsNullOrWhiteSpace(sentEmail.approved_email_template__v))
        {
            MApprovedDocument approvedDoc = DataServiceUtils.GetObjectFromId("approved_document__v",
                sentEmail.approved_email_template__v, new List<string>() { "name__v" }) as MApprovedDocument;
            if (approvedDoc != null)
            {
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Document, ActivityText = approvedDoc.name__v });
                approvedDoc.Cleanup();
            }
        }


        if (!string.IsNullOrWhiteSpace(sentEmail.product_display__v))
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Product, ActivityText = sentEmail.product_display__v });
        }


        if (!string.IsNullOrWhiteSpace(sentEmail.account_email__v))
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.EmailAddress, ActivityText = sentEmail.account_email__v });
        }

        // The stored status code is shown as its picklist label.
        if (!string.IsNullOrWhiteSpace(sentEmail.sent_email_status__v))
        {
            var field = _metadataProvider.GetObjectField("sent_email_status__v", sentEmail.SObjName);
            var label = ValueFormatter.ValueToPicklistLabel(sentEmail.sent_email_status__v, field);
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = label });
        }

        // Tracking events are read only when the email_activity__v object is described.
        if (_metadataProvider.GetDescribeObjectResult("email_activity__v") != null)
        {
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "email_activity__v";
            dataService.SelectFields = new HashSet<string> {"activity_datetime__v", "vault_doc_name__v", "event_type__v"};
            dataService.WhereClause = "sent_email__v = ?";
            dataService.SetBindVariables(new List<object>() { sentEmail.id });
            dataService.Execute();
            
            IEnumerable<MEmailActivity> emailActivities = null;
            // Events are listed oldest first unless the card was created with inversion requested.
            if (_invertEmailDetails)
            {
                emailActivities = dataService.GetSObjects().Cast<MEmailActivity>()
                    .OrderByDescending(x => x.activity_datetime__v);
            }
            else
            {
                emailActivities = dataService.GetSObjects().Cast<MEmailActivity>()
                    .OrderBy(x => x.activity_datetime__v);
            }

            foreach (var act in emailActivities)
            {
                SubActivityType subActivityType;
                var activityText = string.Empty;

                // Only events with both a timestamp and a type produce a row. The text is the
                // general date/time pattern followed by a localized message, for example the date
                // and time, then "Opened the email.".
                if (act.activity_datetime__v.HasValue && !string.IsNullOrWhiteSpace(act.event_type__v))
                {
                    activityText = activityText + act.activity_datetime__v.Value.ToString("g") + " ";

                    var field = _metadataProvider.GetFieldDefn(act.SObjName, "event_type__v");

                    // Each known event type picks an icon and a message. Bounced and delivered
                    // events use the picklist label, and downloaded and viewed events insert the
                    // document name.
                    switch (act.event_type__v)
                    {
                        case "bounced__v":
                        {
                            subActivityType = SubActivityType.Bounce;
                            var label = ValueFormatter.ValueToPicklistLabel(act.event_type__v, field);
                            activityText += label;
                        }
                            break;
                        case "clicked__v":
                            subActivityType = SubActivityType.Click;
                            activityText += MessageManager.getMessageCatalogWithDefault(
                                MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_CLICKED_NOTIFICATION_SUBTITLE,
                                MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Clicked an email link.", null);
                            break;
                        case "downloaded__v":
                        {
                            subActivityType = SubActivityType.Download;
                            var fmt = MessageManager.getMessageCatalogWithDefault(
                                MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_DOWNLOADED_NOTIFICATION_SUBTITLE,
                                MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Downloaded {0} document.", null);
                            activityText += string.Format(fmt, act.vault_doc_name__v);
                        }
                            break;
                        case "opened__v":
                            subActivityType = SubActivityType.EmailOpen;
                            activityText += MessageManager.getMessageCatalogWithDefault(
                                MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_OPENED_NOTIFICATION_SUBTITLE,
                                MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Opened the email.", null);
                            break;
                        case "unsubscribed__v":
                        {
                            subActivityType = SubActivityType.DNE;
                            var fmt = MessageManager.getMessageCatalogWithDefault(
                                MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_UNSUBSCRIBED_NOTIFICATION_SUBTITLE,
                                MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Unsubscribed from {0} emails.", null);
                            // Product-specific unsubscribes name the email's product display text.
                            activityText += string.Format(fmt, sentEmail.product_display__v);
                        }
                            break;
                        case "unsubscribed_all__v":
                            subActivityType = SubActivityType.DNE;
                            activityText += MessageManager.getMessageCatalogWithDefault(
                                MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_UNSUBSCRIBED_ALL_NOTIFICATION_SUBTITLE,
                                MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Unsubscribed from all emails.", null);
                            break;
                        case "viewed__v":
                            {
                                subActivityType = SubActivityType.View;
                                var fmt = MessageManager.getMessageCatalogWithDefault(
                                    MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_VIEWED_NOTIFICATION_SUBTITLE,
                                    MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Viewed {0} document.", null);
                                activityText += string.Format(fmt, act.vault_doc_name__v);
                            }
                            break;
                        case "delivered__v":
                            subActivityType = SubActivityType.Delivered;
                            var label1 = ValueFormatter.ValueToPicklistLabel(act.event_type__v, field);
                            activityText += label1;
                            break;
                        // Unknown event types are skipped and add no row.
                        default:
                            continue;
                    }
                    _secondarySubTasks.Add(new VMSubActivityDetails {SubActivityType = subActivityType, ActivityText = activityText });
                }
                act.Cleanup();
            }
        }
    }

    /// <summary>
    /// Shows the product, the delivery method with its contact detail, and the status label.
    /// </summary>
    private void BuildMedicalInquirySubTasks()
    {
        var mi = (MMedicalInquiry)_model;

        if (!string.IsNullOrWhiteSpace(mi.product__v))
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Product, ActivityText = mi.product__v });
        }

        if (!string.IsNullOrWhiteSpace(mi.delivery_method__v))
        {
            var field = _metadataProvider.GetFieldDefn(mi.SObjName, "delivery_method__v");
            var method = ValueFormatter.ValueToPicklistLabel(mi.delivery_method__v, field);
            method += " ({0})";
            if (mi.delivery_method__v == "email__v")
            {
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.EmailAddress, ActivityText = string.Format(method, mi.email__v) });
            }
            else if (mi.delivery_method__v == "fax__v")
            {
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Document, ActivityText = string.Format(method, mi.fax_number__v) });
            }
            else if (mi.delivery_method__v == "phone__v")
            {
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Phone, ActivityText = string.Format(method, mi.phone_number__v) });
            }
            else if (mi.delivery_method__v == "mail__v" || mi.delivery_method__v == "urgent_mail__v")
            {
                // Postal address parts are joined with spaces, with ", " before the state, and
                // empty parts are skipped.
                StringBuilder sb = new StringBuilder();
                sb.Append(mi.address_line_1__v);
                if (!string.IsNullOrWhiteSpace(mi.address_line_2__v))
                {
                    sb.Append(" ");
                    sb.Append(mi.address_line_2__v);
                }
                if (!string.IsNullOrWhiteSpace(mi.city__v))
                {
                    sb.Append(" ");
                    sb.Append(mi.city__v);
                }
                if (!string.IsNullOrWhiteSpace(mi.state_province__v))
                {
                    sb.Append(", ");
                    sb.Append(mi.state_province__v);
                }
                if (!string.IsNullOrWhiteSpace(mi.zip__v))
                {
                    sb.Append(" ");
                    sb.Append(mi.zip__v);
                }
                if (!string.IsNullOrWhiteSpace(mi.country__v))
                {
                    sb.Append(" ");
                    sb.Append(mi.country__v);
                }
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Mail, ActivityText = string.Format(method, sb.ToString()) });
            }
        }

        if (!string.IsNullOrWhiteSpace(mi.medical_inquiry_status__v))
        {
            var field = _metadataProvider.GetFieldDefn(mi.SObjName, "medical_inquiry_status__v");
            var label = ValueFormatter.ValueToPicklistLabel(mi.medical_inquiry_status__v, field);
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = label });
        }

    }

    /// <summary>
    /// Shows the event's date range, location, account, address and, when an account was given,
    /// that account's attendee status.
    /// </summary>
    private void BuildMedicalEventSubTasks()
    {
        MMedicalEvent mEvent = (MMedicalEvent)_model;

        // A date row needs either both times or both dates. The times take precedence over the
        // dates for each end.
        if ((mEvent.start_time__v != null && mEvent.end_time__v != null) || (mEvent.start_date__v != null && mEvent.end_date__v != null))
        {
            var startDate = mEvent.start_time__v ?? mEvent.start_date__v.Value;
            var endDate = mEvent.end_time__v ?? mEvent.end_date__v.Value;
            // Example: start and end on 3 and 5 May give "3 May - 5 May" in the short date format.
            if (!startDate.Date.Equals(endDate.Date))
            {
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Calendar, ActivityText = string.Format("{0} - {1}", startDate.DateToString("d"), endDate.DateToString("d")) });
            }
            else if (startDate == endDate)
            {
                // An identical start and end is shown as an all-day event on that date.
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Calendar, ActivityText = string.Format("{0} , {1}", startDate.DateToString("d"), MessageManager.getMessageCatalogWithDefault("ALL_DAY", MessageCatalogConstants.MSG_CAT_TABLET, "All Day")) });
            }
            else
            {
                // Same day with different times shows the date followed by "start time - end time"
                // in the culture's short time pattern.
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Calendar, ActivityText = string.Format("{0} , {1}", startDate.DateToString("d"), startDate.DateToString(LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern) + " - " + endDate.DateToString(LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern)) });
            }
        }
        else if (mEvent.start_date__v != null && mEvent.end_date__v == null)
        {
            // A start date without an end date is shown as an all-day event.
            var startDate = mEvent.start_date__v.Value;
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Calendar, ActivityText = string.Format("{0} , {1}", startDate.DateToString("d"), MessageManager.getMessageCatalogWithDefault("ALL_DAY", MessageCatalogConstants.MSG_CAT_TABLET, "All Day")) });
        }

        if (!string.IsNullOrWhiteSpace(mEvent.location__v))
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Address, ActivityText = mEvent.location__v });
        }

        if (!string.IsNullOrWhiteSpace(mEvent.account__v))
        {
            SeltaVo.Model.MAccount account = DataServiceUtils.GetObjectFromId("account__v", mEvent.account__v, new List<string>() { "name__v" }) as MAccount;
            if (account != null)
            {
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = account.name__v });
                
                account.Cleanup();
            }
        }

        if (!string.IsNullOrWhiteSpace(mEvent.address__v))
        {
            // Requests every property declared on MAddress, so that ToString has all the parts it
            // may use.
            var fields = new HashSet<string>();
            foreach (PropertyInfo prop in typeof(MAddress).GetTypeInfo().DeclaredProperties)
            {
                fields.Add(prop.Name);
            }
            MAddress address = DataServiceUtils.GetObjectFromId("address__v", mEvent.address__v, fields) as MAddress;
            if (address != null)
            {
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Address, ActivityText = address.ToString() });
                
                address.Cleanup();
            }
        }

        // The attendee status belongs to the account the timeline is showing, so it needs the
        // account passed at construction.
        if (_account != null)
        {
            TryAddAttendeeStatusSubTask(mEvent.id);
        }
    }

    /// <summary>
    /// Finds the first attendee row for this event and the card's account and shows its status
    /// label.
    /// </summary>
    private void TryAddAttendeeStatusSubTask(string eventId)
    {
        var dataService = DataServiceFactory.GetInstance();
        dataService.ObjectName = "event_attendee__v";
        dataService.SelectFields = new HashSet<string>{ "event_attendee_status__v" };
        // When the account has a mobile id, attendee rows that reference either id match.
        if (string.IsNullOrEmpty(_account.mobile_id__v))
        {
            dataService.WhereClause = "medical_event__v = ? AND account__v = ?";
            dataService.SetBindVariables(new List<object>(){ eventId, _account.id });
        }
        else
        {
            dataService.WhereClause = $"medical_event__v = ? AND (account__v = ? OR account__v = ?)";
            dataService.SetBindVariables(new List<object>() { eventId, _account.id, _account.mobile_id__v });
        }
        dataService.Execute();
        SObject eventAttendee = dataService.GetSObjects().FirstOrDefault();

        if (eventAttendee != null)
        {
            var status = eventAttendee.GetValue("event_attendee_status__v")?.ToString();
            TryAddStatusSubTask("event_attendee__v", status, "event_attendee_status__v");
        }
    }

    /// <summary>
    /// Adds a status row with the picklist label of the given field. A blank status adds nothing,
    /// and the designer always gets a placeholder row.
    /// </summary>
    private void TryAddStatusSubTask(string sObjName, string status, string associatedStatusIdentifier)
    {
        if (DesignMode.DesignModeEnabled)
        {
            var statSub = new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = "Fake Status" };
            _subTasks.Add(statSub);
            return;
        }

        if (!string.IsNullOrWhiteSpace(status))
        {

            var field = _metadataProvider.GetFieldDefn(sObjName, associatedStatusIdentifier);
            var label = ValueFormatter.ValueToPicklistLabel(status, field);
            var statSub = new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = label };
            _subTasks.Add(statSub);
        }
    }

    /// <summary>
    /// Shows the ship-to address, the total quantity and amounts, and the order status.
    /// </summary>
    private void BuildOrderSubTasks()
    {
        var order = (MOrder)_model;

        if (!string.IsNullOrWhiteSpace(order.ship_to_address__v))
        {
            // Loads every declared address property, as the medical event builder does, so
            // ToString has all the parts.
            var fields = new HashSet<string>();
            foreach (PropertyInfo prop in typeof(MAddress).GetTypeInfo().DeclaredProperties)
            {
                fields.Add(prop.Name);
            }
            MAddress address = DataServiceUtils.GetObjectFromId("address__v", order.ship_to_address__v, fields) as MAddress;
            if (address != null)
            {
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Ship, ActivityText = address.ToString() });
                address.Cleanup();
            }
        }

        // Each amount row appears only when its field is defined and placed on the order's view or
        // edit layout; the text is the field label followed by the value.
        var qField = _metadataProvider.GetFieldDefn(order.SObjName, "order_total_quantity__v");
        if (qField != null && IsOnPageLayout("order__v", order.object_type__v, "order_total_quantity__v"))
        {
            var text = qField.Label + ": " + (order.order_total_quantity__v);
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = text });
        }

        var lnField = _metadataProvider.GetFieldDefn(order.SObjName, "order_list_amount__v");
        if (lnField != null && IsOnPageLayout("order__v", order.object_type__v, "order_list_amount__v"))
        {
            var value = string.Empty;
            // Currency amounts are formatted for display with the order's culture; the quantity
            // above is shown as its raw value.
            value = VMSourceToViewTarget.ConvertForView(order.order_list_amount__v, lnField, order.GetCultureInfo(), null, order.SObjName) as string;
            var text = lnField.Label + ": " + value;
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = text });
        }


        var dField = _metadataProvider.GetFieldDefn(order.SObjName, "order_total_discount__v");
        if (dField != null && IsOnPageLayout("order__v", order.object_type__v, "order_total_discount__v"))
        {
            var value = string.Empty;
            value = VMSourceToViewTarget.ConvertForView(order.order_total_discount__v, dField, order.GetCultureInfo(), null, order.SObjName) as string;
            var text = dField.Label + ": " + value;
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = text });
        }

        var neField = _metadataProvider.GetFieldDefn(order.SObjName, "order_net_amount__v");
        if (neField != null && IsOnPageLayout("order__v", order.object_type__v, "order_net_amount__v"))
        {
            var value = string.Empty;
            value = VMSourceToViewTarget.ConvertForView(order.order_net_amount__v, neField, order.GetCultureInfo(), null, order.SObjName) as string;
            var text = neField.Label + ": " + value;
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = text });
        }


        if (!string.IsNullOrWhiteSpace(order.order_status__v))
        {
            var field = _metadataProvider.GetFieldDefn(order.SObjName, "order_status__v");
            var label = ValueFormatter.ValueToPicklistLabel(order.order_status__v, field);
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = label });
        }
    }

    /// <summary>
    /// Inventory monitoring shows only its status label.
    /// </summary>
    private void BuildInventoryMonitoringSubTasks()
    {
        var inv = (MInventoryMonitoring)_model;

        if (!string.IsNullOrWhiteSpace(inv.inventory_monitoring_status__v))
        {

            var field = _metadataProvider.GetFieldDefn(inv.SObjName, "inventory_monitoring_status__v");
            var label = ValueFormatter.ValueToPicklistLabel(inv.inventory_monitoring_status__v, field);
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = label });

        }
    }

    /// <summary>
    /// Shows a URL row, then either Engage slide views or, for custom record types, a summary of
    /// layout fields and related lines.
    /// </summary>
    private void BuildMultiChannelSubTasks()
    {
        var activity = (MMultiChannelActivity)_model;

        // The site's URL is preferred; the activity's own URL is used only when no site URL was
        // added, so at most one URL row appears.
        bool siteAddedToActivityList = false;

        if (!string.IsNullOrEmpty(activity.site__v) && _metadataProvider.GetDescribeObjectResult("site__v") != null)
        {
            MSite site = DataServiceUtils.GetObjectFromId("site__v", activity.site__v, new List<string> { "url__v" }) as MSite;
            if (site != null && !string.IsNullOrEmpty(site.url__v))
            {
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Globe, ActivityText = site.url__v });
                site.Cleanup();
                siteAddedToActivityList = true;
            }
        }

        if (!siteAddedToActivityList && !string.IsNullOrEmpty(activity.url__v))
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Globe, ActivityText = activity.url__v });
        }

        // Engage Call Report have a specialized content formatting per each activity line
        if (!string.IsNullOrEmpty(_model.object_type__v))
        {
            var mcType = _metadataProvider.GetObjectTypeById(_model.object_type__v, "multichannel_activity__v", ObjectTypeFilter.ALL);
            // Engage activities list slide views. The clm__v type lists nothing further, and other
            // types may build the custom summary.
            if (mcType.ApiName == "engage__v")
            {
                if (_metadataProvider.GetDescribeObjectResult("multichannel_activity_line__v") != null
                    && _metadataProvider.GetDescribeObjectResult("multichannel_content__v") != null
                    && _metadataProvider.GetDescribeObjectResult("multichannel_content_asset__v") != null)
                {
                    var dataService2 = DataServiceFactory.GetInstance();
                    dataService2.ObjectName = "multichannel_activity_line__v";
                    dataService2.SelectFields = new HashSet<string>{ "multichannel_content_asset__v", "multichannel_content__v" };

                    dataService2.WhereClause = "multichannel_activity__v = ?";
                    dataService2.SetBindVariables(new List<object>() { _model.id });
                    dataService2.Execute();
                    // Lines are shown in the order they were viewed, as for co-browse calls.
                    var activityLines = dataService2.GetSObjects().Cast<MMultiChannelActivityLine>().OrderBy(x => x.datetime__v).ToList();
                    string viewMsgFmt = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_MULTICHANNEL_ENGAGE_SLIDE_PRESENTATION_VIEWED_NOTIFICATION,
                        MessageCatalogConstants.MSG_CAT_MULTICHANNEL,
                        "Viewed {0} in {1}", null);
                    // Counts only lines with both ids. Once five rows are added and there are more
                    // than five lines, an ellipsis row ends the list. Example: eight complete
                    // lines give five rows and an ellipsis.
                    int cnt = 0;
                    foreach (var line in activityLines)
                    {
                        string contentName = string.Empty;
                        string assetName = string.Empty;
                        if (!string.IsNullOrEmpty(line.multichannel_content__v) && !string.IsNullOrEmpty(line.multichannel_content_asset__v))
                        {
                            MMultiChannelContent content = DataServiceUtils.GetObjectFromId("multichannel_content__v", line.multichannel_content__v, new List<string>{ "name__v" }) as MMultiChannelContent;
                            if (content != null)
                            {
                                contentName = content.name__v;
                                content.Cleanup();
                            }

                            MMultiChannelContentAsset asset =
                               DataServiceUtils.GetObjectFromId("multichannel_content_asset__v", line.multichannel_content_asset__v, new List<string>{ "name__v" }) as MMultiChannelContentAsset;
                            if (asset != null)
                            {
                                assetName = asset.name__v;
                                asset.Cleanup();
                            }
                            _secondarySubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.View, ActivityText = string.Format(viewMsgFmt, assetName, contentName) });
                            cnt++;

                            if (cnt >= 5 && activityLines.Count() > 5)
                            {
                                _secondarySubTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Ellipse, ActivityText = string.Empty });
                                break;
                            }
                        }
                    }
                }
            }
            else if (mcType.ApiName != "clm__v")
            {
                // The custom summary is built only when the icon or color field exists for this
                // custom type.
                if (_hasFLS_MC_Color || _hasFLS_MC_Icon)
                {
                    // Built once per card; later sub-task rebuilds reuse the existing summary.
                    if (VMCustomMCInfo == null)
                    {
                        VMCustomMCInfo = new VMCustomMCInfo();
                        DescribePageConfigBase descConfig = DescribePageBuilder.CreatePageConfig(
                            "multichannel_activity__v",
                            _model.object_type__v, eObjectState.VIEW);
                        if (descConfig != null)
                        {
                            // Reloads the full record without a field list so that any layout
                            // field can be read.
                            SObject record = DataServiceUtils.GetObjectFromId(_model.SObjName, _model.id);
                            DescribeSectionConfig section = descConfig.VSections.FirstOrDefault();
                            if (section != null)
                            {
                                // Core call report data already resolved from this view model object.
                                var bindOnlyFromMap = new List<string>{"account__v", "name__v", "start_datetime__v", "object_type__v"};
                                // Takes up to six fields from the first layout section, skipping
                                // the four that the card already shows. Values that resolve to
                                // null are shown as empty text.
                                foreach (DescribeFieldConfig fieldConfig in section.PageFields.OfType<DescribeFieldConfig>())
                                {
                                    var fieldName = fieldConfig.GetFieldName();
                                    if (!bindOnlyFromMap.Contains(fieldName))
                                    {
                                        string label = fieldConfig.Label;
                                        var value = this.getFieldValue(fieldName, record);
                                        if (value == null)
                                        {
                                            VMCustomMCInfo.FieldData.Add(new VMMCFieldData { Label = label, Value = string.Empty});
                                        }
                                        else
                                        {
                                            VMCustomMCInfo.FieldData.Add(new VMMCFieldData { Label = label, Value = value.ToString()});
                                        }

                                        if (VMCustomMCInfo.FieldData.Count >= 6)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }

                            if (_metadataProvider.GetDescribeObjectResult("multichannel_activity_line__v") != null)
                            {
                                // The related list of activity lines is taken from the same page
                                // layout, when one is configured.
                                DescribeRelatedListConfig descListConfig = descConfig.VRelatedLists.FirstOrDefault(x => x.ObjectName == "multichannel_activity_line__v");
                                if (descListConfig != null)
                                {
                                    List<DescribeFieldConfig> columns = new List<DescribeFieldConfig>();
                                    // Picks the first two columns that are not lookups and not
                                    // name__v.
                                    foreach (DescribeFieldConfig fieldConfig in descListConfig.PageFields)
                                    {
                                        if (fieldConfig.CtrlType == ControlType.Lookup)
                                        {
                                            continue;
                                        }

                                        if (fieldConfig.BindProperty != null && !(fieldConfig.BindProperty == "name__v"))
                                        {
                                            columns.Add(fieldConfig);
                                            if (columns.Count >= 2)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    if (columns.Count > 0)
                                    {
                                        // Lines are sorted by the layout's configured sort column
                                        // before display.
                                        RelatedlistSortCmdParam sortPropertyInfo = descListConfig.GetSortColumn(true);

                                        List<MMultiChannelActivityLine> activityLines = DataServiceUtils
                                            .GetObjectsByQuery("multichannel_activity_line__v",
                                                $"multichannel_activity__v = '{record.id}' OR multichannel_activity__v = '{record.mobile_id__v}'").Cast<MMultiChannelActivityLine>().ToList();
                                        if (activityLines.Count > 0)
                                        {
                                            // With two columns both headers are set, otherwise
                                            // only the first.
                                            if (columns.Count > 1)
                                            {
                                                VMCustomMCInfo.HeaderInfo.Column1 =
                                                    columns[0].GetColumnHeaderLabel();
                                                VMCustomMCInfo.HeaderInfo.Column2 =
                                                    columns[1].GetColumnHeaderLabel();
                                            }
                                            else
                                            {
                                                VMCustomMCInfo.HeaderInfo.Column1 =
                                                    columns[0].GetColumnHeaderLabel();
                                            }

                                            activityLines.Sort(new RelatedListComparer(
                                                SObjectBuilder.GetModelType(sortPropertyInfo.SObjectName),
                                                sortPropertyInfo.SortFieldName, sortPropertyInfo.Ascending,
                                                sortPropertyInfo.RefFieldName));

                                            foreach (MMultiChannelActivityLine line in activityLines)
                                            {
                                                if (columns.Count > 1)
                                                {
                                                    var col1Value = this.getFieldValue(columns[0].BindProperty, line);
                                                    var col2Value = this.getFieldValue(columns[1].BindProperty, line);
                                                    var li = new VMMCRelatedListInfo();
                                                    li.Column1 = col1Value == null ? string.Empty : col1Value.ToString();
                                                    li.Column2 = col2Value == null ? string.Empty : col2Value.ToString();
                                                    VMCustomMCInfo.RelatedData.Add(li);
                                                    // Alternate shading is set only in two-column mode:
                                                    // the 2nd, 4th and 6th rows get the off color.
                                                    li.OffBackColor = ((VMCustomMCInfo.RelatedData.Count % 2) == 0);
                                                }
                                                else
                                                {
                                                    var col1Value = this.getFieldValue(columns[0].BindProperty, line);
                                                    var li = new VMMCRelatedListInfo();
                                                    li.Column1 = col1Value == null ? string.Empty : col1Value.ToString();
                                                    VMCustomMCInfo.RelatedData.Add(li);
                                                }

                                                // At most seven rows are shown, while TotalCount
                                                // keeps the full number of lines for the "more"
                                                // display.
                                                if (VMCustomMCInfo.RelatedData.Count >= 7)
                                                {
                                                    break;
                                                }
                                            }
                                            VMCustomMCInfo.TotalCount = activityLines.Count;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resolves a dotted layout binding path against a record, returning an empty string when the
    /// path is not valid for it.
    /// </summary>
    private object getFieldValue(string fieldName, SObject sobj)
    {
        string[] fieldNameParts = fieldName.Split(".");
        for (var i = 0; i < fieldNameParts.Length; i++)
        {
            var propValue = fieldNameParts[i];
            if (!string.IsNullOrEmpty(propValue))
            {
                if (propValue.StartsWith("CustomFields[") && propValue.EndsWith("]"))
                {
                    // Unwraps a "CustomFields[...]" segment to the bare field name. Example:
                    // "CustomFields[abc__v]" (20 characters) gives Substring(13, 6) = "abc__v".
                    fieldNameParts[i] = propValue.Substring(13,propValue.Length-14);
                }
            }
        }

        if (VMPreviewEmail.IsValidReferencePath(sobj, fieldNameParts))
        {
            return VMPreviewEmail.WalkReferencePath(sobj, fieldNameParts);
        }
        return string.Empty;
    }

    /// <summary>
    /// Shows the title, the publication type, the author's position for this account, and a PubMed
    /// link.
    /// </summary>
    private void BuildPublicationSubTasks()
    {
        var pub = (MPublication)_model;

        if (!string.IsNullOrEmpty(pub.title__v))
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = pub.title__v });
        }

        if (!string.IsNullOrEmpty(pub.publication_type__v))
        {
            var field = _metadataProvider.GetObjectField("publication_type__v", pub.SObjName);
            var label = ValueFormatter.ValueToPicklistLabel(pub.publication_type__v, field);
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = label });
        }

        // The authorship position comes from the link record between this publication and its
        // account; only the first match is shown.
        if (_metadataProvider.GetDescribeObjectResult("stakeholder_publication__v") != null)
        {
            var whereClause = string.Format("account_id__v = '{0}' AND publication_id__v\t= '{1}'", pub.account__v, pub.id);
            var pubRecords = DataServiceUtils.GetObjectsByQuery("stakeholder_publication__v",
                new List<string> { "authorship_position__v" }, whereClause);
            
            var authorPos = pubRecords.FirstOrDefault();
            if (authorPos != null)
            {
                var field = _metadataProvider.GetObjectField("authorship_position__v", "stakeholder_publication__v");
                var label = ValueFormatter.ValueToPicklistLabel(((MStakeHolderPublication)authorPos).authorship_position__v, field);
                _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = label });
            }
        }

        // A PubMed id is shown as the link text with the URL as its target. Without an id, a
        // well-formed URL is shown as the text itself.
        if (!string.IsNullOrEmpty(pub.pubmed_id_name__v))
        {
            var pubSub = new VMSubActivityDetails { SubActivityType = SubActivityType.Globe, ActivityText = pub.pubmed_id_name__v };
            // Parse failures are ignored and leave ActivityUri unset, so the row still shows as
            // plain text.
            if (!string.IsNullOrEmpty(pub.pubmed_url__v) && Uri.IsWellFormedUriString(pub.pubmed_url__v, UriKind.RelativeOrAbsolute))
            {
                try
                {
                    pubSub.ActivityUri = new UriBuilder(pub.pubmed_url__v).Uri;
                }
                catch
                {
                    // just a display so ignore any parsing errors
                }

            }
            _subTasks.Add(pubSub);
        }
        else if (!string.IsNullOrEmpty(pub.pubmed_url__v) && Uri.IsWellFormedUriString(pub.pubmed_url__v, UriKind.RelativeOrAbsolute))
        {
            var pubSub = new VMSubActivityDetails { SubActivityType = SubActivityType.Globe, ActivityText = pub.pubmed_url__v };
            try
            {
                pubSub.ActivityUri = new UriBuilder(pub.pubmed_url__v).Uri;
            }
            catch
            {
                // just a display so ignore any parsing errors
            }

            _subTasks.Add(pubSub);
        }
    }

    /// <summary>
    /// Shows the trial name and the phase, role and status labels, each only when set.
    /// </summary>
    private void BuildClinicalTrialSubTasks()
    {
        var trial = (MClinicalTrial)_model;

        if (!string.IsNullOrEmpty(trial.name__v))
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = trial.name__v });
        }

        if (!string.IsNullOrEmpty(trial.phase__v))
        {
            var field = _metadataProvider.GetFieldDefn(trial.SObjName, "phase__v");
            var label = ValueFormatter.ValueToPicklistLabel(trial.phase__v, field);
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = label });
        }

        if (!string.IsNullOrEmpty(trial.role__v))
        {
            var field = _metadataProvider.GetFieldDefn(trial.SObjName, "role__v");
            var label = ValueFormatter.ValueToPicklistLabel(trial.role__v, field);
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = label });
        }

        if (!string.IsNullOrEmpty(trial.clinical_trial_status__v))
        {
            var field = _metadataProvider.GetFieldDefn(trial.SObjName, "clinical_trial_status__v");
            var label = ValueFormatter.ValueToPicklistLabel(trial.clinical_trial_status__v, field);
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = label });
        }
    }

    /// <summary>
    /// Adds up time_in_state__v across all timeline entries except the solved-to-closed step,
    /// counting null as zero. Example: 3600 open, 7200 escalated and 500 for solved-to-closed give
    /// 10800.
    /// </summary>
    public static double ComputeResolutionTimeSeconds(List<MCaseTimeline> states)
    {
        if(states == null || states.Count == 0)
        {
            return 0.0;
        }

        double seconds = 0.0;

        foreach (var state in states)
        {
            if (state.from_state__v != "solved_state__v" || state.to_state__v != "closed_state__v")
            {
                seconds += state.time_in_state__v ?? 0.0;
            }
        }
        return seconds;
    }

    /// <summary>
    /// Closed cases show the closed icon. The five active states show the escalated icon when
    /// is_escalated__v is true, and any other state shows neither icon.
    /// </summary>
    private void ComputeCaseHeaderIcon()
    {
        var caseObj = _model as MCase;
        if(caseObj == null)
        {
            return;
        }

        var showCaseClosedIocon = false;
        var showCaseEscaltedIcon = false;

        switch (caseObj.state__v) {
          case "closed_state__v":
            showCaseClosedIocon = true;
            showCaseEscaltedIcon = false;
            break;
          case "solved_state__v":
          case "onhold_state__v":
          case "open_state__v":
          case "escalated_state__v":
          case "pending_state__v":
          showCaseClosedIocon = false;
          showCaseEscaltedIcon =  caseObj.is_escalated__v == true;     
          break;
        }

        // The properties are set on the UI thread because they raise change notifications to bound
        // views.
        ThreadingUtil.RunOnUI(() => {
            ShowCaseClosedIcon = showCaseClosedIocon;
            ShowCaseEscalatedIcon = showCaseEscaltedIcon; 
        });
    }

    /// <summary>
    /// Returns an empty string for an empty id. A user that cannot be loaded, or has no name, is
    /// shown as the raw id.
    /// </summary>
    private string ResolveUserName(string userId)
    {
        if (string.IsNullOrEmpty(userId))
        {
            return string.Empty;
        }
        var user = DataServiceUtils.GetObjectFromId("user__sys", userId, new List<string> { "name__v" }) as MUser;
        if (user != null && !string.IsNullOrEmpty(user.name__v))
        {
            return user.name__v;
        }
        return userId;
    }

    /// <summary>
    /// Formats "attempt n result" through the message catalog and appends " - planner" when the
    /// creator resolves. A null attempt count is shown as 0.
    /// </summary>
    private string BuildOutboundTargetActivityHeader(MOutboundTargetActivity attempt)
    {
        var attemptNumber = attempt.attempt_count__v ?? 0;
        var result = string.Empty;

        if (!string.IsNullOrEmpty(attempt.outbound_activity_result__v))
        {
            var resultField = _metadataProvider.GetObjectField("outbound_activity_result__v", "outbound_target_activity__v");
            result = ValueFormatter.ValueToPicklistLabel(attempt.outbound_activity_result__v, resultField);
        }

        var line1 = CoreMessageManager.FormatAttemptNumberResultMessage(
            attemptNumber.ToString(), result);

        var planner = ResolveUserName(attempt.created_by__v);
        var plannerPart = string.IsNullOrEmpty(planner) ? string.Empty : " - " + planner;

        return line1 + plannerPart;
    }

    /// <summary>
    /// Truncates to whole days; 0 or 1 day uses the singular "1" message. Example: 200000 seconds
    /// is 2.31 days and shows as 2 days, while 50000 seconds shows "1".
    /// </summary>
    private string FormatResolutionDays(double seconds)
    {
        var totalDays = (int)(seconds / 86400.0);
        if (totalDays <= 1)
        {
            return CoreMessageManager.FormatNumberDayMessage("1");
        }
        return CoreMessageManager.FormatNumberDaysMessage(totalDays.ToString());
    }

    /// <summary>
    /// Rows are added in this order: escalation date, state with resolution time, first status
    /// note, conversation channel.
    /// </summary>
    private void BuildCaseSubTasks()
    {
        var caseObj = _model as MCase;
        if (caseObj == null)
        {
            return;
        }

        BuildCaseEscalatedDisplay(caseObj);
        BuildCaseStateDisplay(caseObj);
        BuildCaseStatusNotesDisplay(caseObj);
        BuildCaseConversationDisplay(caseObj);
    }

    /// <summary>
    /// Shows the lifecycle state label, falling back to the raw value. Closed cases append the
    /// resolution time when timelines exist.
    /// </summary>
    private void BuildCaseStateDisplay(MCase caseObj)
    {
        var stateRaw = caseObj.state__v;
        var isClosed = stateRaw == "closed_state__v";

        var label = string.IsNullOrEmpty(stateRaw) ? string.Empty :
            VMValueToViewConverter.ConvertLifesycleStateNameToLabel("case__v", "state__v", stateRaw)?.ToString() ?? stateRaw;

        if (isClosed)
        {
            var timelines = RepoCases.GetTimelines(caseObj);
            if (timelines.Count > 0)
            {
                var seconds = ComputeResolutionTimeSeconds(timelines);
                var days = FormatResolutionDays(seconds);
                if (string.IsNullOrEmpty(label))
                {
                    label = $"({VaultCrmCommonMessageManager.ResolutionTimeMessage}: {days})";
                }
                else
                {
                    label += $" ({VaultCrmCommonMessageManager.ResolutionTimeMessage}: {days})";
                }
            }
        }
        if (!string.IsNullOrEmpty(label))
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Disc, ActivityText = label });
        }
    }

    /// <summary>
    /// Shows the date of the earliest transition into escalated_state__v; nothing is shown when no
    /// such timeline entry exists.
    /// </summary>
    private void BuildCaseEscalatedDisplay(MCase caseObj)
    {
        if (caseObj.is_escalated__v == false)
        {
            return;
        }

        var timelines = RepoCases.GetTimelines(caseObj);
        var escalatedEvent = timelines.Where(x => x.to_state__v == "escalated_state__v").OrderBy(x => x.created_date__v).FirstOrDefault();
        if (escalatedEvent == null)
        {
            return;
        }

        var label = VaultCrmCommonMessageManager.EscalatedOnMessage;
        var date = escalatedEvent.created_date__v.DateToString("d");
        _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Warning, ActivityText = label + ": " + date });
    }

    /// <summary>
    /// The first status note is shown with its HTML formatting removed.
    /// </summary>
    private void BuildCaseStatusNotesDisplay(MCase caseObj)
    {
        var statusNoteComment = RepoCases.GetInitialStatusNoteComment(caseObj);
        if (string.IsNullOrEmpty(statusNoteComment))
        {
            return;
        }

        var comment = StringUtils.StripHtmlFormatting(statusNoteComment);
        _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Note, ActivityText = comment });
    }

    /// <summary>
    /// Shows how the case was opened. Without a conversation it shows the manual creation message,
    /// otherwise the conversation's record type label.
    /// </summary>
    private void BuildCaseConversationDisplay(MCase caseObj)
    {
        var conversation = RepoCases.GetConversation(caseObj);

        if (conversation == null)
        {
            _subTasks.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Case, ActivityText = VaultCrmCommonMessageManager.ManualCreationMessage });
            return;
        }
        var rt = _metadataProvider.GetObjectTypeApiNameById(conversation.object_type__v, "case_conversation__v") ?? string.Empty;
        var rtLabel = _metadataProvider.GetObjectTypeByApiName(rt, "case_conversation__v")?.Label;

        if (string.IsNullOrEmpty(rtLabel))
        {
            rtLabel = VaultCrmCommonMessageManager.ManualCreationMessage;
        }

        // Phone and email conversations get their own icons; any other type uses the case icon.
        var icon = rt switch
        {
            "phone__v" => SubActivityType.Phone,
            "email__v" => SubActivityType.EmailAddress,
            _ => SubActivityType.Case
        };

        _subTasks.Add(new VMSubActivityDetails { SubActivityType = icon, ActivityText = rtLabel });
    }

    /// <summary>
    /// Shows the target list name, the dialed number for phone attempts, and the comment without
    /// HTML.
    /// </summary>
    private void BuildOutboundTargetActivitySubTasks()
    {
        var attempt = _model as MOutboundTargetActivity;
        if (attempt == null)
        {
            return;
        }

        // Target list name
        var targetListName = ResolveTargetListName(attempt);
        if (!string.IsNullOrEmpty(targetListName))
        {
            _subTasks.Add(new VMSubActivityDetails
            {
                SubActivityType = SubActivityType.BulletedList,
                ActivityText = targetListName
            });
        }

        // Phone info, only when applicable
        BuildOutboundAttemptPhoneDisplay(attempt);

        // Comment
        if (!string.IsNullOrEmpty(attempt.activity_comment__v))
        {
            var comment = StringUtils.StripHtmlFormatting(attempt.activity_comment__v);
            _subTasks.Add(new VMSubActivityDetails
            {
                SubActivityType = SubActivityType.Note,
                ActivityText = comment
            });
        }
    }

    /// <summary>
    /// Shows a row only for phone_call__v attempts whose number_dialed__v field exists and formats
    /// to a non-empty value.
    /// </summary>
    private void BuildOutboundAttemptPhoneDisplay(MOutboundTargetActivity attempt)
    {
        var objectTypeApiName = _metadataProvider.GetObjectTypeApiNameById(
            attempt.object_type__v,
            "outbound_target_activity__v");

        if (objectTypeApiName != "phone_call__v")
        {
            return;
        }

        var numberDialedField = _metadataProvider.GetFieldDefn(
            "outbound_target_activity__v",
            "number_dialed__v");

        if (numberDialedField == null)
        {
            return;
        }

        var formattedNumber = VMSourceToViewTarget.ConvertForView(
            attempt.number_dialed__v,
            numberDialedField,
            attempt.GetCultureInfo(),
            null,
            "outbound_target_activity__v")?.ToString();

        if (string.IsNullOrEmpty(formattedNumber))
        {
            return;
        }

        // Append talk time if present
        var talkTimeField = _metadataProvider.GetFieldDefn(
            "outbound_target_activity__v",
            "talk_time__v");

        var display = formattedNumber;
        // Talk time is appended in parentheses with its field label when the field exists and the
        // value converts to a whole number of seconds.
        var talkTimeSec = ValueFormatter.ValueToInt(attempt.talk_time__v);

        if (talkTimeField != null && talkTimeSec.HasValue)
        {
            var formattedTalkTime = ValueFormatter.SecondsToDurationString(talkTimeSec.Value);
            if (!string.IsNullOrEmpty(formattedTalkTime))
            {
                display = $"{formattedNumber} ({talkTimeField.Label}: {formattedTalkTime})";
            }
        }

        if (!string.IsNullOrEmpty(display))
        {
            _subTasks.Add(new VMSubActivityDetails
            {
                SubActivityType = SubActivityType.Phone,
                ActivityText = display
            });
        }
    }

    /// <summary>
    /// Follows the attempt to its target and then the target list. It returns null as soon as an id
    /// is empty, a record is missing or read permission on either object is lacking.
    /// </summary>
    private string ResolveTargetListName(MOutboundTargetActivity attempt)
    {
        if (string.IsNullOrEmpty(attempt.outbound_target__v))
        {
            return null;
        }

        if (!_metadataProvider.HasReadPermission("outbound_target__v"))
        {
            return null;
        }

        var target = DataServiceUtils.GetObjectFromId(
            "outbound_target__v",
            attempt.outbound_target__v,
            new List<string> { "target_list__v" }) as MOutboundTarget;

        if (target == null || string.IsNullOrEmpty(target.target_list__v))
        {
            return null;
        }

        if (!_metadataProvider.HasReadPermission("outbound_target_list__v"))
        {
            return null;
        }

        var targetList = DataServiceUtils.GetObjectFromId(
            "outbound_target_list__v",
            target.target_list__v,
            new List<string> { "name__v" }) as MOutboundTargetList;

        return targetList?.name__v;
    }

    /// <summary>
    /// A field counts as on the layout when it appears on either the view layout or the edit layout
    /// for that record type.
    /// </summary>
    private bool IsOnPageLayout(string sobjectName, string recordTypeId, string fieldName)
    {
        bool viewResult = _metadataProvider.IsFieldOnViewLayout(sobjectName, recordTypeId, fieldName);
        bool editResult = _metadataProvider.IsFieldOnEditLayout(sobjectName, recordTypeId, fieldName);
        return (viewResult || editResult);
    }

    #endregion

    #region View Properties

    /// <summary>
    /// Sizes derive from the current window bounds on every read, so the values follow window
    /// resizes.
    /// </summary>
    public double ThreePercentHeight
    {
        get
        {
            return (App.Window.Bounds.Height * .03);
        }
    }

    /// <summary>
    /// 30% of the window width minus 3% of its height. Example: a 1600x900 window gives 480 - 27 =
    /// 453.
    /// </summary>
    public double TwentySevenPercentWidth
    {
        get
        {
            return (App.Window.Bounds.Width * .3) - (App.Window.Bounds.Height * .03);
        }
    }

    public double SixtyPercentHeight
    {
        get
        {
            return App.Window.Bounds.Height * .6;
        }
    }

    /// <summary>
    /// Both arrow setters also notify IsTopActivity, because that property is derived from them.
    /// </summary>
    public bool ShowLeftArrow
    {
        get { return _showLeftArrow;}
        set { _showLeftArrow = value; RaisePropertyChanged("ShowLeftArrow"); RaisePropertyChanged("IsTopActivity");}
    }

    public bool ShowRightArrow
    {
        get { return _showRightArrow; }
        set { _showRightArrow = value; RaisePropertyChanged("ShowRightArrow"); RaisePropertyChanged("IsTopActivity"); }
    }

    public bool IsTopActivity
    {
        get { return (_showLeftArrow || _showRightArrow); }
    }

    /// <summary>
    /// Today's date in the culture's long pattern with the weekday removed. Example: "dddd, MMMM d,
    /// yyyy" becomes "MMMM d, yyyy".
    /// </summary>
    public string DateLine
    {
        get
        {
            string refLongDate = LocalizationUtils.Culture.DateTimeFormat.LongDatePattern;
            refLongDate = refLongDate.Replace("dddd,", "");
            refLongDate = refLongDate.Replace("dddd.", "");
            refLongDate = refLongDate.Replace("dddd", "");
            refLongDate = refLongDate.Trim();
            return DateTime.Now.ToString(refLongDate, LocalizationUtils.Culture);
        }
    }

    /// <summary>
    /// Shows the today marker only on a top card whose activity falls on today's date.
    /// </summary>
    public bool ShowDateLine
    {
        get
        {
            var time = GetActivityTime();
            DateTime now = DateTime.Now;
            if (IsTopActivity && time.HasValue)
            {
                return (time.Value.Date == now.Date);
            }
            return false;
        }
    }

    /// <summary>
    /// The marker sits on the side opposite the card: left when the card is on the right.
    /// </summary>
    public bool ShowDateLeft
    {
        get
        {
            return ShowDateLine && IsOnRight;
        }
    }

    public bool ShowDateRight
    {
        get
        {
            return ShowDateLine && !IsOnRight;
        }
    }
    /// <summary>
    /// True when the activity is in the current month of the current year.
    /// </summary>
    public bool CurrentMonth
    {
        get
        {
            var time = GetActivityTime();
            DateTime now = DateTime.Now;
            if (time.HasValue)
            {
                if (time.Value.Month == now.Month)
                {
                    return (time.Value.Year == now.Year);
                }
            }
            return false;
        }
    }

    public bool IsOnRight
    {
        get { return _isOnRight; }
        set
        {
            if (_isOnRight != value)
            {
                _isOnRight = value;
                RaisePropertyChanged("IsOnRight");
            }
        }
    }

    public bool IsVisible
    {
        get { return _isVisible; }
        set
        {
            if (_isVisible != value)
            {
                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }
    }

    /// <summary>
    /// The card width plus 59. Example: a 1600x900 window gives 453 + 59 = 512.
    /// </summary>
    public double ColumnWidth
    {
        get
        {
            return (App.Window.Bounds.Width * .3) - (App.Window.Bounds.Height * .03) + 59;
        }
    }

    /// <summary>
    /// Two column widths plus 15. Example: a 1600x900 window gives 512 * 2 + 15 = 1039.
    /// </summary>
    public double MaxWidth
    {
        get
        {
            return (((App.Window.Bounds.Width * .3) - (App.Window.Bounds.Height * .03) + 59) * 2) + 15;
        }
    }

    public string ActivityAutomationName
    {
        get { return _activityType.ToString(); }
    }


    /// <summary>
    /// Times at exactly midnight are shown with the day-only format, and any other time includes
    /// the hours.
    /// </summary>
    public string ActivityTime
    {
        get
        {
            var activityTime = GetActivityTime();
            if (activityTime.HasValue)
            {
                var dateFormat = LocalizationUtils.DATEFORMATWITHDAY;
                if (activityTime.Value.Date != activityTime.Value)
                {
                    dateFormat = LocalizationUtils.DATEFORMATWITHDAYHOURS;
                }
                return activityTime.Value.ToString(dateFormat, LocalizationUtils.Culture);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns the timestamp that places the activity on the timeline. For medical events with
    /// times, it also normalizes the model's start and end.
    /// </summary>
    public DateTime? GetActivityTime()
    {
        DateTime? value = null;
        if (_model is MCall)
        {
            var call = (MCall)_model;
            if(DesignMode.DesignModeEnabled)
            {
                value = call.call_datetime__v.Value;
            }
            else
            {
                // A call's datetime is used first when that field is on the layout, then its date
                // when that is on the layout, and otherwise whichever of the two is set.
                if (IsOnPageLayout("call2__v", call.object_type__v, "call_datetime__v"))
                {
                    if (call.call_datetime__v.HasValue)
                    {
                        return call.call_datetime__v.Value;
                    }
                }

                if (IsOnPageLayout("call2__v", call.object_type__v, "call_date__v"))
                {
                    if (call.call_date__v.HasValue)
                    {
                        return call.call_date__v.Value;
                    }
                }

                if (call.call_datetime__v.HasValue)
                {
                    value = call.call_datetime__v.Value;
                }
                else if (call.call_date__v.HasValue)
                {
                    value = call.call_date__v.Value;
                }
            }
        }
        else if (_model is MSentEmail)
        {
            var sentEmail = (MSentEmail)_model;
            // Group emails have no sent date of their own, so their creation date is used.
            if (sentEmail.sent_email_status__v == "group__v")
            {
                value = sentEmail.created_date__v;
            }
            else
            {
                value = sentEmail.email_sent_date__v;
            }
        }
        else if (_model is MMedicalInquiry)
        {
            value = ((MMedicalInquiry)_model).created_date__v;
        }
        else if (_model is MMedicalEvent)
        {
            var eventModel = (MMedicalEvent)_model;
            // A missing time is filled in one hour away from the other. Reversed times are
            // swapped, and equal times get a one-hour end. Example: start 10:00 with no end gives
            // an end of 11:00.
            if (eventModel.start_time__v.HasValue || eventModel.end_time__v.HasValue)
            {
                DateTime eventStart = eventModel.start_time__v.HasValue ? eventModel.start_time__v.Value : eventModel.end_time__v.Value.AddHours(-1);
                DateTime eventEnd = eventModel.end_time__v.HasValue ? eventModel.end_time__v.Value : eventModel.start_time__v.Value.AddHours(1);
                if (eventStart > eventEnd)
                {
                    DateTime tmp = eventStart;
                    eventStart = eventEnd;
                    eventEnd = tmp;
                }
                else if (eventStart == eventEnd)
                {
                    eventEnd = eventStart.AddHours(1);
                }
                // These values are written back into the model, so later reads, including the date
                // row, see the normalized times.
                eventModel.start_time__v = eventStart;
                eventModel.end_time__v = eventEnd;
                value = eventModel.start_time__v;
            }
            else
            {
                value = eventModel.start_date__v;
            }
        }
        else if (_model is MOrder)
        {
            value = ((MOrder)_model).order_date__v;
        }
        else if (_model is MInventoryMonitoring)
        {
            var im = (MInventoryMonitoring)_model;
            // Falls back from the monitoring date to the datetime, then to the creation date.
            if(im.inventory_monitoring_date__v.HasValue)
            {
                value = im.inventory_monitoring_date__v;
            }
            else if (im.datetime__v.HasValue)
            {
                value = im.datetime__v;
            }
            else
            {
                value = im.created_date__v;
            }
        }
        else if (_model is MMultiChannelActivity)
        {
            value = ((MMultiChannelActivity)_model).start_datetime__v;
        }
        else if (_model is MClinicalTrial)
        {
            value = ((MClinicalTrial)_model).date__v;
        }
        else if (_model is MPublication)
        {
            value = ((MPublication)_model).date__v;
        }
        else if (_model is MCase)
        {
            value = ((MCase)_model).created_date__v;
        }
        else if (_model is SeltaVo.Model.MOutboundTargetActivity)
        {
            value = ((SeltaVo.Model.MOutboundTargetActivity)_model).created_date__v;
        }

        return value;
    }

    /// <summary>
    /// Runs on a worker thread started from the ActivityName getter; every assignment is posted to
    /// the UI thread. Most branches end with " - owner" appended.
    /// </summary>
    void GetActivityName()
    {
        var activityName = string.Empty;
        if (DesignMode.DesignModeEnabled)
        {
            activityName = "Call Report (Designer)";
        }
        else
        {
            if (_model is MCall)
            {
                var call = (MCall)_model;
                // Ordinary calls show the record type label plus the call type label in
                // parentheses.
                if (string.IsNullOrEmpty(call.cobrowse_url_presenter__v))
                {
                    if (!string.IsNullOrWhiteSpace(call.object_type__v))
                    {
                        var recordTypeLabel = _metadataProvider.GetObjectTypeLabelById(call.object_type__v, "call2__v");
                        if (!string.IsNullOrEmpty(recordTypeLabel))
                        {
                            activityName = recordTypeLabel;
                        }
                    }

                    if (!string.IsNullOrEmpty(call.call_type__v)) {
                        var label = _metadataProvider.GetPicklistLabel(call.call_type__v, call.SObjName, "call_type__v");
                        activityName += string.Format(" ({0})", label);
                    }
                }
                else
                {
                    // Co-browse calls use the "{0} - {1}" title with the owner already included,
                    // and return early.
                    string recName = string.Empty;
                    if (!string.IsNullOrWhiteSpace(call.object_type__v))
                    {
                        var recordTypeLabel = _metadataProvider.GetObjectTypeLabelById(call.object_type__v, "call2__v");
                        if (!string.IsNullOrEmpty(recordTypeLabel))
                        {
                            recName = recordTypeLabel;
                        }
                    }

                    var fmt = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_MULTICHANNEL_COBROWSE_TIMELINE_TITLE,
                        MessageCatalogConstants.MSG_CAT_MULTICHANNEL,
                        "{0} - {1}", null);
                    ThreadingUtil.RunOnUI(() => ActivityName = string.Format(fmt, recName, _ownerName));
                    return;
                }

                // When enabled, the title appends " + n" other attendees. n is one lower when the
                // call's own account is a person account. Example: 4 attendees on a person account
                // give " + 3".
                if (TortenexSettings.GetBooleanWithDefault("enable_group_call_attendee_display__v",
                    false, "tortenex_settings__v") && call.attendees__v > 0)
                {
                    var callAccount = RepoAccounts.GetIsPersonAccount(call.account__v);

                    var noPersonAttendee = 0;
                    if (callAccount.ispersonaccount__v)
                    {
                        noPersonAttendee = -1;
                    }

                    if (call.attendees__v + noPersonAttendee > 0)
                    {
                        activityName = activityName + " + " + (call.attendees__v + noPersonAttendee).ToString();
                    }
                }

            }
            else if (_model is MOrder)
            {
                var order = (MOrder)_model;
                if (!string.IsNullOrWhiteSpace(order.object_type__v))
                {
                    var recordTypeLabel = _metadataProvider.GetObjectTypeLabelById(order.object_type__v, "order__v");
                    if (!string.IsNullOrEmpty(recordTypeLabel))
                    {
                        activityName = recordTypeLabel;
                    }
                }
            }
            else if (_model is MSentEmail)
            {
                var sentEmail = (MSentEmail)_model;
                if (sentEmail.sent_email_status__v == "group__v")
                {
                    var groupFmt = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_APPROVEDEMAIL_GROUP_APPROVED_EMAIL_HEADER_TIMELINE_TITLE,
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                        "Group Email - {1}", null);
                    // Group emails count their children with a direct SQL query on a pooled
                    // connection, matching by id or mobile id. The connection is held locked while
                    // the count runs.
                    var connection = DbFunc.NewPooledConn;

                    int emailCount = 0;
                    using (connection.Lock())
                    {
                        SQLiteCommand command = null;
                        if (string.IsNullOrEmpty(sentEmail.mobile_id__v))
                        {
                            command = connection.CreateCommand("select Count() FROM sent_email__v where parent_email__v = ?", sentEmail.id);
                        }
                        else
                        {
                            command = connection.CreateCommand("select Count() FROM sent_email__v where parent_email__v = ? OR parent_email__v = ?", sentEmail.id, sentEmail.mobile_id__v);
                        }

                        if (command != null)
                        {
                            emailCount = command.ExecuteScalar<int>();
                        }
                    }

                    // The catalog format receives both the count and the owner; the default format
                    // uses only the owner.
                    activityName = string.Format(groupFmt, emailCount, _ownerName);
                    ThreadingUtil.RunOnUI(() => ActivityName = activityName);
                    return;
                }
                activityName = _metadataProvider.GetDescribeObjectResult(_model.SObjName).Label;
            }
			else if(_model is MMedicalInquiry || _model is MInventoryMonitoring || _model is MPublication || _model is MClinicalTrial)
			{
				// These types show their record type label, or the object label when they have no
				// record type.
				if (!string.IsNullOrWhiteSpace(_model.object_type__v))
				{
					var recordTypeLabel = _metadataProvider.GetObjectTypeLabelById(_model.object_type__v, _model.SObjName);
					if (!string.IsNullOrEmpty(recordTypeLabel))
					{
						activityName = recordTypeLabel;
					}
				}
				else
				{
					activityName = _metadataProvider.GetDescribeObjectResult(_model.SObjName).Label;
				}
			}
			else if (_model is MMultiChannelActivity)
            {
                var activity = (MMultiChannelActivity)_model;
                if (!string.IsNullOrWhiteSpace(activity.object_type__v))
                {
                    var recordTypeLabel = _metadataProvider.GetObjectTypeLabelById(activity.object_type__v, "multichannel_activity__v");
                    if (!string.IsNullOrEmpty(recordTypeLabel))
                    {
                        activityName = recordTypeLabel;
                    }
                }
                else
                {
                    activityName = _metadataProvider.GetDescribeObjectResult(activity.SObjName).Label;
                }
                // Multichannel titles return without the owner suffix.
                ThreadingUtil.RunOnUI(() => ActivityName = activityName);
                return;
            }
            else if (_model is MMedicalEvent)
            {
                var eventModel = (MMedicalEvent)_model;
                activityName = eventModel.name__v;
                if (!string.IsNullOrWhiteSpace(eventModel.object_type__v))
                {
                    var recordTypeLabel = _metadataProvider.GetObjectTypeLabelById(((MMedicalEvent) _model).object_type__v, "medical_event__v");
                    if (!string.IsNullOrEmpty(recordTypeLabel))
                    {
                        // The record type label follows the event name in parentheses, with no
                        // space before it.
                        activityName = activityName + "(" + recordTypeLabel + ")";
                    }
                }
            }
            else if (_model is MCase)
            {
                // Cases show their subject, or a "no subject" message, plus the case owner, and
                // skip the generic owner suffix.
                var caseObj = _model as MCase;
                var subject = string.IsNullOrEmpty(caseObj.case_subject__v) ? CoreMessageManager.NoSubjectMessage : caseObj.case_subject__v;
                var owner = ResolveUserName(caseObj.case_owner__v);
                var ownerPart = string.IsNullOrEmpty(owner) ? string.Empty : " - " + owner;
                var caseName = subject + ownerPart;
                ThreadingUtil.RunOnUI(() => ActivityName = caseName);
                return;
            }
            else if (_model is MOutboundTargetActivity)
            {
                var attempt = _model as MOutboundTargetActivity;
                var attemptName = BuildOutboundTargetActivityHeader(attempt);
                ThreadingUtil.RunOnUI(() => ActivityName = attemptName);
                return;
            }
        }

        // Example: a label "Detail Call (Visit)" with owner "J" becomes "Detail Call (Visit) - J".
        var ownerString = string.IsNullOrEmpty(_ownerName) ? string.Empty : " - " + _ownerName;
        ThreadingUtil.RunOnUI(() => ActivityName = activityName + ownerString);
    }


    /// <summary>
    /// Reads return the cached name. While it is empty, each read starts a background computation
    /// that later sets the property and raises the change.
    /// </summary>
    public string ActivityName
    {
        get
        {
            if (string.IsNullOrEmpty(_activityName))
            {
                Task.Run(GetActivityName);
            }

            return _activityName;
        }
        set
        {
            if (_activityName != value)
            {
                _activityName = value;
                RaisePropertyChanged("ActivityName");
            }
        }
    }

    /// <summary>
    /// The list instances never change; builders fill and clear them in place, so bindings stay
    /// attached.
    /// </summary>
    public ObservableCollection<VMSubActivityDetails> SubTasks
    {
        get
        {  
            return _subTasks;
        }
    }

    public ObservableCollection<VMSubActivityDetails> SecondarySubTasks
    {
        get
        {
            return _secondarySubTasks;
        }
    }

    public ObservableCollection<VMSubActivityDetails> CLMSubTasks
    {
        get
        {
            return _CLMSubTasks;
        }
    }

    public ObservableCollection<VMSubActivityDetails> CoBrowseSubTasks
    {
        get
        {
            return _coBrowseSubTasks;
        }
    }

    /// <summary>
    /// Shows at most five co-browse rows, plus an ellipsis row when there are more, in a new
    /// collection on each read.
    /// </summary>
    public ObservableCollection<VMSubActivityDetails> CoBrowseSubTasksDisplayList
    {
        get
        {
            var displayList = new ObservableCollection<VMSubActivityDetails>(_coBrowseSubTasks.Take(5));
            if (_coBrowseSubTasks.Count > 5)
            {
                displayList.Add(new VMSubActivityDetails { SubActivityType = SubActivityType.Ellipse, ActivityText = string.Empty });
            }
            return displayList;
        }
    }

    /// <summary>
    /// Always open in the designer.
    /// </summary>
    public bool IsOpened
    {
        get 
		{
			if (DesignMode.DesignModeEnabled)
			{
				return true;
			}
			return _isOpened; 
		}
        set 
        { 
            if (_isOpened != value)
            {
                // The first change of value after Initialize starts building the lists, whether
                // the card is opening or closing.
                if (!_SubTasksInitialized)
                {
                    // Load these here since they need to initialized
                    // when we choose to view more
                    BuildSubTasks();
                }

                _isOpened = value;
                RaisePropertyChanged("IsOpened");
            }
        }
    }

	public bool ShowLock
	{
		get { return _showLock; }
		set
		{
			if (_showLock != value)
			{
				_showLock = value;
				RaisePropertyChanged("ShowLock");
			}

		}
	}

	/// <summary>
	/// Read-only access to the wrapped record; NavigateToActivity reads its id and type through
	/// this property.
	/// </summary>
	public SObject Model
	{
		get { return _model; }
	}

    public bool ShowCaseClosedIcon {
        get { return _showCaseClosedIcon; }
        set {
            SetProperty(ref _showCaseClosedIcon, value);
        }
    }

    public bool ShowCaseEscalatedIcon {
        get { return _showCaseEscalatedIcon; }
        set {
            SetProperty(ref _showCaseEscalatedIcon, value);
        }
    }

    public ActivityType ActivityType
    {
        get { return _activityType; }
    }

    /// <summary>
    /// A custom icon needs the icon__v field to exist for this custom type and the record to carry
    /// an icon value.
    /// </summary>
    public bool ShowMCACustomImage
    {
        get
        {
            return (_hasFLS_MC_Icon && this.Model != null && this.Model is MMultiChannelActivity && !string.IsNullOrEmpty(((MMultiChannelActivity)this.Model).icon__v));
        }
    }

    public bool ShowMCACustomColor
    {
        get
        {
            return (_hasFLS_MC_Color && this.Model != null && this.Model is MMultiChannelActivity && !string.IsNullOrEmpty(((MMultiChannelActivity)this.Model).color__v));
        }
    }

    /// <summary>
    /// Engage activities keep their standard layout even when custom icon or color data is present.
    /// </summary>
    public bool ShowMCACustom
    {
        get
        {
            MMultiChannelActivity mcActivity = this.Model as MMultiChannelActivity;
            if (mcActivity != null && !string.IsNullOrEmpty(mcActivity.object_type__v))
            {
                // Keeping the Engage version of layout, as this is displayed for engage activity also when 
                // user configured in the layout.
                var recordType = _metadataProvider.GetObjectTypeById(mcActivity.object_type__v,
                    "multichannel_activity__v", ObjectTypeFilter.ALL);
                if (recordType.ApiName == "engage__v")
                {
                    return false;
                }
            }
           
            return (ShowMCACustomColor || this.ShowMCACustomImage);
        }
    }

    public VMCustomMCInfo VMCustomMCInfo
    {
        get { return _mcCustomInfo; }
        set
        {
            if (_mcCustomInfo != value)
            {
                _mcCustomInfo = value; 
                RaisePropertyChanged("VMCustomMCInfo");
            }
        }
    }

    /// <summary>
    /// Set only by the constructors that take a record.
    /// </summary>
    public RelayCommand<bool> NavigateCommand { get; set; }

	/// <summary>
	/// Approved emails label the action "View Email"; every other type uses "View More".
	/// </summary>
	public string NavigateText
	{
		get
		{
			if (DesignMode.DesignModeEnabled)
				return "View More";
			if (_activityType != ActivityType.ApprovedEmail)
				return MessageManager.getMessageCatalogWithDefault(
					MessageCatalogConstants.MSG_COMMON_TIMELINE_VIEW_MORE, MessageCatalogConstants.MSG_CAT_COMMON,
					"View More");
			return MessageManager.getMessageCatalogWithDefault(
				MessageCatalogConstants.MSG_COMMON_TIMELINE_VIEW_EMAIL, MessageCatalogConstants.MSG_CAT_COMMON,
				"View Email");
		}
	}

    public string ViewMoreLabel
    {
		get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_TIMELINE_VIEW_MORE, MessageCatalogConstants.MSG_CAT_COMMON, "View More"); }
    }

    public string DoneLabel
    {
	    get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done"); }
    }

    #endregion
}
