// Stand-in for Netina.Stomp.Client (not served): StompMessage, one STOMP 1.2 frame.
using System.Text;

namespace Netina.Stomp.Client.Messages
{
    /// <summary>A STOMP frame: command line, "name:value" header lines, a blank line, the body and a NUL.</summary>
    public class StompMessage
    {
        public StompMessage(string command, string body = "", IDictionary<string, string> headers = null)
        {
            Command = command;
            Body = body ?? string.Empty;
            Headers = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
        }

        public string Command { get; }

        public IDictionary<string, string> Headers { get; }

        public string Body { get; }

        /// <summary>The frame as sent on the wire. CONNECT/CONNECTED headers are not escaped (STOMP 1.2).</summary>
        public string Serialize()
        {
            bool escape = Command != StompCommands.Connect && Command != StompCommands.Connected;
            var frame = new StringBuilder();
            frame.Append(Command).Append('\n');
            foreach (KeyValuePair<string, string> header in Headers)
            {
                if (header.Value == null)
                {
                    continue;
                }

                frame.Append(escape ? Escape(header.Key) : header.Key)
                     .Append(':')
                     .Append(escape ? Escape(header.Value) : header.Value)
                     .Append('\n');
            }

            frame.Append('\n').Append(Body).Append('\0');
            return frame.ToString();
        }

        /// <summary>Reads one frame (without its NUL); heart-beat newlines before the command are skipped.</summary>
        public static StompMessage Parse(string frame)
        {
            string text = frame.Replace("\r\n", "\n").TrimStart('\n');
            int headerEnd = text.IndexOf("\n\n", StringComparison.Ordinal);
            string head = headerEnd < 0 ? text : text.Substring(0, headerEnd);
            string body = headerEnd < 0 ? string.Empty : text.Substring(headerEnd + 2);

            string[] lines = head.Split('\n');
            string command = lines[0].Trim();
            bool unescape = command != StompCommands.Connect && command != StompCommands.Connected;
            var headers = new Dictionary<string, string>();
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }

                string name = lines[i].Substring(0, colon);
                string value = lines[i].Substring(colon + 1);
                if (unescape)
                {
                    name = Unescape(name);
                    value = Unescape(value);
                }

                // A repeated header: the first one counts.
                headers.TryAdd(name, value);
            }

            return new StompMessage(command, body, headers);
        }

        private static string Escape(string value)
            => value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace(":", "\\c");

        private static string Unescape(string value)
        {
            if (value.IndexOf('\\') < 0)
            {
                return value;
            }

            var result = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    result.Append(next switch { 'r' => '\r', 'n' => '\n', 'c' => ':', _ => next });
                }
                else
                {
                    result.Append(value[i]);
                }
            }

            return result.ToString();
        }

        public override string ToString() => Command + "\n" + Body;
    }
}
