using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Metadata;

/// <summary>
/// Unknown is the default value (0).
/// </summary>
public enum DescribeLayoutSectionType
{
    Unknown,
    Detail,
    Control,
    RelatedObject,
    Attachment
}
