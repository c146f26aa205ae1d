/*
 * Page configuration for event attendees. It builds DescribeEventAttendeeSection sections, which
 * route lookup fields to attendee-specific controls, and otherwise creates the page through the
 * base class.
 */
namespace SeltaVo.View.Metadata.MedicalEvent
{
    using global::Metadata.SeltaVo.Metadata.VaultLayout;
    using SeltaVo.ConnectedMode;
    using SeltaVo.ViewModel;
    
    internal class DescribeEventAttendeePage : DescribePageConfigBase
    {
        
        public DescribeEventAttendeePage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : 
                base(objectName, objectType, layout, viewMode)
        {
        }
        
        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeEventAttendeeSection(this, section);
        }
        
        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            EMSwitches.IsEMAttendeeBehavior();
            return base.CreateTortenexPage(vm);
        }
    }
}
