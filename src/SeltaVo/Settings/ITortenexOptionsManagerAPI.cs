/*
 * Declares get and update of string options by key, each with an overload that takes a caller's
 * SQLite connection.
 */
using SQLite;

namespace SeltaVo.Settings
{
    public interface ITortenexOptionsManagerAPI
    {
        string GetVodOption(string optionKey);
        string GetVodOption(string optionKey, SQLiteConnection conn);
        void UpdateVodOption(string optionKey, string optionValue);
        void UpdateVodOption(string optionKey, string optionValue, SQLiteConnection conn);
    }
}
