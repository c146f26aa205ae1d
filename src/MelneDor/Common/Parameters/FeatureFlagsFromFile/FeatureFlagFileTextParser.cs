/*
 * Parses name=value lines into a map from FeatureFlagName to bool, removing // comments first and
 * skipping every line it cannot map.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using System.Reflection.Metadata;

#pragma warning disable IDE0005

//this class knows the rules of parsing a file as text
namespace MelneDor.Common.Parameters.FeatureFlagsFromFile
{
    public class FeatureFlagFileTextParser
    {
        public Dictionary<FeatureFlagName, bool> ParseFileText(string fileText)
        {
            Dictionary<FeatureFlagName, bool> retVal = new Dictionary<FeatureFlagName, bool>();
            if (string.IsNullOrWhiteSpace(fileText))
            {
                return retVal;
            }

            using (StringReader sr = new StringReader(fileText))
            {
                string line = sr.ReadLine();
                while (line != null)
                {
                    Tuple<string, bool> t = ParseLine(line);
                    if (t != null)
                    {
                        FeatureFlagName name;
                        if (Enum.TryParse(t.Item1, true, out name))
                        {
                            // Add throws ArgumentException on a repeated name (matched
                            // case-insensitively), so one duplicate line fails the whole parse;
                            // LocalFeatureFlagRepo then logs it and returns no flags.
                            retVal.Add(name, t.Item2);
                        }
                    }

                    line = sr.ReadLine();
                }
            }
            return retVal;
        }

        private Tuple<string, bool> ParseLine(string text)
        {
            // Text from the first "//" on is removed, so "A=true // note" still parses, and a line
            // holding only a comment is skipped.
            int cIndex = text.IndexOf("//");
            if (cIndex != -1)
            {
                text = text.Substring(0, cIndex);
            }

            if (!text.Contains("="))
            {
                return null;
            }

            string[] split = text.Split('=');
            // Three or more pieces, as in "A=b=c", drop the line; the Contains check above ensures
            // there are at least two.
            if (split.Length > 2) { return null; }

            string name = split.First().Trim();
            if (string.IsNullOrEmpty(name)) { return null; }

            // The TryParse result is ignored, so a value it can't read, such as "yes" or "1",
            // becomes false. It ignores case and surrounding whitespace, so " TRUE " gives true.
            Boolean.TryParse(split[1], out bool result);
            return new Tuple<string, bool>(name, result);
        }
    }
}
