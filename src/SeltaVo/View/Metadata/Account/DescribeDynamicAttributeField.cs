/*
 * Two config classes for dynamic attributes. The field config is built from a field definition
 * with no layout item and takes its label from that definition. The section config renders as a
 * DynamicAttributeSection and carries its own DAFields list.
 */
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Metadata.Account
{
    class DescribeDynamicAttributeField : DescribeFieldConfig
    {
        public DescribeDynamicAttributeField() : base()
        {
        }

        /// <summary>
        /// The field has no layout item, so null is passed to the base, and the label is copied
        /// from the field definition.
        /// </summary>
        internal DescribeDynamicAttributeField(Field field, DescribeSectionConfig section) : 
            base(field, null, section)
        {
            this.Label = field.Label;
        }
    }
}

namespace SeltaVo.View.Metadata.Account
{
    class DescribeDynamicAttributeSection : DescribeSectionConfig
    {
        #region constructors
        public DescribeDynamicAttributeSection(DescribePageConfigBase parentPage, DescribeLayoutDetailSection descrSection) 
            : base(parentPage, descrSection)
        {
        }
        #endregion
        internal override TortenexSection CreateTortenexSection(View.TortenexPage tortenexPage)
        {
            return new View.AccountDetail.DynamicAttributeSection(tortenexPage, this);
        }

        #region fields

        /// <summary>
        /// Each section starts with its own empty list. The property has no setter, so the list
        /// cannot be replaced, but its contents can be changed.
        /// </summary>
        public List<DescribeBaseConfig> DAFields { get; } = new List<DescribeBaseConfig>();

        #endregion
    }
}
