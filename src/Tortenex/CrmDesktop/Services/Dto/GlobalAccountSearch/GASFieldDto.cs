/*
 * Names one field by its field name and the object it belongs to, read from the fieldName and
 * objectName keys.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;

[DebuggerDisplay("GASFieldDto: Field: {FieldName} Object: {ObjectName})")]
public class GASFieldDto
{
	[JsonProperty("fieldName")]
	public string FieldName { get; set; }

	[JsonProperty("objectName")]
	public string ObjectName { get; set; }
}
