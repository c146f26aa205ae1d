/*
 * Kinds of content document, each tied by DescriptionEnumValue to a text value; Unknown is the
 * default zero member.
 */
using Tortenex.CrmDesktop.Common.Extensions;

namespace SeltaVo.Model
{
    public enum DocumentType
    {
        [DescriptionEnumValue("Unknown")]
        Unknown,
        [DescriptionEnumValue("Presentation")]
        Presentation,
        [DescriptionEnumValue("Slide")]
        Slide,
        [DescriptionEnumValue("Shared_Resource")]
        SharedResource
    }
}
