/*
 * Configures fields in the sections of a medical inquiry fulfillment page. Each field starts from
 * the base configuration, and six fields naming the source call, account, inquiry, assignee and
 * initiation are made read-only; all other fields keep what the base set.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Metadata.MedicalInqFF
{
    internal class DescribeMIFFSection : DescribeSectionConfig
    {
        public DescribeMIFFSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) : base(parentPage, section)
        {
        }


        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            DescribeFieldConfig fieldConfig = base.CreateDescribeFieldConfig(field, item, section);
            switch (field.Name)
            {
                case "call__v":
                case "assigned_to__v":
                case "initiated_by__v":
                case "initiated_datetime__v":
                case "account__v":
                case "medical_inquiry__v":
                    fieldConfig.ReadOnly = true;
                    break;
            }
            return fieldConfig;
        }
    }
}
