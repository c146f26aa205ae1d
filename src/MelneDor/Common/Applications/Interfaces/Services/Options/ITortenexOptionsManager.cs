namespace MelneDor.Common.Applications.Interfaces.Services.Options
{
    /// <summary>
    /// Reads and writes the stored options (the vod options table) by key.
    /// </summary>
    public interface ITortenexOptionsManager
    {
        void UpdateVodOption(string optionKey, string optionValue);

        string GetVodOption(string optionKey);
    }
}
