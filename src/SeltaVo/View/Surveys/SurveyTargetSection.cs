/*
 * Builds a survey target section's fields the same way as its base section, except that the
 * employee_comment__v field gets no page field, because null is returned for it.
 */
using SeltaVo.Settings; 
using SeltaVo.View.Metadata; 

namespace SeltaVo.View.Surveys
{
    class SurveyTargetSection : TortenexSection
    {
        public SurveyTargetSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)  {}

        override protected TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            TortenexPageField newPageField = null;
             

            // Returning null here means this field gets no page field at all.
            if (descrField.DescribeField.DefnField.Name == "employee_comment__v")
                return null;
            

            if (newPageField == null)
                newPageField = base.CreateTortenexPageField(descrField);
            return newPageField;
        }
    }
}
