/*
 * Configures a related list that always shows attachment__sys records, whatever layout section it
 * is given. When describe metadata for that object exists, the list title comes from its plural
 * label and six fixed columns are requested. Only columns a field config could be built for are
 * kept, and the first kept column becomes both sort settings.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Metadata;
using SQLite;

namespace SeltaVo.View.Metadata.NoteAndAttachment;

internal class NoteAndAttachmentReplacement : DescribeRelatedListConfig
{
	private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
	public NoteAndAttachmentReplacement(DescribePageConfigBase page) : base(page)
	{
		ObjectName = "attachment__sys";
	}

	public override void InitializeRelatedlistFromMetadata(DescribeLayoutRelatedObjectSection section)
	{
		DescrSection = section;

		ObjectName = "attachment__sys";
		Title = string.Empty;
		Name = string.Empty;
		PageFields.Clear();

		var result = _metadataProvider.GetDescribeObjectResult(ObjectName);
		// Without metadata, Title and Name stay empty and no columns are added, so ColumnCount is
		// 0 and the sort columns keep their previous values.
		if (result != null)
		{
			Title = result.LabelPlural;
			Name = "Attachments";

			AddField("Name");
			AddField("Description");
			AddField("ContentType");
			AddField("BodyLength");
			AddField("modified_date__v");
			AddField("LastModifiedBy.Name");
		}

		// must set column count after fields.
		ColumnCount = PageFields.Count;
		
		// Set the sort column to the first field
		if (ColumnCount > 0)
		{
			var sortColumn = new ViewModel.RelatedlistSortCmdParam(PageFields[0].DefnField.Name, ObjectName, Name, PageFields[0].DefnField.RelationshipOutboundName);
			_simpleListSortColumn = _fullListSortColumn = sortColumn;
		}
	}

	private void AddField(string field)
	{
		var fieldConfig = CreateDescribeFieldConfig(field, null);
		if (fieldConfig != null)
		{
			PageFields.Add(fieldConfig);
		}
	}
}
