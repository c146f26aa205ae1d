/*
 * A field configuration for survey target layout items that carry no reference. It chooses the
 * page field by the field's name: channels__v and employee_comment__v get dedicated page fields,
 * and every other name gets the base one.
 */
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.View.Surveys;
using VaultObject = Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Metadata.Surveys
{
    /// <summary>
    /// Contem os metadados de um campo
    /// </summary>
    public class DescribeSurveyTargetField : DescribeFieldConfig
    {
        public DescribeSurveyTargetField() { }

        public DescribeSurveyTargetField(VaultObject.Field field, DescribeLayoutItem item, DescribeSectionConfig section) : base(field, item, section) { }

        public override TortenexPageField CreateTortenexPageField()
        {
            // The match is by exact name; any other spelling falls to the default case.
            switch (DefnField.Name)
            {
                case "channels__v":
                    return new ChannelsPageField(this);
                case "employee_comment__v":
                    return new EmployeeCommentPageField(this);
                default:
                    return base.CreateTortenexPageField();
            }
        }
    }
}
