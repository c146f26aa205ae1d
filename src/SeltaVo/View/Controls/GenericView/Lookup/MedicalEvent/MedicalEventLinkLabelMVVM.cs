/*
 * Search-layout lookup for medical events that shows only active records when the medical_event__v
 * object defines an active__v field, and otherwise uses the inherited where clause.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Controls.GenericView.Lookup.MedicalEvent
{
    public class MedicalEventLinkLabelMVVM : TortenexLinkLabelSearchLayout
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public MedicalEventLinkLabelMVVM(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override string WhereClause()
        {
            // The field check keeps an active__v filter out of the query for an object that lacks
            // the field.
            if (_metadataProvider.GetObjectField("active__v", "medical_event__v", true) != null)
            {
                return "active__v = 'true'";
            }
            else
            {
                return base.WhereClause();
            }
        }
    }
}
