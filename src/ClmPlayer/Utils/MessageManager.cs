using System;
using System.Collections.Generic;

namespace ClmPlayer.Utils
{
    /// <summary>
    /// Hosts the player's localized messages, handed in by the host as a key to text map (keys are the
    /// ConstantsClm.MSG_* names), so that the player does not read the message catalog itself.
    /// Make sure to load the messages before the player shows any text; until then the defaults are used.
    /// </summary>
    public class MessageManager
    {
        private static Dictionary<string, string> _messageCache = new Dictionary<string, string>();

        /// <summary>
        /// Replaces the whole message cache. Passing null makes every lookup return its default.
        /// </summary>
        public static void LoadMessages(Dictionary<string, string> messageCache)
        {
            _messageCache = messageCache;
        }

        /// <summary>
        /// The loaded text of the key, or defaultMessage where the key is not loaded or its text is empty.
        /// </summary>
        public static string GetMessageWithDefault(string key, string defaultMessage)
        {
            var cache = _messageCache;
            if (string.IsNullOrEmpty(key) || cache == null)
            {
                return defaultMessage;
            }

            return cache.TryGetValue(key, out string message) && !string.IsNullOrEmpty(message) ? message : defaultMessage;
        }
    }
}
