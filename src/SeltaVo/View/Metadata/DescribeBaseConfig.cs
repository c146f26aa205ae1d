/*
 * Abstract base for the configuration of one layout item. It keeps the owning section and the
 * label, read-only, required, full-width and new-only flags, and it reaches the object name
 * through the section's page. Subclasses must report a control type and may override binding and
 * field name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Metadata;

public abstract class DescribeBaseConfig
{
    internal DescribeSectionConfigBase Parent { get; set; }
    public string Label { get; set; } = string.Empty;
    public bool ReadOnly { get; set; }
    internal bool Required { get; set; }
    internal bool SpanAllColumns { get; set; } // span across all columns in a 2-column layout
    internal bool ForNewOnly { get; set; }

    public DescribeBaseConfig()
    {
    }

    protected DescribeBaseConfig(DescribeSectionConfigBase parent)
    {
        Parent = parent;
    }

    public abstract global::Metadata.ControlType GetControlType();

    public virtual void SetDataBinding()
    {
        return;
    }

    public virtual DescribeBaseConfig Clone()
    {
        // MemberwiseClone is shallow, so the copy shares Parent and every other reference held by
        // the source.
        return (DescribeBaseConfig)MemberwiseClone();
    }

    /// <summary>
    /// Null when there is no parent section or the section has no page.
    /// </summary>
    internal string ObjectName => Parent?.ParentPage?.ObjectName;

    public virtual string GetFieldName()
    {
        return string.Empty;
    }
}
