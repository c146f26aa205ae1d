/*
 * Section config for event pages. Items with a Reference become DescribeEMEventControlFieldConfig.
 * Other fields get the base config and, in edit mode, take read-only, required or enablement
 * settings from the VMEMEventDetail name lists.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel.EM;


namespace SeltaVo.View.Metadata.EM
{
	internal class DescribeEMEventSection : DescribeSectionConfig
	{
		/// <summary>
		/// Only the event_layout__v app control is accepted in event sections.
		/// </summary>
		internal override HashSet<string> ValidAppControlFields => ["event_layout__v"];

		public DescribeEMEventSection(
			DescribePageConfigBase parentPage,
			DescribeLayoutSection describeLayoutSection) : base(parentPage, describeLayoutSection)
		{
		}

		internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
		{
			if (!string.IsNullOrEmpty(item.Reference))
			{
				return new DescribeEMEventControlFieldConfig(field, item, section);
			}

			var fieldConfig = base.CreateDescribeFieldConfig(field, item, section);

			// Fields that are already read-only are left alone. The checks run in order and stop
			// at the first match, so a name in ReadOnlyFieldNames is never also marked required or
			// given a binding.
			if (IsEditMode && !fieldConfig.ReadOnly)
			{
				var fieldName = field.Name;
				if (VMEMEventDetail.ReadOnlyFieldNames.Contains(fieldName))
				{
					fieldConfig.ReadOnly = true;
				}
				else if (VMEMEventDetail.RequiredFieldNames.Contains(fieldName))
				{
					fieldConfig.Required = true;
				}
				else if (VMEMEventDetail.EnablementBindingPathForFieldName.TryGetValue(fieldName, out var bindingPath))
				{
					// The binding has only a path and no source, so it resolves against the
					// field's data context.
					fieldConfig.EnableBinding = new Binding { Path = new PropertyPath(bindingPath) };
				}
			}
			return fieldConfig;
		}
	}
}
