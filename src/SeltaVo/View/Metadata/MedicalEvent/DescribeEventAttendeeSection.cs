/*
 * Section configuration for event attendees. The five lookup fields go straight to
 * DescribeEventAttendeeFieldControl, bypassing the base config and any read-only rule. Other
 * fields use the base config, and when event management behavior is on, all of them except meal
 * opt-in and attendee status are made read-only.
 */
namespace SeltaVo.View.Metadata.MedicalEvent
{
    using global::Metadata.SeltaVo.Metadata.VaultLayout;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using SeltaVo.ConnectedMode;
    
    internal class DescribeEventAttendeeSection : DescribeSectionConfig
    {
        
        private DescribePageConfigBase _parentPage;
        
        public DescribeEventAttendeeSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) : 
                base(parentPage, section)
        {
            _parentPage = parentPage;
        }
        
        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            string name = field.Name;
            switch (name)
            {
                case "account__v":
                case "user__v":
                case "person__v":
                case "medical_event__v":
                case "child_account__v":
                    // Returning here means these lookups never pass through
                    // MakeReadOnlyForSomeFields.
                    return new DescribeEventAttendeeFieldControl(field, item, section);
            }
            DescribeFieldConfig fieldConfig = base.CreateDescribeFieldConfig(field, item, section);
            if (EMSwitches.IsEventManagementBehavior())
            {
                this.MakeReadOnlyForSomeFields(fieldConfig, field.Name);
            }
            return fieldConfig;
        }
        
        private void MakeReadOnlyForSomeFields(DescribeFieldConfig ctrl, string name)
        {
            // A null or empty name leaves the control editable.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (((name == "meal_opt_in__v") 
                        || (name == "event_attendee_status__v")))
            {
                return;
            }
            ctrl.ReadOnly = true;
        }
    }
}
