/*
 * Wraps the on/off switch for one activity type in the account overview timeline layout, and binds
 * it to one boolean field of a shared MAccountOverviewLayout model. The constructor stores the
 * activity type and the model, then fills the display label and the on/off captions. In the
 * designer these come from fixed strings; otherwise the label is the plural object label from the
 * metadata provider and the captions come from the common message catalog. The Setting property
 * sends every read and write through the activity type to the matching model field, so several
 * instances can share one model while each touches only its own field. Changes raise
 * property-changed notifications for data binding.
 */
#nullable disable
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Settings;
using Windows.ApplicationModel;

namespace SeltaVo.ViewModel.Account.Overview
{
    public class VMOverviewSetting : TortenexObservableObject
    {
        private ActivityType _activityType;
        private MAccountOverviewLayout _model;
        private string _Label;
        private string _Offtext;
        private string _Ontext;
        private bool _hideBorder = false;

        /// <summary>
        /// Resolved from the service locator for each instance before the constructor body runs;
        /// only the non-design branch of the constructor uses it.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMOverviewSetting(ActivityType typ, MAccountOverviewLayout model)
        {
            ActivityType = typ;
            _model = model;

            // The designer has no metadata or message catalog, so fixed sample labels are used
            // instead; an activity type outside the listed cases leaves _Label null.
            if (DesignMode.DesignModeEnabled)
            {
                switch (ActivityType)
                {
                    case ActivityType.Call:
                        _Label = "Calls (design)";
                        break;
                    case ActivityType.ApprovedEmail:
                        _Label = "Sent Emails (design)";
                        break;
                    case ActivityType.MultiChannel:
                        _Label = "MultiChannel (design)";
                        break;
                    case ActivityType.InventoryMonitoring:
                        _Label = "Inventory Monitoring (design)";
                        break;
                    case ActivityType.MedicalEvent:
                        _Label = "Medical Events (design)";
                        break;
                    case ActivityType.MedicalInquiry:
                        _Label = "Medical Inquiries (design)";
                        break;
                    case ActivityType.Order:
                        _Label = "Orders (design)";
                        break;
                    case ActivityType.ClinicalTrial:
                        _Label = "Clinical Trial (design)";
                        break;
                    case ActivityType.Publication:
                        _Label = "Publiclication (design)";
                        break;
                    case ActivityType.Case:
                        _Label = "Cases (design)";
                        break;
                    case ActivityType.OutboundAttempt:
                        _Label = "Outbound Attempts (design)";
                        break;
                }

                OffText = "Off";
                OnText = "On";
            }
            else
            {
                // Stays null when the activity type matches no case or the provider returns no
                // describe result; the null-conditional on each lookup keeps a missing result from
                // throwing.
                string descLabel = null;
                
                switch (ActivityType)
                {
                    case ActivityType.Call:
                        descLabel = _metadataProvider.GetDescribeObjectResult("call2__v")?.LabelPlural;
                        break;
                    
                    case ActivityType.ApprovedEmail:
                        descLabel = _metadataProvider.GetDescribeObjectResult("sent_email__v")?.LabelPlural;
                        break;
                    
                    case ActivityType.MultiChannel:
                        descLabel = _metadataProvider.GetDescribeObjectResult("multichannel_activity__v")?.LabelPlural;
                        break;
                    
                    case ActivityType.InventoryMonitoring:
                        descLabel = _metadataProvider.GetDescribeObjectResult("inventory_monitoring__v")?.LabelPlural;
                        break;
                    
                    case ActivityType.MedicalEvent:
                        descLabel = _metadataProvider.GetDescribeObjectResult(
                            "medical_event__v")?.LabelPlural;
                        break;
                    
                    case ActivityType.MedicalInquiry:
                        descLabel = _metadataProvider.GetDescribeObjectResult(
                            "medical_inquiry__v")?.LabelPlural;
                        break;
                    
                    case ActivityType.Order:
                        descLabel = _metadataProvider.GetDescribeObjectResult(
                            "order__v")?.LabelPlural;
                        break;
                    
                    case ActivityType.ClinicalTrial:
                        descLabel = _metadataProvider.GetDescribeObjectResult(
                            "clinical_trial__v")?.LabelPlural;
                        break;
                    
                    case ActivityType.Publication:
                        descLabel = _metadataProvider.GetDescribeObjectResult(
                            "publication__v")?.LabelPlural;
                        break;
                    
                    case ActivityType.Case:
                        descLabel = _metadataProvider.GetDescribeObjectResult(
                            "case__v")?.LabelPlural;
                        break;
                    
                    case ActivityType.OutboundAttempt:
                        descLabel = _metadataProvider.GetDescribeObjectResult(
                            "outbound_target_activity__v")?.LabelPlural;

                        break;
                }

                // A null lookup is not written, so _Label keeps its earlier value, which here is
                // still null. The label is set on the field directly, so no Label change is raised
                // during construction.
                if (descLabel != null)
                {
                    _Label = descLabel;
                }

                // Arguments are the catalog key, the catalog category and the text passed as the
                // default, in that order; the same pattern is used for the On caption.
                OffText = MessageManager.getMessageCatalogWithDefault("OFF", MessageCatalogConstants.MSG_CAT_COMMON, "Off");
                OnText = MessageManager.getMessageCatalogWithDefault("ON", MessageCatalogConstants.MSG_CAT_COMMON, "On");
            }
        }

        /// <summary>
        /// No change notification is raised here. The label is chosen only in the constructor, so
        /// changing the type afterwards redirects Setting but leaves the label as it was.
        /// </summary>
        public ActivityType ActivityType
        {
            get { return _activityType; }
            set { _activityType = value; }
        }

        /// <summary>
        /// Reads the model field that belongs to this instance's activity type; for example
        /// ActivityType.Order reads zvod_Timeline_Orders_vod__c. Any value outside the listed cases
        /// falls back to the calls field. A null model makes both the read and the write throw.
        /// </summary>
        public bool Setting
        {
            get
            {
                switch (ActivityType)
                {
                    case ActivityType.Call:
                        return _model.zvod_Timeline_Calls_vod__c;
                        
                    case ActivityType.ApprovedEmail:
                        return _model.zvod_Timeline_Email_vod__c;
                        
                    case ActivityType.MultiChannel:
                        return _model.zvod_Timeline_Engage_vod__c;
                        
                    case ActivityType.InventoryMonitoring:
                        return _model.zvod_Timeline_IM_vod__c;
                        
                    case ActivityType.MedicalEvent:
                        return _model.zvod_Timeline_ME_vod__c;
                        
                    case ActivityType.MedicalInquiry:
                        return _model.zvod_Timeline_MI_vod__c;
                        
                    case ActivityType.Order:
                        return _model.zvod_Timeline_Orders_vod__c;
                        
                    case ActivityType.Publication:
                        return _model.zvod_Timeline_Publication_vod__c;
                        
                    case ActivityType.ClinicalTrial:
                        return _model.zvod_Timeline_CT_vod__c;
                        
                    case ActivityType.Case:
                        return _model.zvod_Timeline_Cases_vod__c;
                        
                    case ActivityType.OutboundAttempt:
                        return _model.zvod_Timeline_OutboundAttempts_vod__c;
                        
                    default:
                        return _model.zvod_Timeline_Calls_vod__c;
                }
            }
            set
            {
                // Compares against the current value through the getter, so writing the same value
                // neither touches the model nor raises a notification.
                if (Setting != value)
                {
                    switch (ActivityType)
                    {
                        case ActivityType.Call:
                            _model.zvod_Timeline_Calls_vod__c = value;
                            break;
                        
                        case ActivityType.ApprovedEmail:
                            _model.zvod_Timeline_Email_vod__c = value;
                            break;
                        
                        case ActivityType.MultiChannel:
                            _model.zvod_Timeline_Engage_vod__c = value;
                            break;
                        
                        case ActivityType.InventoryMonitoring:
                            _model.zvod_Timeline_IM_vod__c = value;
                            break;
                        
                        case ActivityType.MedicalEvent:
                            _model.zvod_Timeline_ME_vod__c = value;
                            break;
                        
                        case ActivityType.MedicalInquiry:
                            _model.zvod_Timeline_MI_vod__c = value;
                            break;
                        
                        case ActivityType.Order:
                            _model.zvod_Timeline_Orders_vod__c = value;
                            break;
                        
                        case ActivityType.Publication:
                            _model.zvod_Timeline_Publication_vod__c = value;
                            break;
                        
                        case ActivityType.ClinicalTrial:
                            _model.zvod_Timeline_CT_vod__c = value;
                            break;
                        
                        case ActivityType.Case:
                            _model.zvod_Timeline_Cases_vod__c = value;
                            break;
                        
                        case ActivityType.OutboundAttempt:
                            _model.zvod_Timeline_OutboundAttempts_vod__c = value;
                            break;
                        
                        // Same fallback as the getter, so an unlisted type reads and writes the
                        // calls field consistently.
                        default:
                            _model.zvod_Timeline_Calls_vod__c = value;
                            break;
                    }

                    // Only Setting is announced. Another instance sharing the same model sees its
                    // own field, which this write does not change.
                    RaisePropertyChanged("Setting");
                }
            }
        }
        public MAccountOverviewLayout Model
        {
            get { return _model; }
            // A new model can hold a different value for the same field, so Setting is announced
            // along with Model even though its backing value is not stored here.
            set { _model = value; RaisePropertyChanged("Model");  RaisePropertyChanged("Setting"); }
        }

        public string Label
        {
            get { return _Label; }
            set
            {
                // Unlike the constructor, which writes _Label directly, this setter raises a Label
                // change, and only when the text actually differs.
                if (_Label != value)
                {
                    _Label = value;

                    RaisePropertyChanged("Label");
                }
            }
        }
        public string OffText
        {
            get { return _Offtext; }
            set
            {
                if (_Offtext != value)
                {
                    _Offtext = value;

                    RaisePropertyChanged("OffText");
                }
            }
        }
        public string OnText
        {
            get { return _Ontext; }
            set
            {
                if (_Ontext != value)
                {
                    _Ontext = value;

                    RaisePropertyChanged("OnText");
                }
            }
        }
        /// <summary>
        /// Display flag only; it starts false and is neither read from nor written to the model.
        /// </summary>
        public bool HideBorder
        {
            get { return _hideBorder; }
            set
            {
                if (_hideBorder != value)
                {
                    _hideBorder = value;

                    RaisePropertyChanged("HideBorder");
                }
            }
        }
    }
}
