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
    Attachment,
    // Read by View/Metadata/Surveys/DescribeSurveyTargetControlConfig (010)
    addressGroup,
    // Read by View/Metadata/DescribeControlConfig (010)
    PhotosAttachment,
    // Respellings: DETAIL and CONTROL read by View/Metadata/Account/DescribeAccountControlConfig,
    // control read by View/Metadata/Surveys/DescribeSurveyTargetControlConfig (010)
    DETAIL = Detail,
    CONTROL = Control,
    control = Control
}
