/*
 * Builds the rows of the timeline filter panel for an account overview. The account constructor
 * checks each activity type against the page layout, and for cases and outbound attempts also
 * checks read permission. It then requires the type's object to have a describe result, setting
 * the matching Has flag and creating one VMOverviewSetting per surviving type. All rows share the
 * single _model instance, and ResetModel later moves every row onto a different layout model.
 * Cleanup passes on to each row, and SaveCommand starts null and changes only through its setter.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Base;
using SeltaVo.Infrastructure;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Settings;
using SeltaVo.Utilities;
using Windows.ApplicationModel;
using Metadata;

namespace SeltaVo.ViewModel.Account.Overview
{

    /// <summary>
    /// Panel for choosing which activity types the account timeline shows. A type is offered only
    /// when it is on the page layout and its object can be described.
    /// </summary>
    public class VMOverviewLayoutControl : TortenexObservableObject
    {
        /// <summary>
        /// Null means timeline_filter__v has not been read yet; HasShowFilterSetting fills it on
        /// first access.
        /// </summary>
        private bool? _showfilter = null;

        private string _titleLabel;
        private string _saveLabel;
        /// <summary>
        /// Null until assigned through SaveCommand; nothing in this class sets it.
        /// </summary>
        private RelayCommand _saveCommand;
        /// <summary>
        /// Resolved through the service locator while fields are initialised, before either
        /// constructor body runs, so the design-time constructor also triggers the lookup.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Every VMOverviewSetting is created with this same instance, so all rows change one
        /// shared layout model.
        /// </summary>
        private MAccountOverviewLayout _model = new MAccountOverviewLayout();

        /// <summary>
        /// These are get-only, so only a constructor can assign them; the design-time constructor
        /// leaves every flag true.
        /// </summary>
        public bool HasCalls { get; } = true;
        public bool HasEmails { get; } = true;
        public bool HasMI { get; } = true;
        public bool HasME { get; } = true;
        public bool HasMC { get; } = true;
        public bool HasOrders { get; } = true;
        public bool HasIM { get; } = true;
        public bool HasEvents { get; } = true;
        public bool HasPub { get; } = true;
        public bool HasTrial { get; } = true;
        /// <summary>
        /// Private setters, since these two depend on both the page layout and a read permission.
        /// </summary>
        public bool HasCases { get; private set; } = true;
        public bool HasOutboundTargetActivities { get; private set; } = true;

        /// <summary>
        /// Filled once in a constructor and never replaced, so bindings to Settings stay attached.
        /// </summary>
        private ObservableCollection<VMOverviewSetting> _settings = new();

        // Constructor for design time data
        public VMOverviewLayoutControl()
        {
            // Outside design mode the parameterless constructor leaves both labels null and
            // Settings empty.
            if (DesignMode.DesignModeEnabled)
            {
                _titleLabel = "Show On Timeline (design)";
                _saveLabel = "Save";
                // All eleven activity types are listed without any layout check, then sorted by
                // Label the same way as the account path.
                foreach (var item in (from VMOverviewSetting x in new List<VMOverviewSetting> { new VMOverviewSetting(ActivityType.Call, _model),
                                                                                   new VMOverviewSetting(ActivityType.ApprovedEmail, _model),
                                                                                   new VMOverviewSetting(ActivityType.MedicalInquiry, _model),
                                                                                   new VMOverviewSetting(ActivityType.MedicalEvent, _model),
                                                                                   new VMOverviewSetting(ActivityType.Order, _model),
                                                                                   new VMOverviewSetting(ActivityType.InventoryMonitoring, _model),
                                                                                   new VMOverviewSetting(ActivityType.MultiChannel, _model),
                                                                                   new VMOverviewSetting(ActivityType.ClinicalTrial, _model),
                                                                                   new VMOverviewSetting(ActivityType.Publication, _model),
                                                                                   new VMOverviewSetting(ActivityType.Case, _model),
                                                                                   new VMOverviewSetting(ActivityType.OutboundAttempt, _model)}
                                      orderby x.Label
                                      select x))
                {
                    _settings.Add(item);
                }
                // Last() cannot throw here because the list always holds eleven rows.
                _settings.Last().HideBorder = true;
            }
        }

        // Constructor for records where the focus record is an Account
        public VMOverviewLayoutControl(string recordID)
        {
            // Catalog messages with English defaults, used when no catalog entry exists.
            _titleLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ACCOUNT_SHOW_ON_TIMELINE, MessageCatalogConstants.MSG_CAT_ACCOUNT, "Show On Timeline");
            _saveLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");

            // Each check uses the same layout name and record ID, with one control section per
            // type. A false result here skips that type's describe lookup further down.
            HasCalls = _metadataProvider.IsControlSectionOnPageLayout("account_overview_layout__v", recordID, ControlSectionType.timeline_calls_section__v);
            HasEmails = _metadataProvider.IsControlSectionOnPageLayout("account_overview_layout__v", recordID, ControlSectionType.timeline_email_section__v);
            HasMI = _metadataProvider.IsControlSectionOnPageLayout("account_overview_layout__v", recordID, ControlSectionType.timeline_mi_section__v);
            HasME = _metadataProvider.IsControlSectionOnPageLayout("account_overview_layout__v", recordID, ControlSectionType.timeline_me_section__v);
            HasOrders = _metadataProvider.IsControlSectionOnPageLayout("account_overview_layout__v", recordID, ControlSectionType.timeline_orders_section__v);
            HasIM = _metadataProvider.IsControlSectionOnPageLayout("account_overview_layout__v", recordID, ControlSectionType.timeline_im_section__v);
            // Event rows are never offered for a record, whatever the layout says.
            HasEvents = false;
            // The engage section decides the MultiChannel row, stored in HasMC.
            HasMC = _metadataProvider.IsControlSectionOnPageLayout("account_overview_layout__v", recordID, ControlSectionType.timeline_engage_section__v);
            HasTrial = _metadataProvider.IsControlSectionOnPageLayout("account_overview_layout__v", recordID, ControlSectionType.timeline_ct_section__v);
            HasPub = _metadataProvider.IsControlSectionOnPageLayout("account_overview_layout__v", recordID, ControlSectionType.timeline_publication_section__v);
            // Cases need both the layout section and read permission on case__v.
            HasCases = _metadataProvider.IsControlSectionOnPageLayout("account_overview_layout__v", recordID, ControlSectionType.timeline_cases_section__v) 
                && _metadataProvider.HasReadPermission("case__v");
            // The && short-circuits, so read permission is queried only when the section is on the
            // layout.
            HasOutboundTargetActivities = _metadataProvider.IsControlSectionOnPageLayout("account_overview_layout__v", recordID, ControlSectionType.timeline_outbound_attempts_section__v)
                && _metadataProvider.HasReadPermission("outbound_target_activity__v");

            // A type with no describe result is switched off as well as left out, so its Has flag
            // agrees with the list.
            List<VMOverviewSetting> settingList = new();
            // hide if its not on the layout OR the person doesnt have any permissions
            if (HasCalls)
            {
                // Only a null result matters; a non-null describe result is not used beyond this
                // test.
                var callDescribeResult = _metadataProvider.GetDescribeObjectResult("call2__v");
                if (callDescribeResult == null)
                {
                    HasCalls = false;
                }
                else
                {
                    // For example, with calls on the layout but no describe result for call2__v,
                    // HasCalls ends false and no Call row is created.
                    settingList.Add(new VMOverviewSetting(ActivityType.Call, _model));
                }
            }

            if (HasEmails)
            {
                var emailDescribeResult = _metadataProvider.GetDescribeObjectResult("sent_email__v");
                if (emailDescribeResult == null)
                {
                    HasEmails = false;
                }
                else
                {
                    settingList.Add(new VMOverviewSetting(ActivityType.ApprovedEmail, _model));
                }
            }

            if (HasMI)
            {
                var miDescribeResult = _metadataProvider.GetDescribeObjectResult("medical_inquiry__v");
                if (miDescribeResult == null)
                {
                    HasMI = false;
                }
                else
                {
                    settingList.Add(new VMOverviewSetting(ActivityType.MedicalInquiry, _model));
                }
            }

            if (HasME)
            {
                var meDescribeResult = _metadataProvider.GetDescribeObjectResult("medical_event__v");
                if (meDescribeResult == null)
                {
                    HasME = false;
                }
                else
                {
                    settingList.Add(new VMOverviewSetting(ActivityType.MedicalEvent, _model));
                }
            }

            if (HasOrders)
            {
                var orderDescribeResult = _metadataProvider.GetDescribeObjectResult("order__v");
                if (orderDescribeResult == null)
                {
                    HasOrders = false;
                }
                else
                {
                    settingList.Add(new VMOverviewSetting(ActivityType.Order, _model));
                }
            }

            if (HasIM)
            {
                var imDescribeResult = _metadataProvider.GetDescribeObjectResult("inventory_monitoring__v");
                if (imDescribeResult == null)
                {
                    HasIM = false;
                }
                else
                {
                    settingList.Add(new VMOverviewSetting(ActivityType.InventoryMonitoring, _model));
                }
            }

            if (HasMC)
            {
                var mcDescribeResult = _metadataProvider.GetDescribeObjectResult("multichannel_activity__v");
                if (mcDescribeResult == null)
                {
                    HasMC = false;
                }
                else
                {
                    settingList.Add(new VMOverviewSetting(ActivityType.MultiChannel, _model));
                }
            }

            if (HasPub)
            {
                var pubDescribeResult = _metadataProvider.GetDescribeObjectResult("publication__v");
                if (pubDescribeResult == null)
                {
                    HasPub = false;
                }
                else
                {
                    settingList.Add(new VMOverviewSetting(ActivityType.Publication, _model));
                }
            }

            if (HasTrial)
            {
                var trialDescribeResult = _metadataProvider.GetDescribeObjectResult("clinical_trial__v");
                if (trialDescribeResult == null)
                {
                    HasTrial = false;
                }
                else
                {
                    settingList.Add(new VMOverviewSetting(ActivityType.ClinicalTrial, _model));
                }
            }

            if (HasCases)
            {
                var caseDescribeResult = _metadataProvider.GetDescribeObjectResult("case__v");
                if(caseDescribeResult == null)
                {
                    HasCases = false;
                }
                else
                {
                    settingList.Add(new VMOverviewSetting(ActivityType.Case, _model));
                }
            }

            // Same two-stage check as cases: layout plus permission above, then describe here.
            if (HasOutboundTargetActivities)
            {
                // Named caseDescribeResult, but this checks outbound_target_activity__v.
                var caseDescribeResult = _metadataProvider.GetDescribeObjectResult("outbound_target_activity__v");
                if (caseDescribeResult == null)
                {
                    HasOutboundTargetActivities = false;
                }
                else
                {
                    settingList.Add(new VMOverviewSetting(ActivityType.OutboundAttempt, _model));
                }
            }

            // Settings are sorted by label so the panel order does not depend on the check order
            // above.
            foreach (var item in from VMOverviewSetting x in settingList orderby x.Label select x)
            {
                // Rows go into the existing collection one at a time, so bound views see each
                // addition.
                _settings.Add(item);
            }

            // Only the last row hides its border. The count check prevents Last() from throwing
            // when no type qualifies.
            if (_settings.Count > 0)
            {
                // The flag lands on whichever row sorts last by label, not on the last type
                // checked.
                _settings.Last().HideBorder = true;
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Settings returns _settings, so this cleans the same rows the constructors created,
            // after the base cleanup.
            foreach (var setting in Settings)
            {
                setting.Cleanup();
            }
        }

        /// <summary>
        /// Points every setting at the given layout model as well, so toggles change that model and
        /// not the old one.
        /// </summary>
        public void ResetModel(MAccountOverviewLayout oldAcct)
        {
            // _model is replaced first, so Model returns the new instance even before the rows are
            // updated.
            _model = oldAcct;
            foreach (var setting in Settings)
            {
                setting.Model = oldAcct;
            }
        }

        public string OnwerFilterLabel
        {
            // Read from the message catalog on every access, with an English default.
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_MY_ACTIVITIES, MessageCatalogConstants.MSG_CAT_COMMON, "Show only my activities"); }
        }

        public bool HasShowFilterSetting
        {
            get
            {
                // The setting is read once and then kept for this object's lifetime. It defaults
                // to true when unset.
                if (_showfilter == null)
                {
                    // A false result is cached as well, so later changes to the setting are not
                    // seen by this object.
                    _showfilter = TortenexSettings.GetBooleanWithDefault("timeline_filter__v", true);
                }
                return _showfilter.Value;
            }
        }

        /// <summary>
        /// Returns the instance created with this object until ResetModel replaces it.
        /// </summary>
        public MAccountOverviewLayout Model
        {
            get { return _model; }
        }

        public string TitleLabel
        {
            get { return _titleLabel; }
        }

        public string SaveLabel
        {
            get { return _saveLabel; }
        }

        public ObservableCollection<VMOverviewSetting> Settings
        {
            get { return _settings; }
        }

        public RelayCommand SaveCommand
        {
            get { return _saveCommand; }
            set
            {
                // Compares references, so assigning the same command again raises no notification.
                if (_saveCommand != value)
                {
                    _saveCommand = value;
                    RaisePropertyChanged(nameof(SaveCommand));
                }
            }
        }

    }
}
