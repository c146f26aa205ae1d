/*
 * Sets up the attachment related list on an event page with four fixed columns instead of columns
 * taken from layout metadata. The constructor builds the page fields itself, then takes the column
 * count and default sort from them. The inherited sort uses whichever of the four fields metadata
 * still defines first.
 */
using CommonServiceLocator;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Metadata.EM
{
	internal class DescribeEMEventAttachmentRelatedListConfig : DescribeEMEventRelatedListConfig
	{
		private static readonly string[] HARDCODED_COLUMN_FIELD_NAMES =
			[
				"file_name__sys",
				"modified_date__sys",
				"format__sys",
				"description__sys",
			];

		public DescribeEMEventAttachmentRelatedListConfig(DescribePageConfigBase page) : base(page)
		{
			ObjectName = "attachment__sys";
			Name = "Attachments";
			Title = ServiceLocator.Current
				.GetInstance<IMetadataProvider>()
				.GetDescribeObjectResult("attachment__sys")
				?.LabelPlural
				?? "Attachments";
			BuildPageFields();
			ColumnCount = PageFields.Count;
			InitDefaultSortColumn(null);
		}

		public override void InitializeRelatedlistFromMetadata(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutRelatedObjectSection section)
		{
			// Not applicable
		}

		/// <summary>
		/// The relatedListData argument is ignored. Each fixed name is looked up on
		/// attachment__sys, and names the metadata lacks are skipped. ColumnCount can therefore be
		/// below four, and the default sort then falls to the next defined field.
		/// </summary>
		protected override void BuildPageFields(TortenexRelatedListData relatedListData = null)
		{
			var metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();
			foreach (var fieldName in HARDCODED_COLUMN_FIELD_NAMES)
			{
				var fieldDefn = metadata.GetFieldDefn(ObjectName, fieldName, true);
				if (fieldDefn is null)
				{
					continue;
				}
				PageFields.Add(new DescribeEMEventAttachmentFieldConfig(fieldDefn, this, ParentPage.ViewMode));
			}
		}
	}
}
