/*
 * Returns the "All Users" label from the "Manage_Attendees" category, looked up again on each
 * read.
 */
using SeltaVo.Settings;

namespace SeltaVo.Localization
{
    public static class ManageAttendeesMessageManager
    {
        public static string AllUsersMessage => MessageManager.getMessageCatalogWithDefault("ALL_USERS", "Manage_Attendees", "All Users");
    }
}
