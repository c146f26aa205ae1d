/*
 * View model for one call attendee that supplies the heading for the detailing priority section.
 * The heading comes from the call report's section layout when a report exists, and otherwise
 * stays a fixed default.
 */
#nullable enable
using SeltaVo.Settings;
using SeltaVo.View.Metadata;

namespace SeltaVo.ViewModel.Call
{
    public class VMOpenDetailingControl : TortenexObservableObject
    {
        public VMCallEntity Attendee { get; set; }

        public VMOpenDetailingControl(VMCallEntity attendee) : base()
        {
            Attendee = attendee;
        }

        public string DetailingPrioritySectionLabel
        {
            get 
            {
                string label = "Detailing Priority";

                if (Attendee?.CallReport != null)
                {
                    // Sections are checked in order, and the first one that configures the
                    // detailing__v field gives its title. If no section matches, or the attendee
                    // or report is null, the default label is returned.
                    foreach (DescribeSectionConfig section in Attendee.CallReport.DescrPageControl.VSections)
                    {
                        if (section.GetDescribeFieldConfig("detailing__v") != null)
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
