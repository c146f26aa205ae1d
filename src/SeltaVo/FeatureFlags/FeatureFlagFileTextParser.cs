/*
 * Turns the text of a flag file into a map from flag name to on/off. Each line may hold one
 * "name=value" pair, and anything after "//" on a line is ignored. Lines that don't fit this form,
 * or whose name matches no FeatureFlagName, are dropped.
 */
namespace SeltaVo.FeatureFlags;

public class FeatureFlagFileTextParser
{
    public Dictionary<FeatureFlagName, bool> ParseFileText(string fileText)
    {
        var featureFlags = new Dictionary<FeatureFlagName, bool>();
        // Null, empty or whitespace-only text gives an empty map, so callers fall back to their
        // defaults.
        if (string.IsNullOrWhiteSpace(fileText)) return featureFlags;

        using (var reader = new StringReader(fileText))
        {
            var line = reader.ReadLine();
            while (line != null)
            {
                var kvp = ParseLine(line);
                if (kvp != null)
                {
                    // Names are matched to the enum ignoring case, so "salesforcefileupload"
                    // matches SalesforceFileUpload.
                    if (Enum.TryParse<FeatureFlagName>(kvp.Item1, true, out var ff))
                    {
                        // Dictionary.Add throws if the same flag appears on two lines, so a
                        // repeated name fails the whole parse.
                        featureFlags.Add(ff, kvp.Item2);
                    }
                }
                line = reader.ReadLine();
            }
        }
        return featureFlags;
    }

    private Tuple<string, bool> ParseLine(string text)
    {
        var commentIndex = text.IndexOf("//");
        if (commentIndex != -1)
        {
            text = text.Substring(0, commentIndex);
        }

        if (!text.Contains("=")) return null;

        var splitedText = text.Split('=');
        // A line with two or more '=' signs, e.g. "a=b=c", is rejected.
        if (splitedText.Length > 2) return null;

        var key = splitedText.First().Trim();
        if (string.IsNullOrEmpty(key)) return null;

        // Any value TryParse rejects, e.g. "yes" or an empty value, leaves val false, so such a
        // flag is off.
        Boolean.TryParse(splitedText[1], out var val);

        return new Tuple<string, bool>(key, val);
    }
}
