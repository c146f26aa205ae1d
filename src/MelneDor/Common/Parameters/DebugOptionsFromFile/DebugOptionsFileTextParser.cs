/*
 * Turns text made of name=value lines into a dictionary keyed by OptionName, dropping every line
 * it cannot map to a name. Names and values are trimmed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using System.Reflection.Metadata;

#pragma warning disable IDE0005

//this class knows the rules of parsing a file as text
namespace MelneDor.Common.Parameters.DebugOptionsFromFile
{
    public class DebugOptionsFileTextParser
    {
        public Dictionary<OptionName, string> ParseFileText(string fileText)
        {
            Dictionary<OptionName, string> retVal = new Dictionary<OptionName, string>();
            // Null, empty or whitespace input gives an empty dictionary, never null.
            if (string.IsNullOrWhiteSpace(fileText))
            {
                return retVal;
            }

            using (StringReader sr = new StringReader(fileText))
            {
                string line = sr.ReadLine();
                while (line != null)
                {
                    Tuple<string, string> t = ParseLine(line);
                    if (t != null)
                    {
                        OptionName name;
                        // The match ignores case, so "fullsynctimeperiod" maps to
                        // FullSyncTimePeriod; Enum.TryParse also accepts a numeric string such as
                        // "0".
                        if (Enum.TryParse(t.Item1, true, out name))
                        {
                            // A repeated name keeps the value from its last line.
                            retVal[name] = t.Item2;
                        }
                    }

                    line = sr.ReadLine();
                }
            }
            return retVal;
        }

        private Tuple<string, string> ParseLine(string text)
        {
            if (!text.Contains("="))
            {
                return null;
            }

            // The split is on every '=', so "A=b=c" gives three pieces and the line is dropped,
            // which means a value can't contain '='. "A=" gives an empty value.
            string[] split = text.Split('=');
            if (split.Length != 2) { return null; }

            string name = split.First().Trim();
            // A line such as "=x" has no name and is dropped.
            if (string.IsNullOrEmpty(name)) { return null; }

            return new Tuple<string, string>(name, split[1]?.Trim());
        }
    }
}
