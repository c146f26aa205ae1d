/*
 * Describes a fixed attachments related list for a page. The object name and name are set in code,
 * and the title comes from the attachment object's plural label, falling back to "Attachments".
 * The layout section is ignored, so metadata cannot change the list, and sorting always uses
 * name__v whether or not the full list is shown.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Metadata.Attachment;

internal class AttachmentRelatedListConfig : DescribeRelatedListConfig
{
    public AttachmentRelatedListConfig(DescribePageConfigBase page) : base(page)
    {
        ObjectName = "attachment__sys";
        var meta = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        Title = meta.GetDescribeObjectResult("attachment__sys")?.LabelPlural ?? "Attachments";
        Name = "Attachments";
    }

    public override void InitializeRelatedlistFromMetadata(DescribeLayoutRelatedObjectSection section)
    {
    }

    public override RelatedlistSortCmdParam? GetSortColumn(bool fullList)
    {
        return new RelatedlistSortCmdParam("name__v", "attachment__sys", "Attachments");
    }
}
