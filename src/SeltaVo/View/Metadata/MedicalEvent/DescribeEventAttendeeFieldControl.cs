/*
 * Field configuration for the event attendee lookups that chooses which lookup control renders the
 * field. With search layouts enabled, account__v uses the account MVVM lookup and the other four
 * lookups use the general MVVM lookup. Otherwise all five use the account lookup field. Names
 * outside those five keep the base field.
 */
namespace SeltaVo.View.Metadata.MedicalEvent
{
    using global::Metadata.SeltaVo.Metadata.VaultLayout;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using SeltaVo.View.MedicalEvent;
    using CommonServiceLocator;
    
    internal class DescribeEventAttendeeFieldControl : DescribeFieldConfig
    {
        
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        public DescribeEventAttendeeFieldControl()
        {
        }
        
        internal DescribeEventAttendeeFieldControl(Field field, DescribeLayoutItem item, DescribeSectionConfig section) : 
                base(field, item, section)
        {
        }
        
        public override TortenexPageField CreateTortenexPageField()
        {
            // The base field is always built first, and it is returned only when the name matches
            // none of the cases for the active mode.
            TortenexPageField pageFiled = base.CreateTortenexPageField();
            if (this._metadataProvider.SearchLayoutsEnabled())
            {
                string name = this.DescribeField.DefnField.Name;
                switch (name)
                {
                    case "account__v":
                        return new EventAttendeeAccountMVVMLookupField(this);
                        
                    case "user__v":
                    case "person__v":
                    case "medical_event__v":
                    case "child_account__v":
                        return new EventAttendeeMVVMLookupField(this);
                }
            }
            else
            {
                string name = this.DescribeField.DefnField.Name;
                switch (name)
                {
                    case "account__v":
                    case "user__v":
                    case "person__v":
                    case "medical_event__v":
                    case "child_account__v":
                        return new EventAttendeeAccountLookupField(this);
                }
            }
            return pageFiled;
        }
    }
}
