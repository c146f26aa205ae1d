/*
 * Section configuration for a control-type layout section. It keeps grid position and display
 * flags on top of the section config it extends, and it chooses which TortenexSection to build for
 * a page.
 */
using System.Diagnostics;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Metadata;

[DebuggerDisplay("DescribeControlConfig - {DescrSection}")]
public class DescribeControlConfig :
    DescribeSectionConfig
{
    internal int Row { get; set; }
    internal int Column { get; set; }
    public string Label { get; set; } = string.Empty;
    public bool ReadOnly { get; set; }
    internal bool Required { get; set; }
    internal bool SpanAllColumns { get; set; } 
    internal bool ShowAddLine { get; set; }
    internal bool ForNewOnly { get; set; }

    public DescribeControlConfig()
    {
    }

    public DescribeControlConfig(
        DescribePageConfigBase describePageControl,
        DescribeLayoutControlSection describeLayoutControlSection)
        : base(describePageControl, describeLayoutControlSection)
    {
    }

    internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
    {
        // The generic control section is the default. It is replaced by a photo capture section
        // only when three things hold: the section type is Control or PhotosAttachment, the
        // control section type is PhotosAttachment, and the page's object is listed in
        // PHOTO_ATTACHMENT_GENERIC_SUPPORT.
        TortenexSection tortenexSection = new TortenexControlSection(tortenexPage, this);

        if (DescrSection.DescribeLayoutSectionType is global::Metadata.DescribeLayoutSectionType.Control
            or global::Metadata.DescribeLayoutSectionType.PhotosAttachment)
        {
            // The property pattern also fails when DescrSection is not a
            // DescribeLayoutControlSection.
            if (DescrSection is DescribeLayoutControlSection
                {
                    ControlSectionType: global::Metadata.ControlSectionType.PhotosAttachment
                } && PhotoAttachmentHelpers.PHOTO_ATTACHMENT_GENERIC_SUPPORT.Contains(ParentPage.ObjectName))
            {
                tortenexSection = new PhotoCaptureControlSection(tortenexPage, this);
            }
        }

        return tortenexSection;
    }
}
