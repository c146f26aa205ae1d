/*
 * Caches documents by id in a process-wide static dictionary and loads each one from the data
 * service on its first request. Clear empties the cache, so later lookups load the documents
 * again.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.Repository
{
    public class RepoDocuments
    {
        private static readonly Dictionary<string, MDocument> _documents = new Dictionary<string, MDocument>();

        public static void Clear()
        {
            _documents.Clear();
        }

        public static MDocument GetDocument(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            if (_documents.TryGetValue(id, out var doc))
            {
                return doc;
            }
            doc = DataServiceUtils.GetObjectFromId("documents", id, null) as MDocument;
            // A failed load is not cached, so the next call for the same id queries again.
            if(doc != null)
            {
                _documents[id] = doc;
            }
            return doc;
        }
    }
}
