/*
 * Supplies a few display strings in the "iPad" category: business and person account lists and the
 * two photo source choices. Each property is a new call to
 * MessageManager.getMessageCatalogWithDefault with its key and default English text.
 */
using SeltaVo.Settings;

namespace SeltaVo.Localization
{
    public static class IPadMessageManager
    {
        public static string AllBusinessAccountsMessage => MessageManager.getMessageCatalogWithDefault("ALL_BUSINESS_ACCOUNTS", "iPad", "All Business Accounts");

        public static string AllPersonAccountsMessage => MessageManager.getMessageCatalogWithDefault("ALL_PERSON_ACCOUNTS", "iPad", "All Person Accounts");

        public static string CapturePhotoMessage => MessageManager.getMessageCatalogWithDefault("CAPTURE_PHOTO", "iPad", "Capture Photo");

        public static string PhotoLibraryMessage => MessageManager.getMessageCatalogWithDefault("PHOTO_LIBRARY", "iPad", "Photo Library");
    }
}
