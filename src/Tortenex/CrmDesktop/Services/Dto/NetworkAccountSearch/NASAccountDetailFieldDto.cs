/*
 * One labelled field of an account; Value is object, so JSON primitives arrive as plain values and
 * nested objects or arrays as JSON tokens.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

[DebuggerDisplay("NASAccountDetailFieldDto: Name: {FieldName}, Label: {FieldLabel}, Value: {Value}")]
public class NASAccountDetailFieldDto
{
	[JsonProperty("fieldLabel")]
	public string FieldLabel { get; set; }

	[JsonProperty("fieldName")]
	public string FieldName { get; set; }

	[JsonProperty("value")]
	public object Value { get; set; }
}
