/*
 * Configuration for a layout component item. The constructor looks up the item's field on the page
 * object to get a label, marks the item read-only, wraps it in a DescribeComponent, and makes both
 * best-times kinds span all columns. CreateTortenexPageField then chooses the page field to build
 * from the component's control type.
 */
using System;
using AutoMapper;
using CommonServiceLocator;
using SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Metadata;

public class DescribeComponentConfig : DescribeBaseConfig
{
    internal DescribeComponent DescrCtrl { get; }
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public DescribeComponentConfig()
    {
    }

    public DescribeComponentConfig(DescribeLayoutItem item, DescribeSectionConfig section) : base(section)
    {
        // When no definition is found, the label falls back to an empty string.
        var defn = this._metadataProvider.GetObjectField(section.ParentPage.ObjectName, item.Field);
        this.ReadOnly = true;
        this.Label = defn?.Label ?? string.Empty;
        this.DescrCtrl = new DescribeComponent(item);
        this.SpanAllColumns = item.Type == LayoutComponentType.BestTimesComponent
                              || item.Type == LayoutComponentType.BestTimesLightningComponent;
    }

    public virtual TortenexComponentPageField CreateTortenexPageField()
    {
        // A best-times component is built only for the OfficeBestTimes_vod field, and only when
        // best_times__v has an address__v field. Otherwise null is returned, so callers must allow
        // for no page field.
        if (this.DescrCtrl.CtrlType == global::Metadata.ControlType.BestTimesComponent)
        {
            if (this.DescrCtrl.LayoutItem.Field.Equals("OfficeBestTimes_vod") &&
                this._metadataProvider.GetObjectField("best_times__v", "address__v") != null)
            {
                return new View.Address.OfficeBestTimesPageField(this);
            }
            else
            {
                return null;
            }
        }

        // The lightning variant follows the same rule but expects the field name
        // OfficeBestTimesLgtnVod.
        if (this.DescrCtrl.CtrlType == global::Metadata.ControlType.BestTimesLightningComponent)
        {
            if (this.DescrCtrl.LayoutItem.Field.Equals("OfficeBestTimesLgtnVod") &&
                this._metadataProvider.GetObjectField("best_times__v", "address__v") != null)
            {
                return new View.Address.OfficeBestTimesPageField(this);
            }
            else
            {
                return null;
            }
        }

        // Custom links, empty space and any other control type get the generic component page
        // field.
        return new TortenexComponentPageField(this);
    }

    public override global::Metadata.ControlType GetControlType()
    {
        return this.DescrCtrl.CtrlType;
    }
}
