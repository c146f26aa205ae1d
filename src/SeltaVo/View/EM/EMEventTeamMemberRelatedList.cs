/*
 * Renders the `group_name__v` field as a plain text block; every other field uses the base event
 * related list's element creation.
 */
using System.Xml.Linq;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.ViewModel.EM;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.EM
{
    internal class EMEventTeamMemberRelatedList : EMEventRelatedList
    {
        internal override XElement CreateElement(DescribeFieldConfig field, int count)
        {
            if (field.GetFieldName() == "group_name__v")
            {
                return CreateTextBlockElement(field, count);
            }

            return base.CreateElement(field, count);
        }
    }
}
