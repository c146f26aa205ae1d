// Stand-in for Squirrel (the Squirrel / Clowd.Squirrel updater, not served): SemanticVersion.
namespace Squirrel
{
    /// <summary>A release version such as "1.2.3" or "1.2.3-beta1"; ordered by number, a pre-release before its release.</summary>
    public class SemanticVersion : IComparable<SemanticVersion>, IComparable, IEquatable<SemanticVersion>
    {
        private readonly string _original;

        public SemanticVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                throw new ArgumentException("A version is required.", nameof(version));
            }

            _original = version.Trim();
            int dash = _original.IndexOf('-');
            string number = dash < 0 ? _original : _original.Substring(0, dash);
            SpecialVersion = dash < 0 ? string.Empty : _original.Substring(dash + 1);
            Version = System.Version.Parse(number.Contains('.') ? number : number + ".0");
        }

        public SemanticVersion(Version version)
        {
            Version = version ?? throw new ArgumentNullException(nameof(version));
            SpecialVersion = string.Empty;
            _original = version.ToString();
        }

        /// <summary>The numeric part.</summary>
        public Version Version { get; }

        /// <summary>The pre-release label after the dash, or empty.</summary>
        public string SpecialVersion { get; }

        public int CompareTo(SemanticVersion other)
        {
            if (other is null)
            {
                return 1;
            }

            int byNumber = Normalize(Version).CompareTo(Normalize(other.Version));
            if (byNumber != 0)
            {
                return byNumber;
            }

            bool thisRelease = SpecialVersion.Length == 0, otherRelease = other.SpecialVersion.Length == 0;
            if (thisRelease || otherRelease)
            {
                return thisRelease.CompareTo(otherRelease);
            }

            return string.Compare(SpecialVersion, other.SpecialVersion, StringComparison.OrdinalIgnoreCase);
        }

        public int CompareTo(object obj) => CompareTo(obj as SemanticVersion);

        public bool Equals(SemanticVersion other) => CompareTo(other) == 0;

        public override bool Equals(object obj) => Equals(obj as SemanticVersion);

        public override int GetHashCode() => HashCode.Combine(Normalize(Version), SpecialVersion.ToUpperInvariant());

        public override string ToString() => _original;

        public static bool operator ==(SemanticVersion a, SemanticVersion b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(SemanticVersion a, SemanticVersion b) => !(a == b);

        public static bool operator <(SemanticVersion a, SemanticVersion b) => a is null ? b is not null : a.CompareTo(b) < 0;

        public static bool operator >(SemanticVersion a, SemanticVersion b) => b < a;

        // 1.2 and 1.2.0.0 are the same version.
        private static Version Normalize(Version v)
            => new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }
}
