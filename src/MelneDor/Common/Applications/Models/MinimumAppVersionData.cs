/*
 * Data holder for a minimum app version and the time it was updated, both kept as strings; it has
 * an empty constructor and one that sets both values.
 */
namespace MelneDor.Common.Applications.Models
{
    public class MinimumAppVersionData
    {
        public string MinimumVersion { get; set; }

        public string UpdatedOnUtc { get; set; }

        public MinimumAppVersionData() { }

        public MinimumAppVersionData(string minimumVersion, string updatedOnUtc)
        {
            MinimumVersion = minimumVersion;
            UpdatedOnUtc = updatedOnUtc;
        }
    }
}
