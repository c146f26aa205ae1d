/*
 * Control section that reports the Attachment section type. It replaces a null title or name with
 * an empty string, whereas the base three-argument constructor stores them exactly as given.
 */
using Newtonsoft.Json;

namespace Metadata.SeltaVo.Metadata.VaultLayout
{
    public class DescribeLayoutAttachmentSection : DescribeLayoutControlSection
    {
        public override DescribeLayoutSectionType DescribeLayoutSectionType => DescribeLayoutSectionType.Attachment;

        public DescribeLayoutAttachmentSection(ControlSectionType controlSectionType, string title, string name) : base(controlSectionType)
        {
            this.Title = title ?? string.Empty;
            this.Name = name ?? string.Empty;
        }
    }
}
