/*
 * Page configuration for medical events. In view mode, InitLegacyDetailButtons adds a sign-in
 * action. When approved email may be sent from medical events, it also moves an existing custom
 * send action to the end of the list or appends a new one. Sections are
 * DescribeMedicalEventSection and the page renders as VMedicalEventPage. Two static helpers answer
 * whether attendees can be added and whether signature date/time is on the attendee related list.
 */
namespace SeltaVo.View.Metadata.MedicalEvent
{
    using System.Collections.Generic;
    using System.Linq;
    using global::Metadata.SeltaVo.Metadata.VaultLayout;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using SeltaVo.ConnectedMode;
    using SeltaVo.Localization;
    using SeltaVo.Settings;
    using SeltaVo.Utils;
    using SeltaVo.View.MedicalEvent;
    using SeltaVo.ViewModel;
    using CommonServiceLocator;
    
    internal class DescribeMedEventPage : DescribePageConfigBase
    {
        
        private static IMetadataProvider MetadataProvider
        {
            get
            {
                // Resolved from the service locator on every access, so the static helpers use
                // whatever provider is registered at call time.
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }
        
        public DescribeMedEventPage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : 
                base(objectName, objectType, layout, viewMode)
        {
        }
        
        protected override void InitLegacyDetailButtons()
        {
            base.InitLegacyDetailButtons();
            if (this.ViewMode)
            {
                // Snapshot of the custom actions, taken before sign-in is added. Only actions in
                // it are candidates for the send-email move.
                List<DescribeLayoutAction> layoutActionList = new List<DescribeLayoutAction>();
                foreach (DescribeLayoutAction layoutAction in this.DescribeLayoutActions)
                {
                    if (layoutAction.IsCustom)
                    {
                        layoutActionList.Add(layoutAction);
                    }
                }
                // 
                // signin 
                // 
                DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "signin__v", 
                    Label = MessageManager.getMessageCatalogWithDefault("SIGN_IN", MessageCatalogConstants.MSG_CAT_COMMON, "SignIn"), 
                    IsCustom = true
                });
                if ((ApprovedEmailUtils.IsAbleToSendEmail() 
                            && ApprovedEmailUtils.IsEntryPointAllowed(ApprovedEmailEntryPoint.MedicalEvent)))
                {
                    DescribeLayoutAction sendApprovedEmail = layoutActionList.FirstOrDefault(
                        (DescribeLayoutAction x) => 
                        {
                            return (x.Name == "send_approved_email__v");
                        });
                    if ((sendApprovedEmail != null))
                    {
                        // Removing and re-adding moves the existing action to the end, after
                        // sign-in, keeping its label and settings.
                        this.DescribeLayoutActions.Remove(sendApprovedEmail);
                        this.DescribeLayoutActions.Add(sendApprovedEmail);
                    }
                    else
                    {
                        // When the layout has no custom send action, a new one is appended with
                        // the shared send-email label.
                        DescribeLayoutAction sendApprovedEmail2 = new DescribeLayoutAction();
                        {
                            sendApprovedEmail2.Name = "send_approved_email__v";
                            sendApprovedEmail2.Label = ApprovedEmailUtils.SendEmailLabel;
                            sendApprovedEmail2.IsCustom = true;
                        }
                        this.DescribeLayoutActions.Add(sendApprovedEmail2);
                    }
                }
            }
        }
        
        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            return new VMedicalEventPage(this);
        }
        
        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeMedicalEventSection(this, section);
        }
        
        public static bool CanAddEventAttendee()
        {
            IMetadataProvider metadataProvider = DescribeMedEventPage.MetadataProvider;
            // All three must hold: mobile_id__v exists on event_attendee__v, the user may create
            // attendees, and that field is creatable. The field is looked up a second time only
            // after the null check passes.
            return ((metadataProvider.GetObjectField("mobile_id__v", "event_attendee__v") != null) 
                        && (metadataProvider.CanCreate("event_attendee__v") 
                            && metadataProvider.GetObjectField("mobile_id__v", "event_attendee__v").Creatable));
        }
        
        public static bool SignatureDateTimeonRL(string recordTypeId)
        {
            // Asks EventUtils with the object fixed to medical_event__v and the given record type
            // id.
            return EventUtils.IsSignatureDateTimeOnEventAttendeeRelatedList("medical_event__v", recordTypeId);
        }
    }
}
