using SQLite;

namespace SeltaVo.Settings
{
    public struct TortenexMessage
    {
        public TortenexMessage(string category, string name, string message, string language)
        {
            this.category = category;
            this.name = name;
            // Convert '<br>' (EVF Format) into CRLF line break
            this.message = message.Replace("<br>", "\r\n").Replace("<br/>", "\r\n");
            this.language = language;
        }

        /// <summary>
        /// Builds a message with only text; category, name and language are empty strings, not
        /// null.
        /// </summary>
        public TortenexMessage(string message)
            : this(string.Empty, string.Empty, message, string.Empty)
        {
        }

        /// <summary>
        /// Category of the built-in user metrics texts (user types and country names).
        /// </summary>
        public const string Cat_UserPrivate = "USER_PRIVATE";

        public string category;
        public string name;
        public string message;
        public string language;
    }

    /* Class: MessageManagerAgent
     *  This class implements the interface IMessageManagerAgent
     *  It forwards message catalog lookups to MessageManagerWorker
     */
    public class MessageManagerAgent : IMessageManagerAgent
    {
        /// <summary>
        /// Pure pass-through to MessageManagerWorker; the connection is handed on unchanged, so the
        /// caller chooses which database the lookup runs against.
        /// </summary>
        public string getMessageCatalogWithDefault(
            SQLiteConnection conn,
            string name,
            string category,
            string def,
            params string[] bindVals)
        {
           return MessageManagerWorker.getMessageCatalogWithDefault(conn, name, category, def, bindVals);
        }
    }
}
