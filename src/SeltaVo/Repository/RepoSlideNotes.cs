/*
 * Reads slide note records by slide document version, either one version at a time or many
 * versions in a single IN query that maps each version id to its notes text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;

namespace SeltaVo.Repository
{
    public class RepoSlideNotes
    {
        public static MSlideNotes GetBySlideDocumentVersion(string versionId)
        {
            // Null or empty ids return null without querying; quotes in the id are doubled before
            // it is embedded.
            if (string.IsNullOrEmpty(versionId)) return null;
            var list = DataServiceUtils.GetObjectsByQuery("slide_notes__v", "slide_document__v = '" + versionId.Replace("'", "''") + "'");
            return list?.FirstOrDefault() as MSlideNotes;
        }

        public static Dictionary<string, string> GetBySlideDocumentVersions(ICollection<string> versionIds)
        {
            var results = new Dictionary<string, string>();
            if (versionIds == null || versionIds.Count == 0) return results;

            // Duplicate ids are removed, and each id is quoted with its inner quotes doubled.
            var quotedIds = versionIds.Distinct().Select(v => "'" + v?.Replace("'", "''") + "'");
            var versionIdList = string.Join(",", quotedIds);
            var list = DataServiceUtils.GetObjectsByQuery(
                "slide_notes__v",
                "slide_document__v IN (" + versionIdList + ")")?.OfType<MSlideNotes>();

            // A null query result yields an empty map; when several notes share a version, the
            // last one wins.
            foreach (var note in list ?? Enumerable.Empty<MSlideNotes>())
                results[note.slide_document__v] = note.notes__v;

            return results;
        }
    }
}
