/*
 * Picks the section view for account describe layouts: the base config builds a section, and a
 * detail or control layout section whose control type is territory fields or dynamic attributes
 * gets an account-specific section built from this config instead.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.AccountDetail;

namespace SeltaVo.View.Metadata.Account;


public class DescribeAccountControlConfig: DescribeControlConfig
{
    /// <summary>
    /// Both constructors only forward to the base config.
    /// </summary>
    public DescribeAccountControlConfig() : base()
    {
    }

    public DescribeAccountControlConfig(DescribePageConfigBase describePageControl,
        DescribeLayoutControlSection describeLayoutControlSection)
        : base(describePageControl, describeLayoutControlSection)
    {
    }
    
    /// <summary>
    /// Territory and dynamic attribute control sections get account controls; every other section
    /// keeps the base result.
    /// </summary>
    internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
    {
        // The base section is always built first, even when a case below replaces it.
        var result = base.CreateTortenexSection(tortenexPage);
        if (DescrSection.DescribeLayoutSectionType is global::Metadata.DescribeLayoutSectionType.DETAIL
            or global::Metadata.DescribeLayoutSectionType.CONTROL)
        {
            // A detail or control section that is not a control section object keeps the base
            // result.
            if (DescrSection is global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutControlSection descrSection)
            {
                switch (descrSection.ControlSectionType)
                {
                    case global::Metadata.ControlSectionType.territory_field_section__v:
                        result = new AccountTerritoryFieldsControlSection(tortenexPage, this);
                        break;
                    case global::Metadata.ControlSectionType.dynamic_attributes_section__v:
                        result = new AccountDynamicAttributesControlSection(tortenexPage, this);
                        break;
                }
            }
        }

        return result;
    }
}
