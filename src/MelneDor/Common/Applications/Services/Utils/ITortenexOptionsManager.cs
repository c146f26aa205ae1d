/*
 * Gets and updates option values by string key.
 */
namespace MelneDor.Common.Applications.Services.Utils
{
    public interface ITortenexOptionsManager
    {
        string GetVodOption(string optionKey);
        void UpdateVodOption(string optionKey, string optionValue);
    }
}
