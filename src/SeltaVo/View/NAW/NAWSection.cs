/*
 * Lays out and populates a section of a NAW detail page. Network field mappings decide whether a
 * field becomes the country picklist, the territory field gets its own picklist, and every other
 * field uses its descriptor's default. InitControls appends the fields to PageFields and reorders
 * the name fields on account details. The section renders as one full-width column and is returned
 * either bare or wrapped in an expander, depending on whether it has a title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.NAW;
using SeltaVo.ViewModel;
using Expander = SeltaVo.View.Controls.Expander;

namespace SeltaVo.View.NAW
{	
	internal class NAWSection : TortenexSection
	{
    public NAWSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
    {

    }

    /// <summary>
    /// Replaces any existing columns with a single star column and gives both labels and controls
    /// the full section width.
    /// </summary>
    public override void SetupGridColumns(double sectionWidth)
    {
      section.ColumnDefinitions.Clear();
      section.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(100, GridUnitType.Star)});
      ControlWidth = sectionWidth;
      LabelWidth = sectionWidth;
    }

    public override FrameworkElement BuildToggleSection(Thickness margin, VMBase dataContext = null, bool showBorders = true, TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.BoldHeaderDisplayXSLeading)
    {
      section.Margin = margin;

      // Returns null when rendering fails or produces no children, so an empty section adds
      // nothing to the page.
      if (!RenderSection(ParentPage.PageWidth - margin.Left, null))    
        return null;

      if (section.Children.Count == 0)
      {
        return null;
      }

      section.DataContext = DataContext;

      if (string.IsNullOrEmpty(DescribeSection.Title))
      {
        return section;
      }
      // Titled sections get a top margin of 16 and are wrapped in an Expander showing the title.
      section.Margin = new Thickness(section.Margin.Left, 16, section.Margin.Right, section.Margin.Bottom);
      return new Expander(DescribeSection.Title, section, showBorders: showBorders, headerTypographyKey: headerTypographyKey);
    }

    protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
    {
      NAWDetailPage pageParent = ParentPage as NAWDetailPage;
      if (DataContext?.Model is not null)
      {
        // Mappings are looked up by CRM field name, object name, person flag and the page's
        // country. If any group targets primary_country__v, the field becomes the country
        // picklist, carrying the ids of that group's mappings.
        IEnumerable<SeltaVo.Model.Network.MNetworkFieldMapping> mappedFields = SeltaVo.Repository.RepoNetwork.GetCRMFieldMappings(descrField.DefnField.Name, DataContext.Model.SObjName, DataContext.IsPerson(), pageParent.Country);
        var test = mappedFields.GroupBy(x => x.network_field_api_name__v);
        foreach (IGrouping<string, SeltaVo.Model.Network.MNetworkFieldMapping> group in test)
        {
          var groupList = group.ToList();
          if (groupList.Count != 0 && groupList[0].network_field_api_name__v == "primary_country__v")
          {
            var networkMappingID = groupList.Select(x => x.id).ToList();
            
            return new NAWCountryPicklist(descrField, networkMappingID);
          }
        }
      }
      
      if (descrField.DefnField.Name == "NAW_Territory_vod__c")
      {
        return new NAWTerritoryPicklist(descrField);
      }
      return descrField.CreateTortenexPageField();
    }

    internal override void InitControls()
		{
      List<TortenexBasePageField> newPageFields = new List<TortenexBasePageField>();
      foreach (DescribeBaseConfig descr in DescribeSection.PageFields)
			{
				TortenexBasePageField ctrl = GetPageField(descr);
				if (ctrl != null)
				{
					ctrl.InitPageField(this);
          newPageFields.Add(ctrl);
				}
			}
      // Example: [first_name, middle, last_name] becomes [first_name, middle] after the removal,
      // then [first_name, last_name, middle] after inserting at index 1.
      if (DataContext is VMAccountDetail)
      {
        // Move last_name field right behind first_name
        TortenexBasePageField firstName = newPageFields.FirstOrDefault(x => "first_name_cda__v".Equals(x.GetDescribe()?.GetFieldName()));
        TortenexBasePageField lastName = newPageFields.FirstOrDefault(x => "last_name_cda__v".Equals(x.GetDescribe()?.GetFieldName()));
        if (firstName != null && lastName != null)
        {
          newPageFields.Remove(lastName);
          newPageFields.Insert(newPageFields.IndexOf(firstName) + 1, lastName);
        }
      }
      PageFields.AddRange(newPageFields);
    }

    private bool FindNamesIndex(TortenexBasePageField pageField, string name)
    {
      List<VMField> vmNames = pageField.GetVMFields();
      return vmNames != null && vmNames.Any(x => x.DescribeControl.GetFieldName() == name);
    }
  }
}
