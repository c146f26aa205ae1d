/*
 * Configuration for a compound layout item that groups data controls under one label. A field item
 * becomes a field config built by the section and is stored twice: as a config and as its inner
 * DescribeField. Any other item type becomes a DescribeComponent. SetDataBinding passes the parent
 * section to each control so that control can bind.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Metadata;

public class DescribeCompoundConfig:DescribeBaseConfig
{
    public DescribeLayoutItem LayoutItem;
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    public List<IDataControl> DescribeFields = new List<IDataControl>();
    public List<DescribeFieldConfig> DescribeFieldControls = new List<DescribeFieldConfig>();

    public DescribeCompoundConfig()
    {
    }

    public DescribeCompoundConfig(DescribeLayoutItem item, DescribeSectionConfig section):base(section)
    {
        var defn = this._metadataProvider.GetObjectField(section.ParentPage.ObjectName, item.Field);
        this.LayoutItem = item;
        // Read-only when the layout says so or when the field is not editable. A missing
        // definition counts as not editable, so item.ReadOnly false with defn null gives true.
        this.ReadOnly = item.ReadOnly || !(defn?.Editable??false);
        this.Required = item.Required;
        this.Label = defn?.Label ?? string.Empty;
        
         if (item.Type == LayoutComponentType.Field)
         {
             // A field item with no definition adds no control, so both lists stay empty.
             if (defn != null)
             {
                 var fldCtrl = section.CreateDescribeFieldConfig(defn, item, section);
                 this.DescribeFieldControls.Add(fldCtrl);
                 this.DescribeFields.Add(fldCtrl.DescribeField);
             }
         }
         else
         {
             this.DescribeFields.Add(new DescribeComponent(item));
         }
    }


    public override void SetDataBinding()
    {
        foreach (var dfld in this.DescribeFields)
        {
            dfld.SetDataBinding(this.Parent);
        }
    }

    public override global::Metadata.ControlType GetControlType()
    {
        return global::Metadata.ControlType.CompoundConfig;
    }
}
