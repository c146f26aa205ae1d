/*
 * Holds one named section property as raw text together with the JSON token type it came from, so
 * readers can parse the text by type. All values are fixed at construction.
 */
using Newtonsoft.Json.Linq;

namespace Metadata.SeltaVo.Metadata.VaultLayout;

public class DescribeLayoutSectionProperty
{
    public string Name { get; } = null!;

    public string RawValue { get; } = null!;

    public JTokenType JTokenType { get; }

    /// <summary>
    /// Leaves Name and RawValue null despite their non-null declarations, and JTokenType at None.
    /// </summary>
    public DescribeLayoutSectionProperty()
    {
    }

    public DescribeLayoutSectionProperty(string name, string rawValue, JTokenType jTokenType)
    {
        Name = name;
        RawValue = rawValue;
        JTokenType = jTokenType;
    }
}
