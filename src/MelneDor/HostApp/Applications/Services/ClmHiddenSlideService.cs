/*
 * Tracks which slides of a presentation the current user has hidden, storing each hidden slide as
 * a content preference record owned by that user and tied to the presentation by its id or its
 * document id. Reads run one query for the user's hidden-slide records, filter them again in
 * memory and merge the stored slide document ids with ids staged on the presentation. Slides can
 * be hidden or unhidden at once by inserting or deleting records, or staged in memory and later
 * reconciled by FlushStagedHiddenSlides. The user id is fetched from the service locator on each
 * call, and the storage operations log and swallow exceptions.
 */
using CommonServiceLocator;
using System.Linq;
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;

namespace MelneDor.HostApp.Applications.Services
{
    public class ClmHiddenSlideService : IClmHiddenSlideService
    {
        /// <summary>
        /// Supplies the feature flag, the hidden-slide record type id, the record query and the
        /// single and batched inserts and deletes used below.
        /// </summary>
        private readonly IContentPreferenceService _contentPreferenceService;
        private readonly IDataBaseService _dataBaseService;
        private readonly ILogWrapper _logger;

        public ClmHiddenSlideService(
            IContentPreferenceService contentPreferenceService,
            IDataBaseService dataBaseService,
            ILogWrapper logger)
        {
            _contentPreferenceService = contentPreferenceService;
            _dataBaseService = dataBaseService;
            _logger = logger;
        }

        /// <summary>
        /// When false, reads return an empty set and LoadHiddenState and FlushStagedHiddenSlides do
        /// nothing, but HideSlide, HideSlides, UnhideSlide and UnhideSlides still write and delete
        /// records.
        /// </summary>
        public bool IsHideSlidesEnabled => _contentPreferenceService.IsHideSlidesEnabled;

        /// <summary>
        /// The three parameters fill the placeholders in order: owner is the user, and either the
        /// bound preference document is pres.Id or the unbound one is pres.DocumentId.
        /// </summary>
        private List<content_preference__v> GetHiddenSlideRecordsForPresentation(LogicalPresentation pres, string currentUserId)
        {
            return _contentPreferenceService.GetContentPreferences(
                _dataBaseService.MainDbConn,
                _contentPreferenceService.HiddenSlideRecordTypeId,
                "ownerid__v IS ? AND (preference_document__v IS ? OR preference_document_unbound__v IS ?)",
                new object[] { currentUserId, pres.Id, pres.DocumentId });
        }

        /// <summary>
        /// Discards the success flag, so a caller cannot tell a failed lookup from a presentation
        /// with nothing hidden.
        /// </summary>
        public HashSet<string> GetHiddenSlideIds(LogicalPresentation pres) => GetHiddenSlideIds(pres, out _);

        /// <summary>
        /// Returns staged ids plus stored unbound slide ids, compared case-insensitively; for
        /// example staged {"A"} with records "a", "B" and " " gives {"A", "B"}, since "a" equals
        /// "A" and blank ids are dropped. succeeded is false only when an exception was caught; a
        /// null presentation or a disabled feature gives an empty set with succeeded true.
        /// </summary>
        private HashSet<string> GetHiddenSlideIds(LogicalPresentation pres, out bool succeeded)
        {
            succeeded = true;
            if (pres == null || !IsHideSlidesEnabled)
                return new HashSet<string>();
            try
            {
                // If the locator returns no provider the user id is null, and the query and
                // filters then compare owners against null.
                string currentUserId = ServiceLocator.Current.GetInstance<SessionContextProvider>()?.AuthContext.VaultUserId;
                var resultSet = new HashSet<string>(
                    pres.StagedHiddenSlideDocumentIds,
                    System.StringComparer.OrdinalIgnoreCase);
                var records = GetHiddenSlideRecordsForPresentation(pres, currentUserId);
                if (records != null)
                {
                    // Repeats the query's owner and presentation conditions with C# equality, so
                    // only records matching both are used.
                    foreach (var id in records
                        .Where(r => r.ownerid__v == currentUserId
                            && (r.preference_document__v == pres.Id || r.preference_document_unbound__v == pres.DocumentId))
                        .Select(r => r.hidden_slide_unbound__v)
                        .Where(id => !string.IsNullOrWhiteSpace(id)))
                        resultSet.Add(id);
                }
                return resultSet;
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex);
            }
            // Reached only after the catch, since the try block returns on success.
            succeeded = false;
            return new HashSet<string>();
        }

        /// <summary>
        /// Sets IsHidden on every existing slide from the merged id set, so staged hides survive a
        /// reload. A failed lookup returns before the loop, so a storage error leaves the current
        /// flags as they are instead of clearing them all.
        /// </summary>
        public void LoadHiddenState(LogicalPresentation pres)
        {
            if (pres == null || !IsHideSlidesEnabled || pres.ExistingPresentationSlides == null)
                return;
            var hiddenIds = GetHiddenSlideIds(pres, out var succeeded);
            if (!succeeded)
                return;
            try
            {
                foreach (var slide in pres.ExistingPresentationSlides)
                {
                    string docId = slide.KeyMessage?.DocumentBackingObject?.document_id;
                    // A slide with no backing document id is always shown as not hidden.
                    slide.IsHidden = docId != null && hiddenIds.Contains(docId);
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Writes one record at once, without checking the feature flag. IsHidden is set only after
        /// the insert returns, so a failed insert leaves the slide's flag unchanged.
        /// </summary>
        public void HideSlide(LogicalPresentation pres, LogicalPresentationSlide slide)
        {
            if (pres == null || slide == null)
                return;

            try
            {
                string currentUserId = ServiceLocator.Current.GetInstance<SessionContextProvider>()?.AuthContext.VaultUserId;
                string docId = slide.KeyMessage?.DocumentBackingObject?.document_id;
                // Stores both the key message id and the document id; FindHiddenSlideRecord
                // accepts either, while the read path uses only the document id.
                var record = new content_preference__v
                {
                    object_type__v = _contentPreferenceService.HiddenSlideRecordTypeId,
                    preference_document__v = pres.Id,
                    preference_document_unbound__v = pres.DocumentId,
                    hidden_slide__v = slide.KeyMessage?.KeyMessageId,
                    hidden_slide_unbound__v = docId,
                    ownerid__v = currentUserId,
                };
                _contentPreferenceService.InsertContentPreference(record);
                slide.IsHidden = true;
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Null slides are dropped, all records go in one batched insert, and the flags are set
        /// only if that insert does not throw.
        /// </summary>
        public void HideSlides(LogicalPresentation pres, IEnumerable<LogicalPresentationSlide> slides)
        {
            if (pres == null)
                return;
            var list = slides?.Where(s => s != null).ToList();
            if (list == null || list.Count == 0)
                return;
            try
            {
                string currentUserId = ServiceLocator.Current.GetInstance<SessionContextProvider>()?.AuthContext.VaultUserId;
                // One batched round-trip for all records instead of N separate single-row trips.
                var records = list.Select(slide => new content_preference__v
                {
                    object_type__v = _contentPreferenceService.HiddenSlideRecordTypeId,
                    preference_document__v = pres.Id,
                    preference_document_unbound__v = pres.DocumentId,
                    hidden_slide__v = slide.KeyMessage?.KeyMessageId,
                    hidden_slide_unbound__v = slide.KeyMessage?.DocumentBackingObject?.document_id,
                    ownerid__v = currentUserId,
                }).ToList();
                _contentPreferenceService.InsertContentPreferences(records);
                foreach (var slide in list)
                    slide.IsHidden = true;
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Changes only memory: nothing is stored until FlushStagedHiddenSlides. A slide without a
        /// document id is still marked hidden but adds nothing to the staged set.
        /// </summary>
        public void StageHideSlides(LogicalPresentation pres, IEnumerable<LogicalPresentationSlide> slides)
        {
            if (pres == null)
                return;
            var list = slides?.Where(s => s != null).ToList();
            if (list == null || list.Count == 0)
                return;
            foreach (var slide in list)
            {
                string docId = slide.KeyMessage?.DocumentBackingObject?.document_id;
                if (docId != null)
                    pres.StagedHiddenSlideDocumentIds.Add(docId);
                slide.IsHidden = true;
            }
        }

        /// <summary>
        /// Mirror of StageHideSlides: removes the staged id and clears the flag, touching no stored
        /// record.
        /// </summary>
        public void StageUnhideSlides(LogicalPresentation pres, IEnumerable<LogicalPresentationSlide> slides)
        {
            if (pres == null)
                return;
            var list = slides?.Where(s => s != null).ToList();
            if (list == null || list.Count == 0)
                return;
            foreach (var slide in list)
            {
                string docId = slide.KeyMessage?.DocumentBackingObject?.document_id;
                if (docId != null)
                    pres.StagedHiddenSlideDocumentIds.Remove(docId);
                slide.IsHidden = false;
            }
        }

        /// <summary>
        /// Makes the stored records match the slides whose IsHidden is true. For example, with
        /// records for pres.Id on documents A and B, a record found only through DocumentId on C,
        /// and hidden slides A and D: D is inserted, and the B and C records are deleted. When the
        /// feature is disabled the method returns before the try, so the staged ids are not
        /// cleared.
        /// </summary>
        public void FlushStagedHiddenSlides(LogicalPresentation pres)
        {
            if (!IsHideSlidesEnabled)
                return;
            if (pres == null)
                return;
            try
            {
                string currentUserId = ServiceLocator.Current.GetInstance<SessionContextProvider>()?.AuthContext.VaultUserId;

                var existingRecords = (GetHiddenSlideRecordsForPresentation(pres, currentUserId)
                    ?? new List<content_preference__v>())
                    .Where(r => r.ownerid__v == currentUserId
                        && (r.preference_document__v == pres.Id || r.preference_document_unbound__v == pres.DocumentId))
                    .ToList();

                // Only records bound to this exact presentation id count as already present; a
                // record matched only through the document id is neither reused nor kept.
                var currentVersionHiddenDocIds = new HashSet<string>(
                    existingRecords
                        .Where(r => r.preference_document__v == pres.Id)
                        .Select(r => r.hidden_slide_unbound__v)
                        .Where(id => !string.IsNullOrWhiteSpace(id)),
                    System.StringComparer.OrdinalIgnoreCase);

                // Slides currently showing hidden in the UI.
                var hiddenSlides = pres.ExistingPresentationSlides?
                    .Where(s => s.IsHidden)
                    .ToList()
                    ?? new List<LogicalPresentationSlide>();
                // Document ids of the slides the user now sees as hidden; a stored record whose id
                // is not in this set is deleted below.
                var desiredHiddenDocIds = new HashSet<string>(
                    hiddenSlides
                        .Select(s => s.KeyMessage?.DocumentBackingObject?.document_id)
                        .Where(id => id != null),
                    System.StringComparer.OrdinalIgnoreCase);

                // A hidden slide gets a new record unless its document id already has a record
                // bound to pres.Id.
                var toCreate = hiddenSlides
                    .Where(s => !currentVersionHiddenDocIds.Contains(s.KeyMessage?.DocumentBackingObject?.document_id))
                    .ToList();
                // Inserted here rather than through HideSlides so a failed insert reaches the catch
                // below and no record is deleted.
                if (toCreate.Count > 0)
                    _contentPreferenceService.InsertContentPreferences(toCreate.Select(slide => new content_preference__v
                    {
                        object_type__v = _contentPreferenceService.HiddenSlideRecordTypeId,
                        preference_document__v = pres.Id,
                        preference_document_unbound__v = pres.DocumentId,
                        hidden_slide__v = slide.KeyMessage?.KeyMessageId,
                        hidden_slide_unbound__v = slide.KeyMessage?.DocumentBackingObject?.document_id,
                        ownerid__v = currentUserId,
                    }).ToList());

                // Selects records bound to another presentation id, plus records whose slide is no
                // longer hidden.
                var toDelete = existingRecords
                    .Where(r => r.preference_document__v != pres.Id
                        || !desiredHiddenDocIds.Contains(r.hidden_slide_unbound__v))
                    .ToList();
                if (toDelete.Count > 0)
                    _contentPreferenceService.DeleteContentPreferences(toDelete);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                // Runs whether reconciliation succeeded or failed, so after a failed flush the
                // staged ids no longer reach GetHiddenSlideIds, although the slides' IsHidden
                // flags stay set.
                pres.StagedHiddenSlideDocumentIds.Clear();
            }
        }

        /// <summary>
        /// The flag is cleared even when the deletion fails, because
        /// DeleteHiddenSlideRecordIfExists logs and swallows the error; HideSlide does the opposite
        /// on failure.
        /// </summary>
        public void UnhideSlide(LogicalPresentation pres, LogicalPresentationSlide slide)
        {
            if (pres == null || slide == null)
                return;

            DeleteHiddenSlideRecordIfExists(pres, slide);
            slide.IsHidden = false;
        }

        /// <summary>
        /// Null slides are dropped, one query and one batched delete cover the list, and every flag
        /// is cleared whether or not a record was found or the delete succeeded.
        /// </summary>
        public void UnhideSlides(LogicalPresentation pres, IEnumerable<LogicalPresentationSlide> slides)
        {
            if (pres == null)
                return;
            var list = slides?.Where(s => s != null).ToList();
            if (list == null || list.Count == 0)
                return;

            DeleteHiddenSlideRecords(pres, list);
            foreach (var slide in list)
                slide.IsHidden = false;
        }

        /// <summary>
        /// Deletes at most one record: the first that FindHiddenSlideRecord matches. A null query
        /// result means there is nothing to delete.
        /// </summary>
        public void DeleteHiddenSlideRecordIfExists(LogicalPresentation pres, LogicalPresentationSlide slide)
        {
            if (pres == null || slide == null)
                return;

            try
            {
                string currentUserId = ServiceLocator.Current.GetInstance<SessionContextProvider>()?.AuthContext.VaultUserId;
                var records = GetHiddenSlideRecordsForPresentation(pres, currentUserId);
                if (records == null)
                    return;

                var matchingRecord = FindHiddenSlideRecord(records, currentUserId, pres, slide);
                if (matchingRecord != null)
                    _contentPreferenceService.DeleteContentPreference(matchingRecord);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Expects a non-null list and presentation, which UnhideSlides ensures. Each slide maps to
        /// its first matching record; slides with no match are skipped.
        /// </summary>
        private void DeleteHiddenSlideRecords(LogicalPresentation pres, List<LogicalPresentationSlide> slides)
        {
            if (slides.Count == 0)
                return;
            try
            {
                string currentUserId = ServiceLocator.Current.GetInstance<SessionContextProvider>()?.AuthContext.VaultUserId;
                var records = GetHiddenSlideRecordsForPresentation(pres, currentUserId);
                if (records == null)
                    return;

                var toDelete = slides
                    .Select(slide => FindHiddenSlideRecord(records, currentUserId, pres, slide))
                    .Where(match => match != null)
                    .ToList();
                if (toDelete.Count > 0)
                    _contentPreferenceService.DeleteContentPreferences(toDelete);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// A record matches when the owner is the user, the slide matches by key message id or
        /// document id, and the presentation matches by id or document id.
        /// </summary>
        private static content_preference__v FindHiddenSlideRecord(
            List<content_preference__v> records,
            string currentUserId,
            LogicalPresentation pres,
            LogicalPresentationSlide slide)
        {
            return records.FirstOrDefault(r =>
                r.ownerid__v == currentUserId
                && (r.hidden_slide__v == slide.KeyMessage?.KeyMessageId
                    || r.hidden_slide_unbound__v == slide.KeyMessage?.DocumentBackingObject?.document_id)
                && (r.preference_document__v == pres.Id || r.preference_document_unbound__v == pres.DocumentId));
        }
    }
}
