/*
 * One labelled field whose value is held as a string, unlike NASAccountDetailFieldDto, so numbers
 * and booleans are read in as text.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

[DebuggerDisplay("NASVaultAccountDetailsFieldDto - Name: {FieldName}, Label: {FieldLabel}, Value: {Value}")]
public class NASVaultAccountDetailsFieldDto
{
	[JsonProperty("fieldName")]
	public string FieldName { get; set; }

	[JsonProperty("fieldLabel")]
	public string FieldLabel { get; set; }

	[JsonProperty("value")]
	public string Value { get; set; }
}
