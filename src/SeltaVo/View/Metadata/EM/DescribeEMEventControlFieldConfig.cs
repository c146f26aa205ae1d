/*
 * Field config for layout items that reference an app control. An item whose field name parses as
 * event_layout__v shows the page layout's name as static text; other items get the inherited
 * control field.
 */
using System;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;


namespace SeltaVo.View.Metadata.EM
{
	internal class DescribeEMEventControlFieldConfig : DescribeControlFieldConfig
	{
		private readonly EMControlFieldType _emControlFieldType;

		public DescribeEMEventControlFieldConfig() : base () { }

		public DescribeEMEventControlFieldConfig(
			Field field,
			DescribeLayoutItem item,
			DescribeSectionConfig section) : base(field, item, section)
		{
			// Names that don't parse store the enum's default value. The parameterless constructor
			// leaves the field at that default too.
			_emControlFieldType = Enum.TryParse<EMControlFieldType>(field.Name, out var typeEnum)
				? typeEnum
				: default; // Capture for later to handle in CreateTortenexPageField.
		}

		public override TortenexPageField CreateTortenexPageField()
		{
			if (_emControlFieldType == EMControlFieldType.event_layout__v)
			{
				return new StaticTextPageField(this, Parent.ParentPage.Layout.Name); // Just use the layout name.
			}
			return base.CreateTortenexPageField();
		}
	}
}
