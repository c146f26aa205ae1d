/*
 * Builds the CLM alert items for the home page from tracking records returned by
 * HomePageContentTracking.GetContentDataForCLM. Analysis must run first: it maps tracked key
 * messages, slides and new presentations to the presentations that contain them and keeps each
 * match as a clmPlaceHolder in _stored. GetData then keeps only holders whose presentation is
 * available, has an allowed status and is in its date range. It groups them by presentation id,
 * keeps at most two holders per presentation and turns each into an HPDataAlertItem. Lookups
 * either read "documents" records and join them through ActiveBinderNodes, or query
 * clm_presentation_slide__v and key_message__v, depending on whether the document model is
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.ViewModel.CLM;

namespace SeltaVo.ViewModel.HomePage {
    /// <summary>
    /// This is class retrieves and analysis the data from file based on the below rules
    /// 1. Key message: we will return new presentation if the downloaded presentation has a new version for past x days
    /// 2. Key message: we will return new presentation didn't have key message if new version is none-exist within the x days range and slide is new for past x days
    /// 3. New presentation: we will return presentation with 0 key message if the presentation is new for past x days (big file approach)
    /// </summary>

    class RetrieveTrackingCLMData {

        /// <summary>
        /// View model given to the constructor; when it is null, Analysis skips all matching.
        /// </summary>
        private VMCLM _vmclm;
        /// <summary>
        /// Tracking records from the last Analysis call; GetData does not read them directly.
        /// </summary>
        private List<HPTrackingCLM> _rawData;
        /// <summary>
        /// Holders gathered by Analysis; the three Analysis steps append to it and nothing clears
        /// it, so each Analysis call adds to the holders already there.
        /// </summary>
        private List<clmPlaceHolder> _stored;
        /// <summary>
        /// Moment Analysis ran; FilterPresentations compares presentation start and end dates
        /// against its date part.
        /// </summary>
        private DateTime _today;
        /// <summary>
        /// Cutoff moment, thresholdDays before _today; only its date part is used by
        /// IsWithInThershold.
        /// </summary>
        private DateTime _thresholdDays;

        public bool IsNeedToUpdateTrackingFile { get; private set; }

        /// <summary>
        /// Starts with empty lists; GetData returns an empty list until Analysis has added holders.
        /// </summary>
        public RetrieveTrackingCLMData (VMCLM vmclm) {
            IsNeedToUpdateTrackingFile = false;
            _rawData = new List<HPTrackingCLM>();
            _stored = new List<clmPlaceHolder>();
            _vmclm = vmclm;
        }

        /// <summary>
        /// Fills _stored from the tracking data; thresholdDays is how many days back a creation or
        /// modification date may fall and still count.
        /// </summary>
        public void Analysis (int thresholdDays) {
            _rawData = HomePageContentTracking.GetContentDataForCLM();
            // With no tracking records, _today and the cutoff are left unset, but _stored stays
            // empty, so GetData returns early and never reads them.
            if (_rawData.Count == 0) {
                return;
            }

            _today = DateTime.Now;
            // With thresholdDays 7, the cutoff is seven days before now; since comparisons drop
            // the time, anything dated on that day or later passes.
            _thresholdDays = _today.AddDays(-thresholdDays);

            // Order matters only for the order of holders in _stored; each step reads _rawData on
            // its own.
            if (_vmclm is null == false) {
                AnalysisKeyMessages();
                AnalysisSlides();
                AnalysisPresentation();
            }
        }

        /// <summary>
        /// For each presentation, returns up to two items: one from its newest new-presentation
        /// record, and one for content changed in a later version.
        /// </summary>
        public List<HPDataAlertItem> GetData () {
            List<HPDataAlertItem> ret = new List<HPDataAlertItem>();
            // Without this early return, FilterPresentations would still run, but on nothing.
            if (_stored.Count == 0) {
                return ret;
            }

            var workingData = new List<clmPlaceHolder>();
            //                        group by presId
            var groups = FilterPresentations(_stored, _vmclm).GroupBy(x => x.PresId);
            foreach (var group in groups) {
                List<clmPlaceHolder> presWithDiffVersions = group.ToList();
                // Stays -1 when the presentation is not new, so any content version above -1,
                // which is any version, counts as an update.
                int versionNumber = -1;
                // Example: a new presentation at version 5 with key messages tracked at versions 5
                // and 7 gives a holder for version 5 here and a holder for version 7 on the next
                // call.
                clmPlaceHolder pres = GetNewPresentationAndGatherInfoOnTheVersion(presWithDiffVersions);
                if (pres is null == false) {
                    //get a pres with its version
                    versionNumber = pres.Version;
                    workingData.Add(pres);
                }


                // Holders it returns have IsNew set to false, so the item shows as an update
                // rather than as new.
                clmPlaceHolder presWithDiff = GetMostUpdatedPresentationAndGatherInfoOnTheVersion(presWithDiffVersions, versionNumber);
                if (presWithDiff is null == false) {
                    //get a pres with its version
                    workingData.Add(presWithDiff);
                }
            }


            // Holders are changed in place by the two pickers above, so these are objects from
            // _stored with updated key message lists.
            foreach (var holder in workingData) {
                // key message info is purely for displaying in the home page
                List<string> keyMsgNames = FromKeyMsgIdsToKeyMsgNames(holder);
                HPDataAlertItem item = HPDataAlertItem.ToHPAlertItem(holder.Presentation, keyMsgNames, holder.IsNew, holder.DownloadedDT);
                ret.Add(item);
            }

            return ret;
        }

        private bool IsDocumentModelEnabled () {
            return ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
        }

        /// <summary>
        /// Turns the ids gathered on a holder into display names; an empty list means no names are
        /// shown.
        /// </summary>
        private List<string> FromKeyMsgIdsToKeyMsgNames (clmPlaceHolder holder) {
            List<string> ret = new List<string>();
            // Holders from AnalysisPresentation start with an empty id list and stay empty unless
            // GetNewPresentationAndGatherInfoOnTheVersion fills it.
            if (holder.Presentation is null || holder.ListOfKeyMessageId.Count == 0) {
                return ret;
            }

            // Names come from the presentation's own key messages, matched on KeyMessageId; ids
            // with no match add nothing.
            if (holder.IsValidPresentation) {
                List<string> keyMsgNames = holder.Presentation.KeyMessages.Where(x => holder.ListOfKeyMessageId.Contains(x.KeyMessageId)).Select(y => y.Name).ToList();
                ret.AddRange(keyMsgNames);
            } else {
                // Without a usable presentation, names are read from the local store, from
                // "documents" or from key_message__v by id.
                if (IsDocumentModelEnabled()) {
                    var ids = holder.ListOfKeyMessageId;
                    IEnumerable<MDocument> objects = DataServiceUtils.GetObjectsByQuery("documents", new HashSet<string> { "id", "name__v" },
                        "IsDeleted = 'false' AND id IN " + ids.ToCommaSeperated()).Cast<MDocument>();
                    ret.AddRange(objects.Select(x => x.name__v));
                } else {
                    string whereClause = $"IsDeleted = 'false' AND (id in {holder.ListOfKeyMessageId.ToCommaSeperated()})";
                    HashSet<string> fields = new HashSet<string> { "id", "name__v" };
                    IEnumerable<MKeyMessage> objects = DataServiceUtils.GetObjectsByQuery("key_message__v", fields, whereClause).Cast<MKeyMessage>();
                    ret.AddRange(objects.Select(x => x.name__v));
                }
            }

            return ret;
        }


        /// <summary>
        /// Picks, from the holders of one presentation, the newest new-presentation record and the
        /// content records that share its version.
        /// </summary>
        private clmPlaceHolder GetNewPresentationAndGatherInfoOnTheVersion (List<clmPlaceHolder> presWithDiffVersions) {
            if (presWithDiffVersions is null || presWithDiffVersions.Count == 0) {
                return null;
            }

            //Pres has the highest version num and new with any version
            List<clmPlaceHolder> presNew = presWithDiffVersions.Where(x => x.ObjType == HPTrackingCLM.ObjPresentation && x.IsNew).ToList();
            if (presNew.Count == 0) {
                return null;
            }

            // With several new versions, the highest version wins.
            var presentation = presNew.OrderByDescending(x => x.Version).First();

            // Any record that is not a presentation record counts here, whether it came from a
            // slide or a key message.
            List<clmPlaceHolder> presentationKeyMsgs = presWithDiffVersions.Where(x => x.Version == presentation.Version && x.ObjType != HPTrackingCLM.ObjPresentation).ToList();
            // The fallback below ignores version, so ids may be drawn from several versions.
            if (presentationKeyMsgs.Count == 0) {
                //in the event of no info on the key message , we need to return it if it has 0 key Message
                //check if there is anything besides slides and presentation on the version
                presentationKeyMsgs = presWithDiffVersions.Where(x => x.ObjType != HPTrackingCLM.ObjPresentation).ToList();
            }

            // With no content records at all, every key message of the presentation is listed;
            // with no LogicalPresentation the list is empty.
            if (presentationKeyMsgs.Count == 0) {
                presentation.ListOfKeyMessageId = presentation.Presentation?.KeyMessages.Select(km => km.KeyMessageId).Distinct().ToList() ?? new List<string>();
                return presentation;
            }

            // The first content record stands in for the presentation; its Version and IsNew go
            // into the alert, and GetData uses that Version as the cutoff.
            clmPlaceHolder holder = presentationKeyMsgs[0];
            holder.ListOfKeyMessageId = presentationKeyMsgs.Select(x => x.KeyMsgId).Distinct().ToList();
            return holder;
        }

        /// <summary>
        /// Returns the content holder with the highest version strictly above versionNumber,
        /// carrying the distinct key message ids of that version.
        /// </summary>
        private clmPlaceHolder GetMostUpdatedPresentationAndGatherInfoOnTheVersion (List<clmPlaceHolder> presWithDiffVersions, int versionNumber) {
            if (presWithDiffVersions is null || presWithDiffVersions.Count == 0) {
                return null;
            }

            //Pres not new with highest version num say 23 and a collection of related key messages that was updated on that version which is 23
            List<clmPlaceHolder> presDiffVersion = presWithDiffVersions.Where(x => x.ObjType != HPTrackingCLM.ObjPresentation && x.Version > versionNumber).ToList();
            if (presDiffVersion.Count == 0) {
                return null;
            }
            // Example: content records at versions 6, 8 and 8 with versionNumber 5 give a holder
            // for version 8 listing both version 8 ids.
            clmPlaceHolder latest = presDiffVersion.OrderByDescending(x => x.Version).First();
            var listOfKeyMsg = presDiffVersion.Where(x => x.Version == latest.Version).ToList();
            latest.ListOfKeyMessageId = listOfKeyMsg.Select(x => x.KeyMsgId).Distinct().ToList();
            // Marks the item as an update; this changes the holder in _stored too.
            latest.IsNew = false;
            return latest;
        }

        /// <summary>
        /// Maps each tracked key message to the presentations that hold it and stores one holder
        /// per match.
        /// </summary>
        private void AnalysisKeyMessages () {
            var trackingInfo = _rawData.Where(x => x.ObjType == HPTrackingCLM.ObjKeyMsg && !String.IsNullOrEmpty(x.ObjId)).ToList();

            if (trackingInfo.Count == 0) {
                return;
            }

            // The ids are put into IN clauses as one comma-separated list.
            var kmIds = trackingInfo.Select(x => x.ObjId).ToList();
            if (IsDocumentModelEnabled()) {
                var ids = kmIds.ToCommaSeperated();
                IEnumerable<MDocument> objects = DataServiceUtils.GetObjectsByQuery("documents",
                    new HashSet<string> { "id", "document_creation_date__v", "version_modified_date__v" },
                    "IsDeleted = 'false' AND id IN " + ids).Cast<MDocument>();

                // ToDictionary throws if the query returns the same id twice, so ids must be
                // unique.
                var documentsById = objects.ToDictionary(x => x.id);

                // Resolve key messages to presentations via ActiveBinderNodes
                var docIdsByKeyMsg = GetResolvedNodesForSlideIds(kmIds)
                    .GroupBy(r => r.slide_id)
                    .ToDictionary(g => g.Key, g => g.ToList());

                // A record is skipped when its document is missing, its date is before the cutoff,
                // or no presentation links to it.
                foreach (var item in trackingInfo) {
                    if (!documentsById.TryGetValue(item.ObjId, out MDocument doc)) {
                        continue;
                    }
                    if (!IsWithInThershold(doc, item.IsNew, _thresholdDays)) {
                        continue;
                    }
                    if (!docIdsByKeyMsg.TryGetValue(item.ObjId, out List<ResolvedSlideNode> nodes)) {
                        continue;
                    }

                    foreach (var node in nodes) {
                        // In this mode both slide id and key message id are the tracked document
                        // id.
                        var holder = new clmPlaceHolder(node.pres_id, item.ObjId, item.ObjId, item.ObjType, item.IsNew, item.Version, item.DownloadedDT);
                        _stored.Add(holder);
                    }
                }
            } else {
                // Finds slides that belong to some presentation and use one of the tracked key
                // messages.
                string whereClause = $"IsDeleted = 'false' AND (clm_presentation__v != '' AND clm_presentation__v is not null) AND (key_message__v in {kmIds.ToCommaSeperated()})";
                HashSet<string> fields = new HashSet<string> { "id", "clm_presentation__v", "key_message__v", "created_date__v", "modified_date__v" };
                List<MCLMPresentationSlide> slides = DataServiceUtils.GetObjectsByQuery("clm_presentation_slide__v", fields, whereClause).Cast<MCLMPresentationSlide>().ToList();

                whereClause = $"IsDeleted = 'false' AND (id in {kmIds.ToCommaSeperated()})";
                fields = new HashSet<string> { "id", "created_date__v", "modified_date__v" };
                List<MKeyMessage> keyMessages = DataServiceUtils.GetObjectsByQuery("key_message__v", fields, whereClause).Cast<MKeyMessage>().ToList();

                foreach (var km in trackingInfo) {
                    // A key message used on several slides yields one holder per slide, and so one
                    // per presentation.
                    List<MCLMPresentationSlide> pSlides = slides.Where(x => x.key_message__v == km.ObjId).ToList();
                    if (pSlides.Count == 0) { continue; }

                    foreach (var slide in pSlides) {
                        // The date check uses the key message's dates, not the slide's.
                        MKeyMessage ms = keyMessages.FirstOrDefault(x => x.id == slide.key_message__v);
                        if (ms is null) { continue; }
                        if (!IsWithInThershold(ms, km.IsNew, _thresholdDays)) { continue; }
                        // Slide id and key message id come from the slide, so later grouping and
                        // name lookup use key_message__v.
                        var placeHolder = new clmPlaceHolder(slide.clm_presentation__v, slide.id, slide.key_message__v, km.ObjType, km.IsNew, km.Version, km.DownloadedDT);
                        _stored.Add(placeHolder);
                    }
                }
            }
        }

        /// <summary>
        /// Same as AnalysisKeyMessages, but the tracked ids are slide ids and dates are checked on
        /// the slide itself.
        /// </summary>
        private void AnalysisSlides () {
            var trackingInfo = _rawData.Where(x => x.ObjType == HPTrackingCLM.ObjSlide && !String.IsNullOrEmpty(x.ObjId)).ToList();

            if (trackingInfo.Count == 0) {
                return;
            }

            // The lookups go through IN clauses built from this id list.
            var slideIds = trackingInfo.Select(x => x.ObjId).ToList();
            if (IsDocumentModelEnabled()) {
                var ids = slideIds.ToCommaSeperated();
                IEnumerable<MDocument> objects = DataServiceUtils.GetObjectsByQuery("documents",
                    new HashSet<string> { "id", "document_creation_date__v", "version_modified_date__v" },
                    "IsDeleted = 'false' AND id IN " + ids).Cast<MDocument>();

                // As above, ToDictionary throws on repeated ids.
                var documentsById = objects.ToDictionary(x => x.id);

                // Resolve slides to presentations via ActiveBinderNodes
                var docIdsBySlide = GetResolvedNodesForSlideIds(slideIds)
                    .GroupBy(r => r.slide_id)
                    .ToDictionary(g => g.Key, g => g.ToList());

                // A record is kept only if its document is found, dated after the cutoff and
                // linked to a presentation.
                foreach (var item in trackingInfo) {
                    if (!documentsById.TryGetValue(item.ObjId, out MDocument doc)) {
                        continue;
                    }
                    if (!IsWithInThershold(doc, item.IsNew, _thresholdDays)) {
                        continue;
                    }
                    if (!docIdsBySlide.TryGetValue(item.ObjId, out List<ResolvedSlideNode> nodes)) {
                        continue;
                    }

                    foreach (var node in nodes) {
                        // One holder per linking presentation; a slide shared by two presentations
                        // gives two holders.
                        var holder = new clmPlaceHolder(node.pres_id, item.ObjId, item.ObjId, item.ObjType, item.IsNew, item.Version, item.DownloadedDT);
                        _stored.Add(holder);
                    }
                }
            } else {
                // Only slides linked to both a presentation and a key message are read.
                string whereClause = "IsDeleted = 'false'"
                    + " AND (clm_presentation__v != '' AND clm_presentation__v is not null)"
                    + " AND (key_message__v != '' AND key_message__v is not null)"
                    + " AND (id in " + slideIds.ToCommaSeperated() + ")";

                HashSet<string> fields = new HashSet<string> { "id", "clm_presentation__v", "key_message__v", "created_date__v", "modified_date__v" };
                List<MCLMPresentationSlide> slides = DataServiceUtils.GetObjectsByQuery("clm_presentation_slide__v", fields, whereClause).Cast<MCLMPresentationSlide>().ToList();

                foreach (var item in trackingInfo) {
                    // A slide id tracked twice yields two sets of holders, and the Distinct calls
                    // later remove the repeated ids.
                    var filterSlides = slides.Where(x => x.id == item.ObjId).ToList();

                    if (filterSlides.Count == 0) {
                        continue;
                    }

                    foreach (var slide in filterSlides) {
                        if (!IsWithInThershold(slide, item.IsNew, _thresholdDays)) {
                            continue;
                        }

                        // The key message id comes from the slide, so grouping and naming use the
                        // slide's key message.
                        var holder = new clmPlaceHolder(slide.clm_presentation__v, slide.id, slide.key_message__v, item.ObjType, item.IsNew, item.Version, item.DownloadedDT);
                        _stored.Add(holder);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a holder with presentation id only for every tracking record that marks a
        /// presentation as new.
        /// </summary>
        private void AnalysisPresentation () {
            // No date check applies here; the new flag in the tracking record alone decides.
            var trackingInfo = _rawData.Where(x => x.ObjType == HPTrackingCLM.ObjPresentation && !String.IsNullOrEmpty(x.ObjId) && x.IsNew).ToList();
            foreach (var item in trackingInfo) {
                // Empty slide and key message ids make IsNewPresentation true for these holders.
                var holder = new clmPlaceHolder(item.ObjId, String.Empty, String.Empty, item.ObjType, item.IsNew, item.Version, item.DownloadedDT);
                _stored.Add(holder);
            }
        }

        /// <summary>
        /// Filters a collection of presentation info to include only those
        /// that should be displayed on the CLM home page
        /// </summary>
        private List<clmPlaceHolder> FilterPresentations (List<clmPlaceHolder> inputList, VMCLM vmclm) {
            // Keeps the original order; holders that fail a check are dropped, not changed, except
            // for the flag set below.
            List<clmPlaceHolder> outputList = new List<clmPlaceHolder>();
            foreach (var pres in inputList) {
                // The presentation is fetched once per holder, so a presentation with many holders
                // is fetched many times.
                LogicalPresentation logicalPres = ServiceLocator.Current.GetInstance<ICustomPresentationService>().GetPresentation(pres.PresId);

                // The flag is set only here; such holders never reach the output.
                if (logicalPres is null) {
                    //Presentation is not accessible by the current user and it is not updated with new access control updates
                    pres.IsValidPresentation = false;
                    continue;
                }

                //Added approved and staged status check
                if (String.IsNullOrEmpty(logicalPres.Status) || logicalPres.Status == "approved__v" || logicalPres.Status == "staged__v") {
                    // Example: a start date tomorrow or an end date yesterday takes a presentation
                    // out of range; a start or end of today stays in.
                    var isNotInDateRangeForFutureDate = logicalPres.StartDate.HasValue && (logicalPres.StartDate.Value.Date > _today.Date);
                    var isNotInDateRangeForPastDate = logicalPres.EndDate.HasValue && (logicalPres.EndDate.Value.Date < _today.Date);

                    //special rule for training, overriding the date check
                    //i.e. we don't need to check start date for training but we do need to check end date
                    if (logicalPres.IsTraining) {
                        // Training presentations past their end date are dropped; otherwise a
                        // future start date is allowed.
                        if (!isNotInDateRangeForPastDate) { //is training
                            //don't miss this! overriding isNotInDateRangeForFutureDate
                            isNotInDateRangeForFutureDate = false;
                        } else {
                            //don't add
                            continue;
                        }
                    }//end training check

                    // A presentation with neither date is always kept.
                    if (isNotInDateRangeForFutureDate || isNotInDateRangeForPastDate) {
                        //pass
                    } else {
                        // Every holder kept here has its Presentation set, which
                        // FromKeyMsgIdsToKeyMsgNames and ToHPAlertItem read.
                        pres.Presentation = logicalPres;
                        outputList.Add(pres);
                    }
                }
            }
            return outputList;
        }

        /// <summary>
        /// Tells if the creation date (new items) or modification date (updated items) of the given SObject is on or later than a threshold date
        /// </summary>
        private bool IsWithInThershold (SObject sobj, bool isNew, DateTime dt) {
            // Document dates are used only when the object is an MDocument and the document model
            // is enabled; any other case falls through to the generic dates below.
            if (IsDocumentModelEnabled()) {
                if (sobj is MDocument doc) {
                    if (isNew) {
                        // A missing creation date counts as within the range.
                        return !doc.document_creation_date__v.HasValue || doc.document_creation_date__v.Value.Date >= dt.Date;
                    } else {
                        return !doc.version_modified_date__v.HasValue || doc.version_modified_date__v.Value.Date >= dt.Date;
                    }
                }
            }

            // New items are judged by creation date, which has no missing case here.
            if (isNew) {
                return sobj.created_date__v.Date >= dt.Date;
            }

            // Updated items with no modification date pass. Example: cutoff seven days back,
            // modified eight days back fails, modified seven days back passes.
            return !sobj.modified_date__v.HasValue || sobj.modified_date__v.Value.Date >= dt.Date;
        }

        /// <summary>
        /// Returns one row per link between a given document and an active presentation that holds
        /// it as a binder node.
        /// </summary>
        private IEnumerable<ResolvedSlideNode> GetResolvedNodesForSlideIds(List<string> slideIds) {
            if (slideIds.Count == 0) {
                return Enumerable.Empty<ResolvedSlideNode>();
            }

            var dbService = ServiceLocator.Current.GetInstance<IDataBaseService>();
            // Without either table no links can be resolved, and callers then add no holders.
            if (!dbService.DoesTableExist(dbService.MainDbConn, "ActiveDocuments") ||
                !dbService.DoesTableExist(dbService.MainDbConn, "ActiveBinderNodes")) {
                return Enumerable.Empty<ResolvedSlideNode>();
            }

            // Links must match the presentation's major and minor version. An approved
            // presentation counts only through approved slides, and ids that are not slide__v
            // documents return no rows.
            return dbService.Query<ResolvedSlideNode>(dbService.MainDbConn, $@"
                SELECT
                    bn.id AS binder_node_id,
                    pres.id AS pres_id,
                    slide.id AS slide_id
                FROM documents slide
                INNER JOIN ActiveBinderNodes bn
                    ON bn.content_id__sys = slide.document_id
                INNER JOIN documents pres
                    ON pres.document_id = bn.parent_binder_id__sys
                    AND CAST(pres.major_version_number__v AS INTEGER) = bn.parent_binder_major_version__sys
                    AND CAST(pres.minor_version_number__v AS INTEGER) = bn.parent_binder_minor_version__sys
                    AND pres.type__v = 'presentation__v'
                    AND pres.IsDeleted = 'false'
                    AND pres.id IN (SELECT id FROM ActiveDocuments)
                WHERE slide.id IN {slideIds.ToCommaSeperated()}
                  AND slide.type__v = 'slide__v'
                  AND slide.IsDeleted = 'false'
                  AND bn.IsDeleted = 'false'
                  AND (pres.status__v != 'approved__v'
                       OR slide.status__v = 'approved__v')");
        }

        /// <summary>
        /// Property names match the column aliases of the query in GetResolvedNodesForSlideIds.
        /// </summary>
        private class ResolvedSlideNode {
            public string binder_node_id { get; set; }
            public string pres_id { get; set; }
            public string slide_id { get; set; }
        }

        /// <summary>
        /// One tracked item tied to one presentation; GetData groups these by PresId and later
        /// fills Presentation, ListOfKeyMessageId and IsNew in place.
        /// </summary>
        private class clmPlaceHolder {
            public string PresId { get; set; }
            public string SlideId { get; set; }
            public string KeyMsgId { get; set; }
            public string ObjType { get; set; }
            public bool IsNew { get; set; }
            public int Version { get; set; }
            public DateTime DownloadedDT { get; set; }
            public LogicalPresentation Presentation { get; set; }
            public List<string> ListOfKeyMessageId { get; set; }
            public bool IsValidPresentation { get; set; }
            /// <summary>
            /// Builds a presentation-only holder that is always marked new.
            /// </summary>
            public clmPlaceHolder (String predId, int version, DateTime dt) {
                this.PresId = predId ?? String.Empty;
                this.SlideId = String.Empty;
                this.KeyMsgId = String.Empty;
                this.IsNew = true;
                this.Version = version;
                this.ObjType = HPTrackingCLM.ObjPresentation;
                this.DownloadedDT = dt;
                this.ListOfKeyMessageId = new List<string>();
                this.IsValidPresentation = true;
            }

            /// <summary>
            /// Null strings become empty strings, so later comparisons and IsNullOrEmpty checks
            /// never see null.
            /// </summary>
            public clmPlaceHolder (String predId, String slideId, String keyMsgId, String objType, bool isNew, int version, DateTime dt) {
                this.PresId = predId ?? String.Empty;
                this.SlideId = slideId ?? String.Empty;
                this.KeyMsgId = keyMsgId ?? String.Empty;
                this.ObjType = objType ?? String.Empty;
                this.IsNew = isNew;
                this.Version = version;
                this.DownloadedDT = dt;
                this.ListOfKeyMessageId = new List<string>();
                this.IsValidPresentation = true;
            }

            /// <summary>
            /// True only for new holders that carry a presentation id but no slide or key message
            /// id, as AnalysisPresentation creates them.
            /// </summary>
            public bool IsNewPresentation {
                get {
                    return this.IsNew && !String.IsNullOrEmpty(this.PresId) && String.IsNullOrEmpty(this.SlideId) && String.IsNullOrEmpty(this.KeyMsgId);
                }
            }

            /// <summary>
            /// Pipe-separated ids, new flag and version, for example "|p1|||True|3|" for a new
            /// presentation.
            /// </summary>
            public override string ToString () {
                return String.Format("|{0}|{1}|{2}|{3}|{4}|",
                    this.PresId, this.SlideId, this.KeyMsgId, this.IsNew, this.Version);
            }
        }

    }

}
