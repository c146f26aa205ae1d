/*
 * View model for one call attendee that supplies the heading for the samples and promotional items
 * section. The heading comes from the call report's section layout when a report exists, and
 * otherwise stays a fixed default.
 */
#nullable enable
using SeltaVo.Settings;
using SeltaVo.View.Metadata;

namespace SeltaVo.ViewModel.Call
{
    public class VMOpenSamplesControl : TortenexObservableObject
    {
        public VMCallEntity Attendee { get; set; }

        public VMOpenSamplesControl(VMCallEntity attendee) : base()
        {
            Attendee = attendee;
        }

        public string SampleAndPromotionalItemsLabel
        {
            get 
            {
                string label = "Sample And Promotional Items";

                if (Attendee?.CallReport != null)
                {
                    // Sections are checked in order, and the first one that configures the
                    // samples__v field gives its title. If no section matches, or the attendee or
                    // report is null, the default label is returned.
                    foreach (DescribeSectionConfig section in Attendee.CallReport.DescrPageControl.VSections)
                    {
                        if (section.GetDescribeFieldConfig("samples__v") != null)
                        {
                            label = section.Title;
                            break;
                        }

                    }
                }
                
                return label;
            }
        }
    }
}
