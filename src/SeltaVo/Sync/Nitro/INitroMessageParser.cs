/*
 * Parse reads one StreamReader and returns a string, and the collected results are exposed as
 * read-only properties. Reset takes no input and returns nothing.
 */
using System.Collections.Generic;
using System.IO;

namespace SeltaVo.Sync.Nitro
{
    public interface INitroMessageParser
    {
        Dictionary<string, bool> NitroMetadataObjects { get; }
        List<string> NitroRefreshed { get; }
        List<string> NitroSynced { get; }
        string Timestamp { get; }
        bool ReceivedTimestamp { get; }
        /// <summary>
        /// The explicit public modifier is allowed on interface members and changes nothing here.
        /// </summary>
        public Dictionary<string, List<string>> DeletedObjectRecords { get; }

        string Parse(StreamReader inputStream, bool isMetadataSync);

        void Reset();
    }
}
