/*
 * Maps a non-field layout item (custom link, best times, lightning best times or empty space) to a
 * control type and gives the text to display for it. SetDataBinding does nothing here, so these
 * components bind to no model property.
 */
using System;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata;

public class DescribeComponent : IDataControl
{
    internal global::Metadata.ControlType CtrlType { get; }
    internal DescribeLayoutItem LayoutItem { get; }

    public DescribeComponent()
    {
    }

    public DescribeComponent(DescribeLayoutItem layoutItem)
    {
        LayoutItem = layoutItem;
        // Any other item type leaves CtrlType at the enum's default value.
        switch (layoutItem.Type)
        {
            case LayoutComponentType.CustomLink:
                this.CtrlType = global::Metadata.ControlType.CustomLinkComponent;
                break;
            case LayoutComponentType.BestTimesComponent:
                this.CtrlType = global::Metadata.ControlType.BestTimesComponent;
                break;
            case LayoutComponentType.BestTimesLightningComponent:
                this.CtrlType = global::Metadata.ControlType.BestTimesLightningComponent;
                break;
            case LayoutComponentType.EmptySpace:
                this.CtrlType = global::Metadata.ControlType.EmptySpaceComponent;
                break;
        }
    }

    public void SetDataBinding(DescribeSectionConfigBase sec)
    {
    }

    public string GetText(VMBase vm)
    {
        // A custom link shows the item's Field text, or a single space when that text is null or
        // empty. Empty space also returns one space, and every other type returns an empty string.
        if (this.CtrlType == global::Metadata.ControlType.CustomLinkComponent)
        {
            return string.IsNullOrEmpty(this.LayoutItem.Field) ? " " : this.LayoutItem.Field;
        }

        if (this.CtrlType == global::Metadata.ControlType.EmptySpaceComponent)
        {
            return " ";
        }

        return string.Empty;
    }
}
