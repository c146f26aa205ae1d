/*
 * Builds commercial insight sections. Each field is marked product-dependent when a
 * commercial_insight__v product map names it as its dependent field, and the section renders as a
 * CommercialInsightSection.
 */
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Repository;
using SeltaVo.View.CommercialInsights;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata.CommercialInsight;
using System;

public class DescribeCommercialInsightSection: DescribeSectionConfig
{
    public DescribeCommercialInsightSection(): base() {}
    
    public DescribeCommercialInsightSection(DescribePageConfigBase parentPage, DescribeLayoutSection describeLayoutSection)
    : base(parentPage, describeLayoutSection)
    {
    }

    internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem? item, DescribeSectionConfig section)
    {
        // The set of dependent field names is read once per section, on the first field created,
        // and reused for the rest; a field named by several maps still counts once.
        _productDependentFields ??= RepoProductMaps.GetProductMaps("commercial_insight__v").Select(i => i.dependent_field__v)
            .ToHashSet();
        var isDependent = _productDependentFields.Contains(field.Name);
        return new DescribeCommercialInsightField(field, item, section, isDependent);
    }

    internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
    {
        return new CommercialInsightSection(tortenexPage, this);
    }

    private HashSet<string>? _productDependentFields;
}
