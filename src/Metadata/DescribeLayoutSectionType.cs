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
    // Read by View/Metadata/Surveys/DescribeSurveyTargetControlConfig (SeltaVo)
    addressGroup,
    // Read by View/Metadata/DescribeControlConfig (SeltaVo)
    PhotosAttachment,
    // Respellings: DETAIL and CONTROL read by View/Metadata/Account/DescribeAccountControlConfig,
    // control read by View/Metadata/Surveys/DescribeSurveyTargetControlConfig (SeltaVo)
    DETAIL = Detail,
    CONTROL = Control,
    control = Control
}
