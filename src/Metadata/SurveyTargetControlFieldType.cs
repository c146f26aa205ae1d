/*
 * Lists the survey target control fields; Unknown is the zero default.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Metadata;

public enum SurveyTargetControlFieldType
{
    Unknown,
    None,
    address__v
}
