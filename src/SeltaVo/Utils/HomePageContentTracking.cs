/*
 * Tracks which approved documents and CLM content (presentations, slides, key messages) appear or
 * change during a data sync, so the home page can alert on them. PrepareTracking clears cached
 * state, snapshots current ids (plus slide links and media CRCs) from the local database on
 * incremental syncs, loads the persisted HomePageContent into a shared static field and records
 * its highest CLM version. DoneTracking queries the same tables again, diffs them against the
 * snapshots, pushes each new or changed record into HomePageContent, saves it and reloads the home
 * page alert. All state is static, and while no content is loaded the content accessors return
 * false, empty lists or nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using MelneDor.Common.Applications.Services;


namespace SeltaVo.Utils
{
    class HomePageContentTracking {
        /// <summary>
        /// Row shape for the query in GetResolvedBinderNodes; property names match the SQL column
        /// aliases so the rows can be mapped, and slide_id is an empty string when no matching
        /// slide was found.
        /// </summary>
        private class BinderNodeResolved {
            public string binder_node_id { get; set; }
            public string pres_id { get; set; }
            public string slide_id { get; set; }
        }

        /// <summary>
        /// Highest CLM Version held at preparation; null outside a prepared sync, which makes
        /// DoneTracking save without the delta flag.
        /// </summary>
        private static int? _beforeTrackingVersion;
        /// <summary>
        /// After this, every accessor behaves as if tracking was never prepared until Prepare loads
        /// content again.
        /// </summary>
        public static void ClearCache() {
            _hpcontent = null;
            _beforeTrackingVersion = null;
            _newApprovedDocId.Clear();
            _existingSlides.Clear();
            _existingPresentations.Clear();
            _existingKeyMsgs.Clear();
        }

        public static bool UpdateContentDataCLM(HPTrackingCLM clm) {
            // Without loaded content the entry is dropped and false is returned; the callers in
            // this class ignore the result.
            if (_hpcontent == null) return false;

            _hpcontent.UpdateContentDataCLM(clm);
            return true;
        }

        public static bool UpdateContentDataAE(string approvedDocId, DateTime downloadedDateTime) {
            if (_hpcontent == null) return false;

            _hpcontent.UpdateContentDataAE(approvedDocId, downloadedDateTime);
            return true;
        }

        public static void RemoveContentDataCLM(string id, int version) {
            if (_hpcontent == null) return;

            _hpcontent.RemoveContentDataCLM(id, version);
        }
        /// <summary>
        /// With a threshold above zero all entries are returned. With a zero or negative threshold,
        /// e.g. entries of versions 1, 2 and 2 and a change detected between syncs, only the two
        /// version-2 entries come back; with no change the list is empty.
        /// </summary>
        public static List<HPTrackingCLM> GetContentDataForCLM() {
            if (_hpcontent == null) return new List<HPTrackingCLM>();

            // ToList gives a separate list, so the filtering below leaves the stored collection
            // untouched.
            var data = _hpcontent.ContentDataCLM.ToList();
            // Only applicable to above threthold is on. Immediate sync case
            if (data.Count() != 0 && HomePageUtils.HomePageAlertThersholdDays() <= 0) {
                if (_hpcontent.IsChangeBetweenSyncForZeroDayThershold()) {
                    int verToShow = GetLatestCLMVersion();
                    return data.Where(x => x.Version == verToShow).ToList();
                }
                return new List<HPTrackingCLM>();
            }

            return data;
        }

        public static List<HPTrackingItem> GetContentDataForApprovedDoc() {
            if (_hpcontent == null) return new List<HPTrackingItem>();

            return _hpcontent.ContentDataAE;
        }

        public static async System.Threading.Tasks.Task SaveContentDataFile(bool deltaBetweenSync = false) {
            if (_hpcontent == null) 
                return;

            await _hpcontent.SaveContentDataFile(deltaBetweenSync);
        }

        /// <summary> Steps to track deltas
        ///     Step 1 : Prepare (setting for tracking).
        ///         1.1 Copy existing contentdata if exists
        ///         1.2 setup now data ids
        ///     Step 2 : Analyze.
        ///     Step 3 : Copy the analyzed content base to current contentdata.
        /// </summary>
        public static async System.Threading.Tasks.Task PrepareTracking(Boolean incrementalSync) {         
            if (!HomePageUtils.IsHomePageContentAlertOn())
                return;

            // remove the existing caches
            ClearCache();

            // Without an incremental sync the snapshots stay empty, so DoneTracking counts every
            // current record as new.
            if (incrementalSync) {
                SetupNewApprovedDocIds();
                SetupCLMRelatedIds();
            }

            // ClearCache has just nulled the content, so this always loads a fresh
            // HomePageContent.
            await Prepare();

            // Taken before any updates, so it reflects only entries persisted by earlier syncs.
            _beforeTrackingVersion = GetLatestCLMVersion();
        }

        public static async System.Threading.Tasks.Task DoneTracking() {
            if (!HomePageUtils.IsHomePageContentAlertOn())
                return;

            // Exceptional handling
            // DoneTracking() currently is being called while sync gets the cancelled state.
            // Because the sync would run first time to get the prerequsite updated for starting sync.
            // If this case, Prepare() is not called.
            // Because Prepare() has been operating in somewhere else, especially for sync by Loadform or clicking refresh button
            //  - In case of sync by loadform,  sync will be cancelled first while sync getting prerequisite..
            //  - So it just leads to validate current data missing because data from other sync conditions has updated data tracking.
            //  - In this case just ignore the tracking result because this tracking is really beyond what tracking would do.
            if (_hpcontent == null)
                return;

            // Both passes diff against snapshots taken in PrepareTracking and clear them
            // afterwards.
            DoneTrackingForAEContent();
            DoneTrackingForCLMContent();

            var latestVersion = GetLatestCLMVersion();
            // E.g. version 2 at preparation and 3 now passes true; no new version, or no
            // preparation this cycle, passes false.
            await SaveContentDataFile(_beforeTrackingVersion != null && (latestVersion > _beforeTrackingVersion));
            _beforeTrackingVersion = null;

            // reload the alert
            if (VMHomePage.MainData?.DataAlert != null) {
                await VMHomePage.MainData.DataAlert.LoadData();
            }
        }

        public static async System.Threading.Tasks.Task Prepare() {
            if (!HomePageUtils.IsHomePageContentAlertOn())
                return;

            // Content is loaded once and reused until ClearCache resets it.
            if (_hpcontent == null) {
                _hpcontent = new HomePageContent();
                await _hpcontent.Prepare();
            }
        }

        public static async System.Threading.Tasks.Task DeleteContentDataFile() {
            if (_hpcontent == null) {
                // A bare instance is enough for deleting the file; ClearCache below nulls it again
                // so the next Prepare reloads from scratch.
                _hpcontent = new HomePageContent();
            }
            await _hpcontent.DeleteContentDataFile();

            ClearCache();
        }

        private static List<string> GetApprovedDocRecordTypeIds() {
            // Ids of the approved_document__v object types whose API name is one of the two email
            // types checked below.
            List<string> types = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>().GetObjectTypes("approved_document__v")
                .Where(objectType => objectType.ApiName == "email_fragment__v" || objectType.ApiName == "email_template__v")
                .Select(x => x.Id).ToList();
            return types;
        }

        private static void SetupNewApprovedDocIds() {
            List<string> types = GetApprovedDocRecordTypeIds();

            // With no matching types the snapshot stays empty and DoneTrackingForAEContent skips
            // its diff too.
            if (types.Count > 0) {
                // Same condition as in DoneTrackingForAEContent, so both id lists cover the same
                // records.
                var condition = String.Format("IsDeleted = 'false' and object_type__v in {0}", types.ToCommaSeperated());
                var apds = DataServiceUtils.GetObjectsByQuery("approved_document__v", new HashSet<string> { "id" }, condition);
                _newApprovedDocId = apds.Select(x => x.id).ToList();
            }
        }

        private static Boolean IsDocumentModelEnabled() {
            return CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
        }

        private static void SetupCLMRelatedIds() {
            // The document model keeps presentations and slides in the shared documents table;
            // otherwise dedicated CLM tables are read.
            if (IsDocumentModelEnabled()) {
                // Produce slide→pres mapping from the navigation hierarchy
                foreach (var binderNode in GetResolvedBinderNodes()) {
                    if (binderNode.slide_id.IsSomething()) {
                        // Indexer assignment means a slide under several binder nodes keeps the
                        // last node's presentation instead of throwing on a duplicate key.
                        _existingSlides[binderNode.slide_id] = binderNode.pres_id;
                    }
                }

                var pres = DataServiceUtils.GetObjectsByQuery("documents", new HashSet<string> { "id" },
                    "IsDeleted = 'false' AND type__v = 'presentation__v'");
                _existingPresentations = pres.Select(x => x.id).ToList();

                var keys = DataServiceUtils.GetObjectsByQuery("documents", new HashSet<string> { "id", "media_file_crc__v" },
                    "IsDeleted = 'false' AND type__v = 'slide__v'");

                foreach (MDocument key in keys.Cast<MDocument>().ToList()) {
                    // The CRC is kept so a changed media file can be detected later.
                    _existingKeyMsgs[key.id] = key.media_file_crc__v;
                }
            } else {
                var slides = DataServiceUtils.GetObjectsByQuery("clm_presentation_slide__v", 
                    new HashSet<string> {"id", "clm_presentation__v", "key_message__v" }, "IsDeleted = 'false'");
                foreach (MCLMPresentationSlide s in slides.Cast<MCLMPresentationSlide>().ToList()) {
                    // Stored as "presId|keyMsgId" so both links can be compared after the sync.
                    _existingSlides[s.id] = MakeCombinedIds(s);
                }

                var pres = DataServiceUtils.GetObjectsByQuery("clm_presentation__v", new HashSet<string> { "id" }, "IsDeleted = 'false'");
                _existingPresentations = pres.Select(x => x.id).ToList();
                
                var keys = DataServiceUtils.GetObjectsByQuery("key_message__v", 
                    new HashSet<string> { "id", "media_file_crc__v" }, "IsDeleted = 'false'");
                foreach (MKeyMessage key in keys.Cast<MKeyMessage>().ToList()) {
                    _existingKeyMsgs[key.id] = key.media_file_crc__v;
                }
            }
        }

        private static void DoneTrackingForAEContent() {
            List<string> types = GetApprovedDocRecordTypeIds();
            if (types.Count > 0) {
                var dt = HomePageUtils.DateTimeNow;

                var condition = String.Format("IsDeleted = 'false' and object_type__v in {0}", types.ToCommaSeperated());
                var apds = DataServiceUtils.GetObjectsByQuery("approved_document__v", new HashSet<string> { "id" }, condition);
                // Except yields ids not in the snapshot and also drops duplicates, so each new
                // document is recorded once.
                var added = apds.Select(x => x.id).ToList().Except(_newApprovedDocId);

                foreach (var id in added) {
                    UpdateContentDataAE(id, dt);
                }
            }

            _newApprovedDocId.Clear();
        }

        private static void DoneTrackingForCLMContent() {
            // One timestamp is shared by all three passes.
            var dt = DateTime.Now;
            DoneTrackingSlides(dt);
            DoneTrackingPresentations(dt);
            DoneTrackingKeyMessages(dt);

            // Cleared only after all three passes, because the slide pass also reads the
            // presentation snapshot.
            _existingPresentations.Clear();
            _existingSlides.Clear();
            _existingKeyMsgs.Clear();
        }

        private static void DoneTrackingKeyMessages(DateTime dt) {
            if (IsDocumentModelEnabled()) {
                var keys = DataServiceUtils.GetObjectsByQuery("documents", new HashSet<string> { "id", "media_file_crc__v" },
                    "IsDeleted = 'false' AND type__v = 'slide__v'");

                foreach (MDocument key in keys.Cast<MDocument>().ToList()) {
                    // Unknown id means a new key message (flag true); a known id whose CRC changed
                    // to a non-empty value, e.g. "A1" to "B2", counts as updated (flag false),
                    // while a change to empty is ignored.
                    if (!_existingKeyMsgs.ContainsKey(key.id)) {
                        UpdateContentDataCLM(new HPTrackingCLM(key.id, HPTrackingCLM.ObjKeyMsg, true, dt));
                    } else {
                        var existingCrc = _existingKeyMsgs[key.id];
                        if (existingCrc != key.media_file_crc__v && !string.IsNullOrEmpty(key.media_file_crc__v)) {
                            UpdateContentDataCLM(new HPTrackingCLM(key.id, HPTrackingCLM.ObjKeyMsg, false, dt));
                        }
                    }
                }
            } else {
                var keys = DataServiceUtils.GetObjectsByQuery("key_message__v", new HashSet<string> { "id", "media_file_crc__v" }, "IsDeleted = 'false'");
                foreach (MKeyMessage key in keys.Cast<MKeyMessage>().ToList()) {
                    if (!_existingKeyMsgs.ContainsKey(key.id)) {
                        UpdateContentDataCLM(new HPTrackingCLM(key.id, HPTrackingCLM.ObjKeyMsg, true, dt));
                    } else {
                        var existingCrc = _existingKeyMsgs[key.id];
                        if (existingCrc != key.media_file_crc__v && !string.IsNullOrEmpty(key.media_file_crc__v)) {
                            UpdateContentDataCLM(new HPTrackingCLM(key.id, HPTrackingCLM.ObjKeyMsg, false, dt));
                        }
                    }
                }
            }
        }

        private static void DoneTrackingPresentations(DateTime dt) {
            if (IsDocumentModelEnabled()) {
                var pres = DataServiceUtils.GetObjectsByQuery("documents", new HashSet<string> { "id" },
                    "IsDeleted = 'false' AND type__v = 'presentation__v'");
                foreach (var p in pres.ToList()) {
                    // Presentations are only reported as new; no change detection applies to them.
                    if (!_existingPresentations.Contains(p.id)) {
                        UpdateContentDataCLM(new HPTrackingCLM(p.id, HPTrackingCLM.ObjPresentation, true, dt));
                    }
                }
            } else {
                var pres = DataServiceUtils.GetObjectsByQuery("clm_presentation__v", new HashSet<string> { "id" },
                    "IsDeleted = 'false'");
                foreach (var p in pres.ToList()) {
                    if (!_existingPresentations.Contains(p.id)) {
                        UpdateContentDataCLM(new HPTrackingCLM(p.id, HPTrackingCLM.ObjPresentation, true, dt));
                    }
                }
            }
        }

        private static void DoneTrackingSlides(DateTime dt) {
            if (IsDocumentModelEnabled()) {
                foreach (var binderNode in GetResolvedBinderNodes()) {
                    if (!binderNode.slide_id.IsNothing()) {
                        // A slide absent from the snapshot is new. A known slide also counts as
                        // new when this node's presentation differs from the recorded one and was
                        // not present before, e.g. slide S recorded under P1 now also sits in new
                        // presentation P2.
                        if (!_existingSlides.ContainsKey(binderNode.slide_id)) {
                            UpdateContentDataCLM(new HPTrackingCLM(binderNode.slide_id, HPTrackingCLM.ObjSlide, true, dt));
                        } else if (_existingSlides[binderNode.slide_id] != binderNode.pres_id && !_existingPresentations.Contains(binderNode.pres_id)) {
                            UpdateContentDataCLM(new HPTrackingCLM(binderNode.slide_id, HPTrackingCLM.ObjSlide, true, dt));
                        }
                    }
                }
            } else {
                var slides = DataServiceUtils.GetObjectsByQuery("clm_presentation_slide__v", 
                   new HashSet<string> { "id", "clm_presentation__v", "key_message__v" }, "IsDeleted = 'false'");

                foreach (MCLMPresentationSlide s in slides.Cast<MCLMPresentationSlide>().ToList()) {
                    if (!_existingSlides.ContainsKey(s.id)) {
                        UpdateContentDataCLM(new HPTrackingCLM(s.id, HPTrackingCLM.ObjSlide, true, dt));
                    } else {
                        // Malformed stored values yield "Empty" for both parts, so they never
                        // match a real presentation id.
                        RetrieveCombinedIds(_existingSlides[s.id], out var existingPresId, out var existingKeyMsgId);
                        // Only a key message swap within the same presentation counts as an
                        // update; a move to another presentation is not recorded.
                        if (existingPresId == s.clm_presentation__v && existingKeyMsgId != s.key_message__v) {
                            UpdateContentDataCLM(new HPTrackingCLM(s.id, HPTrackingCLM.ObjSlide, false, dt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for no entries; e.g. versions 1, 3 and 2 give 3.
        /// </summary>
        private static int GetLatestCLMVersion() {
            var dataCLM = _hpcontent.ContentDataCLM;

            if (dataCLM == null || dataCLM.Count == 0)
                return 0;

            return dataCLM.OrderByDescending(x => x.Version).ToList().First().Version;
        }

        private static string MakeCombinedIds(MCLMPresentationSlide slide) {
            // Nulls become empty strings, e.g. presentation "P1" with no key message gives "P1|",
            // which RetrieveCombinedIds splits back into "P1" and "".
            return String.Format("{0}|{1}", slide.clm_presentation__v ?? string.Empty, slide.key_message__v ?? string.Empty);
        }

        private static IEnumerable<BinderNodeResolved> GetResolvedBinderNodes() {
            var dbSvc = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataBaseService>();
            // Either table missing yields no nodes rather than a query error.
            if (!dbSvc.DoesTableExist(dbSvc.MainDbConn, "ActiveDocuments") ||
                !dbSvc.DoesTableExist(dbSvc.MainDbConn, "ActiveBinderNodes")) {
                return Enumerable.Empty<BinderNodeResolved>();
            }

            // For each non-deleted binder node, joins the active presentation document whose id
            // and major/minor version match the node's parent binder. The slide is the newest
            // active, non-deleted version of the node's content, compared as integers so major 10
            // sorts above 9; under an approved presentation only approved slide versions qualify.
            // COALESCE turns a missing slide into ''.
            return dbSvc.Query<BinderNodeResolved>(dbSvc.MainDbConn, @"
                SELECT
                    bn.id AS binder_node_id,
                    pres.id AS pres_id,
                    COALESCE((
                        SELECT s.id FROM documents s
                        WHERE s.document_id = bn.content_id__sys
                          AND s.type__v = 'slide__v'
                          AND s.IsDeleted = 'false'
                          AND s.id IN (SELECT id FROM ActiveDocuments)
                          AND (pres.status__v != 'approved__v'
                               OR s.status__v = 'approved__v')
                        ORDER BY CAST(s.major_version_number__v AS INTEGER) DESC,
                                 CAST(s.minor_version_number__v AS INTEGER) DESC
                        LIMIT 1
                    ), '') AS slide_id
                FROM ActiveBinderNodes bn
                INNER JOIN documents pres
                    ON pres.document_id = bn.parent_binder_id__sys
                    AND CAST(pres.major_version_number__v AS INTEGER) = bn.parent_binder_major_version__sys
                    AND CAST(pres.minor_version_number__v AS INTEGER) = bn.parent_binder_minor_version__sys
                    AND pres.type__v = 'presentation__v'
                    AND pres.IsDeleted = 'false'
                    AND pres.id IN (SELECT id FROM ActiveDocuments)
                WHERE bn.IsDeleted = 'false'");
        }

        private static void RetrieveCombinedIds(string input, out string presId, out string keyMsgId) {
            // Empty input or any split not giving exactly two parts, e.g. an id that itself
            // contains '|', leaves both outputs as "Empty".
            presId = keyMsgId = "Empty";
            if (!string.IsNullOrEmpty(input)) {
                string[] parts = input.Split('|');
                if (parts.Length == 2) {
                    presId = parts[0];
                    keyMsgId = parts[1];
                }
            }
        }

        /// <summary>
        /// Null means tracking is not prepared.
        /// </summary>
        private static HomePageContent _hpcontent = null;
        /// <summary>
        /// Approved document ids present before the sync, used to find documents added during it.
        /// </summary>
        private static List<string> _newApprovedDocId = new List<string> ();        

        /// <summary>
        /// Slide id to presentation id (document model) or to "presId|keyMsgId" (CLM tables),
        /// snapshotted before the sync.
        /// </summary>
        private static Dictionary<string, string> _existingSlides = new Dictionary<string, string>();
        /// <summary>
        /// Key message or slide document id to its media CRC before the sync.
        /// </summary>
        private static Dictionary<string, string> _existingKeyMsgs = new Dictionary<string, string>();
        /// <summary>
        /// Presentation ids present before the sync.
        /// </summary>
        private static List<string> _existingPresentations = new List<string>();
    }
}
