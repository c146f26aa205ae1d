/*
 * Declares access to content_preference__v records: record type ids and enable flags for labels,
 * favorites and hidden slides, a cache clear, table setup, and single and batch insert and delete
 * that report success as a bool.
 */
using SQLite;
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services
{
    public interface IContentPreferenceService
    {
        string LabelsRecordTypeId { get; }

        string FavoritesRecordTypeId { get; }

        string HiddenSlideRecordTypeId { get; }

        bool IsFavoritesEnabled { get; }

        bool IsLabelsEnabled { get; }

        bool IsHideSlidesEnabled { get; }

        void ClearCache();

        bool SetupContentPreferenceTable();

        bool DeleteContentPreference(content_preference__v contentPreference);

        bool DeleteContentPreferences(ICollection<content_preference__v> contentPreferences);

        bool InsertContentPreference(content_preference__v contentPreference);

        bool InsertContentPreferences(ICollection<content_preference__v> contentPreferences);

        /// <summary>
        /// Queries run on a caller-supplied connection; whereClause defaults to null and args is a
        /// params array, so a query filtered only by record type needs neither.
        /// </summary>
        List<content_preference__v> GetContentPreferences(SQLiteConnectionWithLock conn, string recordType, string whereClause = null, params object[] args);

        void MigrateContentPreferencesToDocumentModel();
    }
}
