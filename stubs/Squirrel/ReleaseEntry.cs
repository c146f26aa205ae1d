// Stand-in for Squirrel (the Squirrel / Clowd.Squirrel updater, not served): ReleaseEntry, one line of a RELEASES file.
using System.Globalization;
using System.Text.RegularExpressions;

namespace Squirrel
{
    /// <summary>One release package: "SHA1 file-name size", the name being "{app}-{version}[-full|-delta].nupkg".</summary>
    public class ReleaseEntry
    {
        private static readonly Regex LineFormat = new Regex(@"^\s*(?<sha1>[0-9a-fA-F]{40})\s+(?<file>\S+)\s+(?<size>\d+)\s*$");
        private static readonly Regex FileNameFormat = new Regex(@"^(?<name>.+?)-(?<version>\d+(?:\.\d+)*(?:-.+)?)$");

        protected ReleaseEntry(string sha1, string filename, long filesize, SemanticVersion version, bool isDelta)
        {
            SHA1 = sha1;
            Filename = filename;
            Filesize = filesize;
            Version = version;
            IsDelta = isDelta;
        }

        public string SHA1 { get; }

        public string Filename { get; }

        public long Filesize { get; }

        public SemanticVersion Version { get; }

        public bool IsDelta { get; }

        public static ReleaseEntry ParseReleaseEntry(string entry)
        {
            // Only a bare "SHA1 file size" line parses here, so a blank line, or one ending in a
            // "#" comment such as a staging percentage, throws FormatException in this stub.
            // Squirrel instead strips the comment and returns null for a line left empty.
            Match line = LineFormat.Match(entry ?? string.Empty);
            if (!line.Success)
            {
                throw new FormatException("Not a release entry: " + entry);
            }

            string filename = line.Groups["file"].Value;
            string stem = Path.GetFileName(filename);
            bool isDelta = false;
            if (stem.EndsWith("-delta.nupkg", StringComparison.OrdinalIgnoreCase))
            {
                isDelta = true;
                stem = stem.Substring(0, stem.Length - "-delta.nupkg".Length);
            }
            else if (stem.EndsWith("-full.nupkg", StringComparison.OrdinalIgnoreCase))
            {
                stem = stem.Substring(0, stem.Length - "-full.nupkg".Length);
            }
            else if (stem.EndsWith(".nupkg", StringComparison.OrdinalIgnoreCase))
            {
                stem = stem.Substring(0, stem.Length - ".nupkg".Length);
            }
            else
            {
                throw new FormatException("A release file must be a .nupkg: " + filename);
            }

            Match name = FileNameFormat.Match(stem);
            if (!name.Success)
            {
                throw new FormatException("The release file name holds no version: " + filename);
            }

            return new ReleaseEntry(line.Groups["sha1"].Value, filename,
                long.Parse(line.Groups["size"].Value, CultureInfo.InvariantCulture),
                new SemanticVersion(name.Groups["version"].Value), isDelta);
        }

        public override string ToString() => Filename;
    }
}
