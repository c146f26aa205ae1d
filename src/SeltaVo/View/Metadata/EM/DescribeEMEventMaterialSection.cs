/*
 * Sets up the fields of an event-material section so that, in edit mode, their editability follows
 * which material source they depend on. BuildPageFields asks the material service for the field
 * names that depend on em_catalog__v and on approved_document__v, and stores them along with their
 * overlap. CreateDescribeFieldConfig reads those sets. For each field that is still editable, it
 * either forces the field read-only or gives it an enable binding to a VMEMEventMaterial property.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Data;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel.EM.Materials;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Metadata.EM
{
	internal class DescribeEMEventMaterialSection : DescribeSectionConfig
	{
		/// <summary>
		/// Fields in this set are forced read-only in edit mode and skip all later checks.
		/// </summary>
		private static readonly HashSet<string> _readOnlyFieldNames =
		[
			"event__v",
			"mobile_created_datetime__v",
			"mobile_last_modified_datetime__v"
		];

		private readonly IMetadataProvider _metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();
		private readonly IEMEventMaterialService _materialService = ServiceLocator.Current.GetInstance<IEMEventMaterialService>();

		/// <summary>
		/// These sets start empty, so a field config created before any BuildPageFields call
		/// matches no dependency set and gets no binding.
		/// </summary>
		private HashSet<string> _emCatalogDependentFieldNames = [];
		private HashSet<string> _approvedDocDependentFieldNames = [];
		private HashSet<string> _eitherSourceDependentFieldNames = [];

		public DescribeEMEventMaterialSection(DescribePageConfigBase parentPage, DescribeLayoutSection describeLayoutSection) : base(parentPage, describeLayoutSection)
		{
		}

		protected override List<DescribeBaseConfig> BuildPageFields(DescribeLayoutDetailSection detailSection)
		{
			// The dependent-field sets are refreshed on each build, before the base creates field
			// configs that read them.
			_emCatalogDependentFieldNames = _materialService.GetDependentEventMaterialFieldNames("em_catalog__v");
			_approvedDocDependentFieldNames = _materialService.GetDependentEventMaterialFieldNames("approved_document__v");
			// A field that depends on both sources goes in the intersection and gets the either-source
			// binding, because that branch is checked before the single-source ones.
			_eitherSourceDependentFieldNames = _emCatalogDependentFieldNames.Intersect(_approvedDocDependentFieldNames).ToHashSet();
			return base.BuildPageFields(detailSection);
		}

		internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
		{
			var fieldConfig = base.CreateDescribeFieldConfig(field, item, section);

			// Only editable fields in edit mode are adjusted; fields already read-only keep their
			// state.
			if (IsEditMode && !fieldConfig.ReadOnly)
			{
				var fieldName = field.Name;
				if (_readOnlyFieldNames.Contains(fieldName))
				{
					fieldConfig.ReadOnly = true;
				}
				else if ((fieldName == "material__v" || fieldName == "email_template__v") && !_metadata.Verify(
					FieldPermission.Edit,
					["event_material_name__v", "description__v"],
					"em_event_material__v"))
				{
					// Both fields become read-only when the edit-permission check on
					// event_material_name__v and description__v for em_event_material__v fails.
					fieldConfig.ReadOnly = true;
				}
				else if (_eitherSourceDependentFieldNames.Contains(fieldName))
				{
					// From here on the field's enabled state follows a view model property instead
					// of a fixed flag.
					fieldConfig.EnableBinding = new Binding { Path = new PropertyPath(nameof(VMEMEventMaterial.CanEditEitherSourceDependentFields)) };
				}
				else if (_emCatalogDependentFieldNames.Contains(fieldName))
				{
					fieldConfig.EnableBinding = new Binding { Path = new PropertyPath(nameof(VMEMEventMaterial.CanEditEMCatalogDependentFields)) };
				}
				else if (_approvedDocDependentFieldNames.Contains(fieldName))
				{
					fieldConfig.EnableBinding = new Binding { Path = new PropertyPath(nameof(VMEMEventMaterial.CanEditApprovedDocumentDependentFields)) };
				}
			}
			// A field that matches no branch keeps the config the base created.
			return fieldConfig;
		}
	}
}
