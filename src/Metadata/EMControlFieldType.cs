/*
 * Lists the event control fields; Unknown is the zero default.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Metadata;

public enum EMControlFieldType
{
    Unknown,
    None,
    event_layout__v
}
