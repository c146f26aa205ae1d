using SeltaVo.Settings;

namespace SeltaVo.Localization
{
	/// <summary>
	/// SyncMessageManager
	/// </summary>
	public static class SyncMessageManager
	{
		/// <summary>
		/// If the subtype's message is found in the MessageCatalog, populate the fields with the MessageCatalog entries. Else use the defaults provided.
		/// </summary>
		public static string GetMessageCatalogWithDefault(SyncMessageName syncMessageName, string defaultMessage, params string[] bindVals)
		{
			// The enum member's name is the catalog key, so renaming a SyncMessageName value
			// changes which catalog entry is looked up.
			return MessageManager.GetMessageCatalogWithDefault(syncMessageName.ToString(), MessageCategory.Sync, defaultMessage, bindVals);
		}

		/// <summary>
		/// View Errors
		/// </summary>
		public static string GetViewErrorsMessage()
		{
			// No bind values are passed, so the default text must contain no placeholders.
			return GetMessageCatalogWithDefault(SyncMessageName.VIEW_ERRORS, "View Errors");
		}
	}
}
