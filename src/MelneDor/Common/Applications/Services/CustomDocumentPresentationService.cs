/*
 * Builds presentations from the local SQLite store and saves or expires user-built ones.
 * GetPresentations loads every visible presentation with a few bulk queries, while GetPresentation
 * loads one presentation with targeted queries. Both choose a version for each slide through
 * ResolveVersion, clone shared rows before filling display-only backing fields, and end by caching
 * the current user's role for each presentation. SaveDocumentPresentation gives the presentation
 * new ids and a version, then writes the document and its binder nodes in one transaction and
 * mirrors them into ActiveDocuments and ActiveBinderNodes. The _presRoles cache is shared by the
 * read paths and the permission checks, sits behind a reader-writer lock, and is emptied by
 * ClearCache along with the cached feature flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BitFaster.Caching;
using BitFaster.Caching.Lru;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.Win32;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.FieldResolver;
using Tortenex.CrmDesktop.Common.Providers.MetadataProvider;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Wrappers;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// One instance serves both interfaces, so the role cache and the feature-flag cache are shared
    /// by every caller that holds either interface.
    /// </summary>
    public class CustomDocumentPresentationService : ICustomDocumentPresentationService, ICustomPresentationServiceInner
    {
        private IDataBaseService _databaseService;
        private readonly IClmConfigService _clmConfigService;
        private readonly IDbConnectionProvider _connectionProvider;
        private IMetadataProvider _metadata;
        private IDataBaseUtils _databaseUtils;
        private ILogWrapper _logger;

        /// <summary>
        /// Maps a presentation Id to the role name read from doc_role__sys for the current user.
        /// CachePresentationRoles and GetPresentationCurrentUserRole write to it, TryGetCachedRole
        /// reads it and ClearCache empties it. Entries stay until ClearCache runs.
        /// </summary>
        private Dictionary<string, string> _presRoles = new Dictionary<string, string>();
        /// <summary>
        /// Guards _presRoles. Every access in this class enters the lock inside a try block and
        /// exits it in the matching finally.
        /// </summary>
        private ReaderWriterLockSlim _presRolesLock = new ReaderWriterLockSlim();

        // Ex: Transaction objects are excluded from mobile_id checks for a CLM object AutoDetect fix
        private string[] _objectsExcludedFromMobileIdCheck = { "binder_node__sys" };

        /// <summary>
        /// Columns handed to the documents data service as SelectFields when a presentation
        /// document is saved. status__v is also added to ReadOnlyFieldsToSave at save time so the
        /// status set by PrepareBinderForSave is written.
        /// </summary>
        private static readonly HashSet<string> _presSaveFields = new(){
            "name__v",
            "binder__v",
            "type__v",
            "presentation_type__v",
            "ownerid__v",
            "title__v",
            "language__v",
            "status__v",
            "document_id",
            "detail_product__v",
            "keyword__v",
            "external_display_name__v",
            "allow_remote_clm__v",
            "mobile_id__v",
            "major_version_number__v",
            "minor_version_number__v",
            "lifecycle__v",
            "unversioned_mobile_id__v"
        };
        /// <summary>
        /// Binder node columns handed to the binder_node__sys data service on save. They are
        /// exactly the parent and content keys plus the order that the save loop fills in.
        /// </summary>
        private static readonly HashSet<string> _slideSaveFields = new(){
            "parent_binder_id__sys",
            "parent_binder_major_version__sys",
            "parent_binder_minor_version__sys",
            "content_id__sys",
            "content_major_version__sys",
            "content_minor_version__sys",
            "order__sys"
        };

        /// <summary>
        /// Chooses how PrepareBinderForSave assigns ids and status, whether
        /// IncrementPresentationVersion resets the version, and which save steps run. Delete
        /// expires the presentation row rather than removing it.
        /// </summary>
        private enum CustomBinderSaveType
        {
            New,
            Update,
            Delete
        }
        /// <summary>
        /// Only the role name owner__v maps to Owner. Any other role, and a missing role, is
        /// treated as Viewer.
        /// </summary>
        private enum PresentationUserRole
        {
            Viewer,
            Owner
        }
        public CustomDocumentPresentationService(IDataBaseService databaseService,
            IClmConfigService clmConfigService,
            IDbConnectionProvider connectionProvider,
            IMetadataProvider metadata,
            IDataBaseUtils databaseUtils,
            ILogWrapper logger)
        {
            _databaseService = databaseService;
            _clmConfigService = clmConfigService;
            _connectionProvider = connectionProvider;
            _metadata = metadata;
            _databaseUtils = databaseUtils;
            _logger = logger;
        }

        /// <summary>
        /// Builds a quoted SQL string literal for the hand-built queries in this class by doubling
        /// embedded single quotes. A null value becomes an empty literal. Example: O'Neil becomes
        /// 'O''Neil'.
        /// </summary>
        private static string SqlLiteral(string? value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Picks the highest major version, then the highest minor version. When isApproved is true
        /// only approved__v candidates count, so the result is null if none is approved. An empty
        /// list also gives null. Example: candidates 2.0 draft, 1.2 approved and 1.1 approved give
        /// 1.2 when isApproved is true and 2.0 when it is false.
        /// </summary>
        private MDocument ResolveVersion(List<MDocument> candidates, bool isApproved)
        {
            if (isApproved)
                return candidates.Where(d => d.status__v == "approved__v")
                    .OrderByDescending(d => d.MajorVersion)
                    .ThenByDescending(d => d.MinorVersion)
                    .FirstOrDefault();
            else
                return candidates.OrderByDescending(d => d.MajorVersion)
                    .ThenByDescending(d => d.MinorVersion)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Returns an empty list when either access table is missing. A presentation is kept only
        /// if every one of its slides resolves, and every related sub-presentation or shared
        /// resource id it names is present.
        /// </summary>
        public List<LogicalPresentation> GetPresentations()
        {
            var presentations = new List<LogicalPresentation>();

            if (!_databaseService.DoesTableExist(_databaseService.MainDbConn, "ActiveDocuments") ||
                !_databaseService.DoesTableExist(_databaseService.MainDbConn, "ActiveBinderNodes"))
                return presentations;

            // One query for documents, one for binder nodes
            // Include both documents the calling user has access to (in ActiveDocuments)
            // and documents they are a shared_user__sys on (by mobile_id__v).
            string docWhere =
                $"(id IN (SELECT id FROM ActiveDocuments) OR mobile_id__v IN (SELECT mobile_id__v FROM ActiveDocuments)) " +
                $"AND type__v IN ('slide__v', " +
                                $"'presentation__v', " +
                                $"'shared_resource__v')";
            // Every version of every slide, presentation and shared resource the user can see,
            // fetched in one query. The groupings below put all versions of one document_id
            // together so ResolveVersion can choose among them.
            var allDocs = DataServiceUtils.GetObjectsByQuery("documents", docWhere).Cast<MDocument>().ToList();
            var presentationsCandidates = allDocs.Where(d => d.type__v == "presentation__v").ToList();
            var slidesByDocId = allDocs.Where(d => d.type__v == "slide__v")
                .GroupBy(d => d.document_id)
                .ToDictionary(g => g.Key, g => g.ToList());
            // Covers all three document types, because sub-presentation and shared-resource
            // targets are looked up here by document id.
            var docsByDocId = allDocs.GroupBy(d => d.document_id).ToDictionary(g => g.Key, g => g.ToList());

            // Binder nodes are grouped by the full parent key (id, major, minor), so each
            // presentation version gets its own slide list, sorted by order__sys.
            var allBndrNodes = DataServiceUtils.GetObjectsByQuery("binder_node__sys", "id IN (SELECT id FROM ActiveBinderNodes)").Cast<MBinderNode>().ToList();
            // Keep all versions of the same binder node 
            var nodesByParent = allBndrNodes.GroupBy(bn => (bn.parent_binder_id__sys, bn.parent_binder_major_version__sys, bn.parent_binder_minor_version__sys))
                .ToDictionary(g => g.Key, g => g.OrderBy(bn => bn.order__sys).ToList());

            // 3 queries for support references
            var websitesByUrl = new Dictionary<string, string>();
            // Keyed by website id even though the name says URL. The lookup below uses a
            // document's url__v as that key and stores the website's url__v.
            if (_databaseService.DoesTableExist(_databaseService.MainDbConn, "website__v"))
            {
                foreach (MWebsite w in _databaseService.Query<MWebsite>(_databaseService.MainDbConn, "SELECT * FROM website__v"))
                if (w.url__v.IsSomething()) websitesByUrl[w.id] = w.url__v;
            }
            // Maps keyword id to keyword name. Keyword fields on documents hold
            // semicolon-separated ids that are translated through this map.
            var keywordsById = new Dictionary<string, string>();
            if (_databaseService.DoesTableExist(_databaseService.MainDbConn, "keyword__v"))
            {
                foreach (MKeyword k in _databaseService.Query<MKeyword>(_databaseService.MainDbConn, "SELECT * FROM keyword__v"))
                    if (k.name__v.IsSomething()) keywordsById[k.id] = k.name__v;
            }
            var subpresentationById = new Dictionary<string, string>();
            var sharedResourceById = new Dictionary<string, string>();
            // Both maps go from source document id to target document id. If one source has
            // several rows of the same type, the last row read wins.
            if (_databaseService.DoesTableExist(_databaseService.MainDbConn, "relationships"))
            {
                foreach (MRelationship relationship in _databaseService.Query<MRelationship>(_databaseService.MainDbConn,
                    "SELECT * FROM relationships WHERE relationship_type__v IN ('related_sub_presentation__v', 'related_shared_resource__v')"))
                {
                    if (relationship.relationship_type__v == "related_sub_presentation__v")
                        subpresentationById[relationship.source_doc_id__v] = relationship.target_doc_id__v;
                    else if (relationship.relationship_type__v == "related_shared_resource__v")
                        sharedResourceById[relationship.source_doc_id__v] = relationship.target_doc_id__v;
                }
            }

            // When the login user has this flag set, sub-presentations and shared resources take
            // the newest version of any status instead of requiring approved__v.
            bool allowRemoteCLM = MUser.LoginUser.enable_clm_testing_features__v;

            foreach (var presentation in presentationsCandidates)
            {
                // Nodes are looked up first under the presentation's mobile id, which is how this
                // class saves custom presentations, and then under its document_id. A presentation
                // with nodes under neither key is skipped entirely.
                if (!nodesByParent.TryGetValue((presentation.mobile_id__v, presentation.MajorVersion, presentation.MinorVersion), out var presentationSlideNodes) &&
                    !nodesByParent.TryGetValue((presentation.document_id, presentation.MajorVersion, presentation.MinorVersion), out presentationSlideNodes))
                    continue;

                // An approved presentation may only show approved slide versions. Otherwise the
                // newest version of any status is shown.
                var isApproved =  presentation.status__v == "approved__v";

                // Translates keyword ids into names. Unknown ids are dropped, and the field is
                // left unchanged when nothing resolves. Example: "k1; k2;;k9", with k1→Alpha,
                // k2→Beta and k9 unknown, becomes "Alpha,Beta".
                if (presentation.keyword__v.IsSomething())
                {
                    var resolved = new List<string>();
                    foreach (string token in presentation.keyword__v.Split(';', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries))
                    {
                        if (keywordsById.TryGetValue(token, out var name))
                            resolved.Add(name);
                    }
                    if (resolved.Count > 0)
                        presentation.keyword_backing_field__x = string.Join(",", resolved);
                }

                var slidesList = new List<(MBinderNode, MDocument)>();
                bool isPresentationIncomplete = false;

                // nodesByParent is already ordered by order__sys
                foreach (var presentationSlideNode in presentationSlideNodes)
                {
                    // A node with no content id, or whose content has no visible version, marks
                    // the whole presentation incomplete and stops the slide loop.
                    if (presentationSlideNode.content_id__sys.IsNothing() || !slidesByDocId.TryGetValue(presentationSlideNode.content_id__sys!, out var slideVersions))
                    {
                        isPresentationIncomplete = true;
                        break;
                    }

                    // This returns null when the presentation is approved but none of the slide's
                    // versions is, and that also drops the presentation.
                    var presentationSlide = ResolveVersion(slideVersions, isApproved);
                    if (presentationSlide == null)
                    {
                        isPresentationIncomplete = true;
                        break;
                    }

                    // Clone before setting  backing fields to avoid shared instance mutation
                    // since slidesByDocId objects are shared across multiple presentations
                    presentationSlide = presentationSlide.Clone() as MDocument;
                    
                    // The node is cloned too, so the backing fields set below land on a copy and
                    // not on the object held in nodesByParent.
                    var slide = presentationSlideNode.Clone() as MBinderNode;

                    // Slide must reference its parent presentation for SharedKeyMessageLogic
                    slide!.pres_id_backing_field__x = presentation.id;

                    if (presentationSlide.url__v.IsSomething() && websitesByUrl.TryGetValue(presentationSlide.url__v, out string? website))
                        presentationSlide.website_backing_field__x = website;

                    if (presentationSlide.keyword__v.IsSomething())
                    {
                        var resolvedKw = new List<string>();
                        foreach (string token in presentationSlide.keyword__v.Split(';', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries))
                        {
                            if (keywordsById.TryGetValue(token, out var name))
                            resolvedKw.Add(name);
                        }
                        if (resolvedKw.Count > 0) 
                            presentationSlide.keyword_backing_field__x = string.Join(",", resolvedKw);
                    }

                    // Sub-presentation and shared resource both point tto <type>__v presentations
                    if (subpresentationById.TryGetValue(presentationSlide.document_id, out string? subpresentationDocId))
                    {
                        // A missing target document marks the presentation incomplete, but the
                        // loop continues and the slide is still added. A target that exists but
                        // has no allowed version only leaves the backing field unset.
                        if(docsByDocId.TryGetValue(subpresentationDocId, out List<MDocument>? subCandidates))
                        {
                            // Allow approved__v if sharing settings visible and presentation approved
                            bool allowApproved = !allowRemoteCLM && isApproved;
                            // With the remote flag set, allowApproved is false, so the newest
                            // version of any status is taken even for an approved presentation.
                            MDocument? subpresentation = ResolveVersion(subCandidates, allowApproved);

                            if(subpresentation != null)
                                slide.subpresentation_backing_field__x = subpresentation.id;
                        }
                        else
                        {
                            isPresentationIncomplete = true;
                        }
                    }

                    // The shared-resource id is stored on the slide document, whereas the
                    // sub-presentation id is stored on the binder node.
                    if (sharedResourceById.TryGetValue(presentationSlide.document_id, out string? sharedResourceDocId))
                    {
                        if (docsByDocId.TryGetValue(sharedResourceDocId, out List<MDocument>? sharedResourceCandidates))
                        {
                            // Allow approved__v if sharing settings visible and presentation approved
                            bool allowApproved = !allowRemoteCLM && isApproved;
                            MDocument? sharedResource = ResolveVersion(sharedResourceCandidates, allowApproved);
                            
                            if (sharedResource != null)
                                presentationSlide.shared_resource_backing_field__x = sharedResource.id;
                        }
                        else
                        {
                            isPresentationIncomplete = true;
                        }
                    }
                    // The tuple order (binder node, document) is the order LogicalPresentation and
                    // the save path expect.
                    slidesList.Add((slide, presentationSlide));
                }

                // Incomplete presentations and presentations whose node list produced no slides
                // are left out.
                if (!isPresentationIncomplete && slidesList.Count != 0)
                {
                    // Presentation holds the backing object, logical material holds a ref to the Presentation it is part of
                    var logicalPresentation = new LogicalPresentation(presentation, slidesList);
                    presentations.Add(logicalPresentation);
                }
            }
            // Refreshes the role cache for every returned presentation. The list is returned
            // whether or not caching succeeds.
            CachePresentationRoles(presentations);
            return presentations;
        }

        /// <summary>
        /// Returns false when there are no presentations, when no user id is available, or when
        /// none of them is custom with a DocumentId. Otherwise it runs one doc_role__sys query and
        /// adds or overwrites entries keyed by presentation Id, and it returns true even if no rows
        /// come back. Entries are never removed here.
        /// </summary>
        private bool CachePresentationRoles(List<LogicalPresentation> presentations)
        {
            if (presentations.Count == 0)
                return false;

            // Comes from the session context through the service locator. The null-conditional
            // means a missing provider is treated like a missing user id.
            string? vaultUserId = ServiceLocator.Current.GetInstance<SessionContextProvider>()?.AuthContext.VaultUserId;
            if (string.IsNullOrWhiteSpace(vaultUserId))
                return false;
            
            // DistinctBy keeps the first presentation for each DocumentId, so when two
            // presentations share a DocumentId only the first one's Id receives the role.
            var docIdToPresId = presentations
                .Where(x => x.IsCustom && !string.IsNullOrWhiteSpace(x.DocumentId))
                .DistinctBy(x => x.DocumentId)
                .ToDictionary(x => x.DocumentId, x => x.Id);

            if (docIdToPresId.Count > 0)
            {
                // Example: document ids A and B with user U give WHERE document_id IN ('A','B')
                // AND user__sys = 'U'.
                var query = $"SELECT document_id, role_name__sys FROM doc_role__sys " +
                    $"WHERE document_id IN ({string.Join(",", docIdToPresId.Keys.Select(x => SqlLiteral(x)))}) " +
                    $"AND user__sys = {SqlLiteral(vaultUserId)}";

                // The query runs before the write lock is taken, so the lock covers only the
                // dictionary writes.
                var queryResult = _databaseService.QueryAsDict(_databaseService.MainDbConn, query);

                try
                {
                    _presRolesLock.EnterWriteLock();

                    foreach (var row in queryResult)
                    {
                        // Rows with a missing or blank document id or role, or with a document id
                        // not in the map, are skipped. When the user has several roles on one
                        // document, the last row read wins.
                        if (
                            row.TryGetValue("document_id", out var docId) &&
                            !string.IsNullOrWhiteSpace(docId) &&
                            row.TryGetValue("role_name__sys", out var r) &&
                            !string.IsNullOrWhiteSpace(r) &&
                            docIdToPresId.TryGetValue(docId, out var presId) &&
                            !string.IsNullOrWhiteSpace(presId)
                        )
                        {
                            _presRoles[presId] = r;
                        }
                    }
                }
                finally
                {
                    _presRolesLock.ExitWriteLock();
                }

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Accepts either a record id or a mobile id and returns null at the first failed step.
        /// Unlike GetPresentations, a missing sub-presentation or shared-resource target is skipped
        /// here rather than rejecting the presentation.
        /// </summary>
        public LogicalPresentation? GetPresentation(string id)
        {
            if (id.IsNothing())
                return null;

            if (!_databaseService.DoesTableExist(_databaseService.MainDbConn, "ActiveDocuments") ||
                !_databaseService.DoesTableExist(_databaseService.MainDbConn, "ActiveBinderNodes"))
                return null;

            // 1. Fetch the presentation -- verify it's visible to this user
            var docWhere = $"(id = {SqlLiteral(id)} OR mobile_id__v = {SqlLiteral(id)}) " +
                          $"AND type__v = 'presentation__v' " +
                          $"AND (id IN (SELECT id FROM ActiveDocuments) OR mobile_id__v IN (SELECT mobile_id__v FROM ActiveDocuments))";

            // If several rows match, for example one by id and another by mobile id, the first row
            // returned is used.
            var presDoc = DataServiceUtils.GetObjectsByQuery("documents", docWhere)
                .Cast<MDocument>().FirstOrDefault();

            if (presDoc == null)
                return null;

            // 2. Fetch binder nodes for this presentation version
            string nodeWhere = $"(parent_binder_id__sys = {SqlLiteral(presDoc.mobile_id__v)} " +
                              $"    OR parent_binder_id__sys = {SqlLiteral(presDoc.document_id)}) " +
                              $"AND parent_binder_major_version__sys = {presDoc.MajorVersion} " +
                              $"AND parent_binder_minor_version__sys = {presDoc.MinorVersion}";
            
            // Nodes can match through both parent id forms, so they are de-duplicated by id before
            // being ordered by order__sys.
            var nodes = _databaseService.Query<MBinderNode>(_databaseService.MainDbConn, $"SELECT * FROM ActiveBinderNodes WHERE {nodeWhere}")
                ?.DistinctBy(mb => mb.id)
                .OrderBy(bn => bn.order__sys)
                .ToList();
            if (nodes == null || nodes.Count == 0)
                return null;
            
            // 3. Collect the content ids of all slides
            var contentIds = nodes.Where(n => n.content_id__sys.IsSomething())
                                .Select(n => n.content_id__sys!)
                                .Distinct().ToList();
                                
            // If no node names any content, there is nothing to show and null is returned.
            if (contentIds.Count == 0)
                return null;

            // 4. Pre-load reference lookups
            // Relationships for sub-presentation and shared resource
            var subpresentationById = new Dictionary<string, string>();
            var sharedResourceById = new Dictionary<string, string>();
            // Relationships are limited to the slides' content ids, unlike the full-table read in
            // GetPresentations.
            if (_databaseService.DoesTableExist(_databaseService.MainDbConn, "relationships"))
            {
                foreach (MRelationship relationship in _databaseService.Query<MRelationship>(_databaseService.MainDbConn,
                     $"SELECT * FROM relationships " +
                     $"WHERE relationship_type__v IN ('related_sub_presentation__v', 'related_shared_resource__v') " +
                     $"AND source_doc_id__v IN {contentIds.ToCommaSeperated()}"))
                {
                    if (relationship.relationship_type__v == "related_sub_presentation__v")
                        subpresentationById[relationship.source_doc_id__v] = relationship.target_doc_id__v;
                    else if (relationship.relationship_type__v == "related_shared_resource__v")
                        sharedResourceById[relationship.source_doc_id__v] = relationship.target_doc_id__v;
                }
            }

            // fetch slides, sub-presentations and shared resources for the collected doc ids
            var referenceDocIds = contentIds.Concat(subpresentationById.Values).Concat(sharedResourceById.Values).Distinct().ToList();
            // One query fetches the slides together with their relationship targets. Only rows
            // whose id is in ActiveDocuments are visible here, with no mobile id fallback.
            var allDocsById = DataServiceUtils.GetObjectsByQuery("documents", $"document_id IN {referenceDocIds.ToCommaSeperated()} AND type__v IN ('slide__v', 'presentation__v', 'shared_resource__v') AND id IN (SELECT id FROM ActiveDocuments)")
                                                .Cast<MDocument>().GroupBy(d => d.document_id).ToDictionary(g => g.Key, g => g.ToList());

            // Websites
            var websitesByUrl = new Dictionary<string, string>();
            if (_databaseService.DoesTableExist(_databaseService.MainDbConn, "website__v"))
            {
                foreach (MWebsite w in _databaseService.Query<MWebsite>(_databaseService.MainDbConn, "SELECT * FROM website__v"))
                    if (w.url__v.IsSomething()) websitesByUrl[w.id] = w.url__v;
            }

            // Keywords
            var keywordsById = new Dictionary<string, string>();
            if (_databaseService.DoesTableExist(_databaseService.MainDbConn, "keyword__v"))
            {
                foreach (MKeyword k in _databaseService.Query<MKeyword>(_databaseService.MainDbConn, "SELECT * FROM keyword__v"))
                    if (k.name__v.IsSomething()) keywordsById[k.id] = k.name__v;
            }

            // 5. Assemble
            bool approvedAllowed = presDoc.status__v == "approved__v";
            // Holds (binder node, slide document) pairs in node order.
            var pairs = new List<(MBinderNode, MDocument)>();

            foreach (MBinderNode node in nodes)
            { 
                // Any node whose content cannot be found makes the whole result null.
                if (node.content_id__sys.IsNothing() || !allDocsById.TryGetValue(node.content_id__sys, out List<MDocument>? candidates))
                    return null;

                // Sub-presentations and shared resources below use the same approval rule, and
                // allowRemoteCLM is not consulted here.
                MDocument? slide = ResolveVersion(candidates, approvedAllowed);

                if (slide == null)
                    return null;

                slide = slide.Clone() as MDocument;
                MBinderNode keyMessage = node.Clone() as MBinderNode;
                keyMessage!.pres_id_backing_field__x = presDoc.id;   // supervisor uses pres_id_backing_field__x for IsBelongToPresentation

                if (slide!.url__v.IsSomething() && websitesByUrl.TryGetValue(slide.url__v, out string? website))
                    slide.website_backing_field__x = website;

                if (slide.keyword__v.IsSomething())
                {
                    var resolved = new List<string>();
                    foreach (string token in slide.keyword__v.Split(';', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries))
                    {
                        if (keywordsById.TryGetValue(token, out var name))
                            resolved.Add(name);
                    }
                    if (resolved.Count > 0) 
                        slide.keyword_backing_field__x = string.Join(",", resolved);
                }

                // Both the relationship and the target document must be found; otherwise the
                // backing field stays unset.
                if (subpresentationById.TryGetValue(slide.document_id, out string? subDocId) && allDocsById.TryGetValue(subDocId, out List<MDocument>? subCandidates))
                {
                    MDocument? subPres = ResolveVersion(subCandidates, approvedAllowed);
                    if (subPres != null)
                        keyMessage.subpresentation_backing_field__x = subPres.id;
                }

                if (sharedResourceById.TryGetValue(slide.document_id, out var sharedDocId) && allDocsById.TryGetValue(sharedDocId, out List<MDocument>? sharedCandidates))
                {
                    MDocument? sharedDoc = ResolveVersion(sharedCandidates, approvedAllowed);
                    if (sharedDoc != null)
                        slide.shared_resource_backing_field__x = sharedDoc.id;
                }

                pairs.Add((keyMessage, slide));
            }
            if (pairs.Count == 0)
                return null;

            var logicalPres = new LogicalPresentation(presDoc, pairs);
            // Caches the current user's role for just this presentation.
            CachePresentationRoles([logicalPres]);
            return logicalPres;
        }

        /// <summary>
        /// Returns false for a blank name. The name is bound as a parameter and compared
        /// case-insensitively against every non-deleted presentation, not only custom ones.
        /// </summary>
        public bool IsCustomPresentationNameUnique(string presName)
        {
            if (presName.IsNothing())
                return false;

            // Query for any non-deleted presentation with the same name (case-insensitive)
            string query = $"SELECT EXISTS(SELECT 1 FROM documents " +
                          $"WHERE UPPER(name__v) = UPPER(?) " +
                          $"AND IsDeleted != 'true' " +
                          $"AND type__v = 'presentation__v')";

            var disposableCommand = _databaseService.CreateCommand(_databaseService.MainDbConn, query, presName);
            bool nameExists = disposableCommand.ExecuteScalar<bool>();

            return !nameExists;
        }

        /// <summary>
        /// Matches on record id or mobile id. It does not consult ActiveDocuments or IsDeleted, so
        /// expired or hidden presentations still count.
        /// </summary>
        public bool DoesPresentationExist(string id)
        {
            if (id.IsNothing())
                return false;

            string query = $"SELECT EXISTS(SELECT 1 FROM documents " +
                          $"WHERE (id = ? OR mobile_id__v = ?) " +
                          $"AND type__v = 'presentation__v')";

            var disposableCommand = _databaseService.CreateCommand(_databaseService.MainDbConn, query, id, id);
            bool exists = disposableCommand.ExecuteScalar<bool>();

            return exists;
        }

        /// <summary>
        /// Fills in the creator when it is missing, then forces the presentation type and custom
        /// flag before saving. The onlyPresentation flag is honoured only for new presentations. If
        /// PresentationSlides is null, no binder nodes are written.
        /// </summary>
        public bool SaveCustomPresentation(LogicalPresentation pres, bool onlyPresentation, bool isNew)
        {
            var presentationDocument = pres.DocBackingObject;
            if (presentationDocument == null)
                return false;

            if (string.IsNullOrWhiteSpace(presentationDocument.created_by__v))
            {
                presentationDocument.created_by__v = ServiceLocator.Current.GetInstance<SessionContextProvider>()?.AuthContext.VaultUserId;
            }

            presentationDocument.type__v = "presentation__v";
            presentationDocument.IsCustomPresentation = true;

            var saveType = isNew ? CustomBinderSaveType.New : CustomBinderSaveType.Update;

            // An update gives the row a new mobile id, so its slides are saved again under it.
            if (onlyPresentation && isNew)
            {
                return SaveDocumentPresentation(presentationDocument, null, saveType);
            }

            // Each pair becomes (slide binder node, key message document), the order
            // SaveDocumentPresentation reads as Item1 and Item2.
            var slideMessages = pres.PresentationSlides?.Select(s =>(s.DocBackingObject, s.KeyMessage.DocumentBackingObject)).ToList();

            return SaveDocumentPresentation(presentationDocument, slideMessages, saveType);
        }

        #region helper save methods
        /// <summary>
        /// Writes one presentation version together with its binder nodes. Returns true only after
        /// a successful commit, in which case an automatic send is triggered.
        /// </summary>
        private bool SaveDocumentPresentation(MDocument pres,
            IList<(MBinderNode, MDocument)> slides,
            CustomBinderSaveType saveType)
        {
            bool ret = false;

            // Both calls change the in-memory document before the transaction starts, so a
            // rollback does not undo its new id, status or version.
            PrepareBinderForSave(pres, saveType); // updates pres id based on save type
            IncrementPresentationVersion(pres, saveType); // updates pres version based on save type

            // wrap the entire save in a transaction so that changes to the DB are aborted if a save fails
            var conn = _databaseService.MainDbConn;

            // Holds the connection lock for the whole transaction so no other work on this
            // connection interleaves with the writes.
            using (conn.Lock(true))
            {
                try
                {
                    // Everything between here and the commit in finally is committed or rolled
                    // back as a unit.
                    conn.BeginTransaction();

                    //update should replace any binder node that may already exist for the given logical presentation
                    if (saveType == CustomBinderSaveType.Update)
                    {
                        // Update the status of the original version to superseded to avoid incorrect counting of logical custom presentations.
                        _databaseService.ExecuteNonQuery(conn,
                            $"UPDATE documents SET status__v = 'superseded__v' " +
                            $"WHERE document_id = {SqlLiteral(pres.document_id)} ");
                    }
                    // Remove any prior pres version from ActiveDocuments
                    string delete = $"DELETE FROM ActiveDocuments " + 
                          $"WHERE document_id = {SqlLiteral(pres.document_id)} ";
                    // Removes every version of this document from ActiveDocuments. New and Update
                    // insert the new row again in step 3; Delete does not, so an expired
                    // presentation drops out of ActiveDocuments and out of the read paths. For
                    // Update, the statement above first marks every earlier row with this
                    // document_id as superseded__v, before the new row is saved.
                    _databaseService.ExecuteNonQuery(conn, delete);
                    
                    // 1. Save the Presentation document
                    IDataService documentDS = DataServiceFactory.GetInstance("documents");
                    // The fields written are limited to _presSaveFields, with status__v added so
                    // the status set by PrepareBinderForSave is stored.
                    documentDS.ObjectName = "documents";
                    documentDS.SelectFields = _presSaveFields;
                    documentDS.ReadOnlyFieldsToSave.Add("status__v");
                    documentDS.Save(pres, null, conn);

                    // 2. Mark for composite upload
                    if (saveType == CustomBinderSaveType.New ||
                        saveType == CustomBinderSaveType.Update)
                        _databaseService.ExecuteNonQuery(
                            conn,
                            $"UPDATE documents SET _composite_upload__x = 'true' " +
                            $"WHERE id = {SqlLiteral(pres.id)} ");
                    
                    // 3. Add presentation to ActiveDocuments immediately rather than relying on an Access Mediator run which calculates ActiveDocuments later
                    if (saveType == CustomBinderSaveType.New ||
                        saveType == CustomBinderSaveType.Update)
                    {
                        // Confirm the table is there before attempting to populate it.
                        if (_databaseService.DoesTableExist(conn, "ActiveDocuments"))
                        {
                            // INSERT ... SELECT * copies the row by column position, so
                            // ActiveDocuments must have the same columns, in the same order, as
                            // documents.
                            _databaseService.ExecuteNonQuery(conn, 
                                $"INSERT OR REPLACE INTO ActiveDocuments " +
                                $"SELECT * FROM documents WHERE id = {SqlLiteral(pres.id)}");
                        }
                    }

                    // 4. Save binder nodes if we have slides to save
                    if (slides != null)
                    {
                        // Load this presentation's document id
                        // In ActiveBinderNodes all versions of the same custom presentation will share parent_binder_id__sys
                        string? save_document_id = _databaseService.QueryScalar<string>(conn, $"SELECT document_id FROM documents WHERE id = {SqlLiteral(pres.id)}") ?? pres.id;
                        // load the new pres version 
                        int new_pres_version = _databaseService.QueryScalar<int>(conn, $"SELECT major_version_number__v FROM documents WHERE id = {SqlLiteral(pres.id)}");
                        // The version is read back from the row just saved, which is the value
                        // IncrementPresentationVersion set.
                        int new_pres_min_version = _databaseService.QueryScalar<int>(conn, $"SELECT minor_version_number__v FROM documents WHERE id = {SqlLiteral(pres.id)}");

                        // Remove any old binder node versions from active binder nodes
                        if (_databaseService.DoesTableExist(conn, "ActiveBinderNodes"))
                        {
                            // Drops nodes parented to any mobile id under this document id, and to
                            // the document id itself, so only the nodes written below remain
                            // active. The older rows stay in binder_node__sys.
                            _databaseService.ExecuteNonQuery(conn, $"DELETE FROM ActiveBinderNodes " +
                                                               $"WHERE parent_binder_id__sys IN (" +
                                                               $"SELECT mobile_id__v FROM documents WHERE document_id = {SqlLiteral(save_document_id)} " +
                                                               $"UNION SELECT {SqlLiteral(save_document_id)})"); // the initial version is not in the documents table

                        }

                        // Each binder node is written with only the _slideSaveFields columns.
                        IDataService nodeDS = DataServiceFactory.GetInstance("binder_node__sys");
                        nodeDS.ObjectName = "binder_node__sys";
                        nodeDS.SelectFields = _slideSaveFields;


                        // Pairs with a null or deleted node or document are skipped, and the check
                        // inside also skips documents without a document_id.
                        foreach (var slide in slides.Where(s => s.Item1 != null && !s.Item1.IsDeleted && s.Item2 != null && !s.Item2.IsDeleted))
                        {
                            if (!String.IsNullOrEmpty(slide.Item2.document_id))
                            {
                                var binderNode = slide.Item1;
                                var keyMessage = slide.Item2;

                                // Every node gets a fresh id on every save, so an update writes
                                // new node rows instead of changing the old ones.
                                PrepareBinderNodeForSave(binderNode, saveType);

                                // Parent is the Presentation
                                binderNode.parent_binder_id__sys = pres.mobile_id__v;
                                // The parent key is (presentation mobile id, major, minor), which
                                // is the first key GetPresentations tries. Example: a new
                                // presentation with id N at version 1.0 gets nodes parented to (N,
                                // 1, 0).
                                binderNode.parent_binder_major_version__sys = new_pres_version;
                                binderNode.parent_binder_minor_version__sys = new_pres_min_version;

                                // Content is the KeyMessage
                                binderNode.content_id__sys = keyMessage.document_id;
                                // The content key holds the slide's document_id and version. The
                                // read paths match content by document_id alone and choose the
                                // version with ResolveVersion.
                                binderNode.content_major_version__sys = keyMessage.MajorVersion;
                                binderNode.content_minor_version__sys = keyMessage.MinorVersion;

                                nodeDS.Save(binderNode, null, conn);

                                if (_databaseService.DoesTableExist(conn, "ActiveBinderNodes"))
                                { 
                                    // The node's id equals its mobile id after
                                    // PrepareBinderNodeForSave, so selecting by mobile id finds
                                    // the row just saved.
                                    _databaseService.ExecuteNonQuery(conn, 
                                        $"INSERT OR REPLACE INTO ActiveBinderNodes " +
                                        $"SELECT * FROM binder_node__sys WHERE id = {SqlLiteral(binderNode.mobile_id__v)}");
                                }
                            }
                        }
                    }

                    // Reaching this line means every step succeeded, so finally commits.
                    ret = true;
                  
                }
                catch (Exception e)
                {
                    // Any exception from any step is logged and causes a rollback of every write
                    // made in this transaction.
                    _logger.Error(e);
                    ret = false;
                }
                finally
                {
                    if (ret)
                        conn.Commit();
                    else
                        conn.Rollback();
                }
            }

            if (ret)
            {
                // The send is triggered only after a commit, so a rolled-back save starts no sync.
                ServiceLocator.Current.GetInstance<IAutoSyncTrigger>().TriggerAutoSend();
            }

            return ret;
        }

        /// <summary>
        /// Sets the modified date far in the future and then assigns identity per save type. Every
        /// path marks the document as a binder.
        /// </summary>
        private void PrepareBinderForSave(MDocument binder, CustomBinderSaveType saveType)
        {
            // So that jobs think we haven't uploaded the BO:
            SetUploadState(binder, false);
            // Save a new version with a new ID on a save, same ID on a version increment
            var newId = SObject.GetNewMobileID();
            switch (saveType)
            {
                // Example: a new save with id N sets id, mobile_id__v, document_id and
                // unversioned_mobile_id__v all to N, so later versions can share document_id N.
                case CustomBinderSaveType.New:
                    binder.id = newId;
                    binder.mobile_id__v = newId;
                    binder.IsNew_vod = true;
                    binder.IsChanged_vod = false;
                    binder.IsDeleted = false;
                    binder.status__v = "approved__v"; // initial version is approved__v for custom presentations
                    binder.document_id = newId; // initial document_id equals the pres mobile_id__v so composite key links (document_id, major, minor) from binder node work correctly
                    binder.unversioned_mobile_id__v = newId; // initial version for custom presentations equals the document id
                    break;
                // The row gets new ids but keeps its document_id and unversioned mobile id, so all
                // versions stay linked under one document_id.
                case CustomBinderSaveType.Update:
                    binder.id = newId;
                    binder.mobile_id__v = newId;
                    binder.IsNew_vod = true;
                    binder.IsChanged_vod = false;
                    binder.IsDeleted = false;
                    binder.status__v = "approved__v"; // custom presentation versions are always approved on save - no lifecycle exists
                    break;
                // The ids are kept, so the existing row is saved again as changed with status
                // expired__v.
                case CustomBinderSaveType.Delete:
                    binder.IsNew_vod = false;
                    binder.IsChanged_vod = true;
                    binder.IsDeleted = false;
                    binder.status__v = "expired__v";
                    break;
                default:
                    break;
            }
            binder.binder__v = true;
        }

        /// <summary>
        /// The save type is not used. Every node gets a fresh id and mobile id and is marked new.
        /// </summary>
        private void PrepareBinderNodeForSave(MBinderNode binder, CustomBinderSaveType saveType)
        {
            // So that the Send Data Job and the Upload Job don't upload this BO:
            SetUploadState(binder, false);

            // Mobile IDs are managed by the system, not by users. Always regenerate a new mobile id whenever a binder node is saved.
            var newId = SObject.GetNewMobileID();
            binder.id = newId;
            binder.mobile_id__v = newId;
            binder.IsNew_vod = true;
            binder.IsChanged_vod = false;
            binder.IsDeleted = false;
        }
        
        // Set the version to 1.0 if saving a new item, keep the existing version otherwise
        // custom presentations don't go through approval, but can have multiple versions
        private void IncrementPresentationVersion(MDocument pres, CustomBinderSaveType saveType)
        {
            // The type must already be presentation__v, as SaveCustomPresentation sets it;
            // otherwise the version fields are left as they are.
            if (pres == null || pres.type__v != "presentation__v")
                return;

            // Example: an update of version 2.3 keeps 2.3, while a new save gets 1.0. The values
            // are written back as strings.
            int majorVersion = pres.MajorVersion;
            int minorVersion = pres.MinorVersion;
            if (saveType == CustomBinderSaveType.New)
            {
                majorVersion = 1;
                minorVersion = 0;
            }
            pres.major_version_number__v = majorVersion.ToString();
            pres.minor_version_number__v = minorVersion.ToString();
        }
        
        // Performs a no-send update - sets modified date so that no jobs include this record
        private static void SetUploadState(SObject sObj, bool isUploaded)
        {
            DateTime modifiedDate;

            // Every call in this class passes false, so the far-future date is always the one
            // used.
            if (isUploaded)
            {
                modifiedDate = DateTime.UtcNow;
            }
            else // need to set into the future because the Send Data job will pull data on a date >= last date sent
            {
                modifiedDate = DateTime.UtcNow.AddYears(1000);
            }

            sObj.modified_date__v = modifiedDate;
        }

        #endregion

        /// <summary>
        /// Works only through GetPresentation, so only a presentation that is visible and fully
        /// assembled can be expired. Non-custom, already expired or deleted presentations return
        /// false. No slides are passed, so the binder nodes are left alone, while the document is
        /// re-saved as expired and leaves ActiveDocuments.
        /// </summary>
        public bool DeleteCustomPresentation(string id)
        {
            var logical = GetPresentation(id);
            if(logical == null || logical.DocBackingObject == null)
                return false;

            if(!logical.IsCustom || logical.IsExpired || logical.IsDeleted)
                return false;

            // Mark presentation as expired instead of deleting it, for similar reasons to versioning slides
            logical.Status = "expired__v";
            return SaveDocumentPresentation(logical.DocBackingObject, null, CustomBinderSaveType.Delete);
        }

        /// <summary>
        /// Counts every row in documents, of any type or status. If the query fails, the error is
        /// logged and 0 is returned.
        /// </summary>
        public int GetRecordCount()
        {
            int recordCount = 0;

            try
            {
                recordCount += _databaseService.QueryScalar<int>(_databaseService.MainDbConn, "SELECT COUNT() FROM documents");
            }
            catch (Exception)
            {
                // log the response but allow execution to continue
                _logger.Error("Error getting record count", false);
            }
            return recordCount;
        }

        /// <summary>
        /// Gets a list of LogicalKeyMessages matching the given ids
        /// </summary>
        /// <param name="keyMessageIds"></param>
        /// <returns></returns>
        public List<LogicalKeyMessage> GetKeyMessages(List<string> keyMessageIds)
        {
            var logicalKeyMessages = new List<LogicalKeyMessage>();
            // Matches on record id only, with no type, deletion or ActiveDocuments filter. The
            // order follows the query result, not the input list.
            var commaSeperatedKeyMessageIds = keyMessageIds.ToCommaSeperated();
            var query = $"id IN {commaSeperatedKeyMessageIds}";

            var keyMessages = DataServiceUtils.GetObjectsByQuery("documents", query).Cast<MDocument>().ToList();

            // The website lookup is skipped when nothing matched or the table is missing. In that
            // case the website field is not set.
            if (keyMessages.Count > 0 && _databaseService.DoesTableExist(_databaseService.MainDbConn, "website__v"))
            {
                var websitesByUrl = new Dictionary<string, string>();
                var websites = _databaseService.Query<MWebsite>(_databaseService.MainDbConn, "SELECT * FROM website__v");

                foreach (MWebsite w in websites)
                {
                    if (w.url__v.IsSomething())
                        websitesByUrl[w.id] = w.url__v;
                }

                foreach(var keyMessage in keyMessages)
                {
                    if (keyMessage.url__v.IsSomething() && websitesByUrl.TryGetValue(keyMessage.url__v!, out var website))
                        keyMessage.website_backing_field__x = website;
                }
                
            }

            foreach (var keyMessage in keyMessages)
            {
                logicalKeyMessages.Add(new LogicalKeyMessage(keyMessage));
            }

            return logicalKeyMessages;
        }

        public List<LogicalKeyMessage> GetSharedSourceKeyMessages()
        {
            var logicalShared = new List<LogicalKeyMessage>();

            // Returns an empty list when ActiveDocuments is missing. Otherwise every visible
            // shared resource is flagged as one and wrapped.
            if (_databaseService.DoesTableExist(_databaseService.MainDbConn, "ActiveDocuments"))
            {
                var sharedResources = _databaseService.Query<MDocument>(_databaseService.MainDbConn,
                    "SELECT * FROM ActiveDocuments WHERE type__v = 'shared_resource__v'");
                
                foreach (var message in sharedResources)
                {
                    message.is_shared_resource_backing_field__x = true;
                    logicalShared.Add(new LogicalKeyMessage(message));
                }
            }

            return logicalShared;
        }

        /// <summary>
        /// A null value means the flag has not been computed yet. ClearCache resets it to null.
        /// </summary>
        private bool? _isAssemblePresentationsEnabled;
        public bool IsAssemblePresentationsEnabled
        {
            get
            {
                if (!_isAssemblePresentationsEnabled.HasValue)
                {
                    // Before a user is known, false is returned without caching, so the check runs
                    // again after login.
                    if (string.IsNullOrWhiteSpace(ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>().UserIdentifier))
                    {
                        // user is not logged in yet, return false but do not cache this result
                        return false;
                    }

                    // Needs documents and binder_node__sys to be creatable, the presentation
                    // document type and custom lifecycle to be active in the metadata, and a
                    // doc_role__sys table. The result is then kept until ClearCache runs.
                    _isAssemblePresentationsEnabled =
                        (IsObjectCreatable("documents") &&
                        IsCreateBinderPermissionAvailable &&
                        IsCustomBinderLifecycleAvailable &&
                        IsObjectCreatable("binder_node__sys") && 
                        _connectionProvider.SqliteConn.DoesTableExist("doc_role__sys"));
                }

                return _isAssemblePresentationsEnabled.Value;
            }
        }

        /// <summary>
        /// True only when the documents describe lists an active lifecycle named exactly
        /// custom_presentation__v. A missing describe gives false.
        /// </summary>
        private bool IsCustomBinderLifecycleAvailable
        {
            get
            {
                var desc = _metadata.GetDescribeObjectResult("documents");
                if (desc != null)
                {
                    var customLifecycle = desc.LifeCycles.FirstOrDefault(x => x.Name.Equals("custom_presentation__v"));
                    return customLifecycle != null && customLifecycle.IsActive;
                }

                return false;
            }
        }

        /// <summary>
        /// True only when the presentation__v document type exists, is active and allows binder
        /// creation.
        /// </summary>
        private bool IsCreateBinderPermissionAvailable
        {
            get
            {
                var desc = _metadata.GetDescribeObjectResult("documents");
                if (desc != null)
                {
                    var presentationDocType = desc.DocumentTypes.FirstOrDefault(x => x.Name.Equals("presentation__v"));
                    return presentationDocType != null && presentationDocType.IsActive && presentationDocType.IsBinderCreatable;
                }

                return false;
            }
        }
        // CLM cannot resolve object creatability if metadata is missing presentation document and class
        public bool IsMetadataIncomplete
        {
            get
            {
                // True only when a documents describe exists but lists no document types. A
                // missing describe gives false.
                var desc = _metadata.GetDescribeObjectResult("documents");
                return desc != null && desc.DocumentTypes.Count() == 0;
            }
        }

        /// <summary>
        /// Requires the object to be both creatable and editable. Its mobile_id__v field must also
        /// be creatable, except for objects in _objectsExcludedFromMobileIdCheck, and so must every
        /// extra field named. A blank name, or a missing describe or field, gives false.
        /// </summary>
        private bool IsObjectCreatable(string name, IEnumerable<string>? fields = null)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            var objectDefn = _metadata.GetDescribeObjectResult(name);
            if (objectDefn == null
                || objectDefn.Creatable == false
                || objectDefn.Editable == false)
            {
                return false;
            }

            global::Metadata.SeltaVo.Metadata.VaultObject.Field field;

            if (!_objectsExcludedFromMobileIdCheck.Contains(name))
            {
                field = _metadata.GetFieldDefn(name, "mobile_id__v");
                if (field == null || field.Creatable == false)
                {
                    return false;
                }
            }

            if (fields != null)
            {
                foreach (var name_ in fields)
                {
                    field = _metadata.GetFieldDefn(name, name_);
                    if (field == null || field.Creatable == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same test as GetIsPresentationDeletable: the presentation is custom, the feature is
        /// enabled and the user is its owner.
        /// </summary>
        public bool GetIsPresentationEditable(LogicalPresentation pres)
        {
            return pres != null && pres.IsCustom && IsAssemblePresentationsEnabled && GetPresentationCurrentUserRole(pres) == PresentationUserRole.Owner;
        }

        /// <summary>
        /// Checks the cache first, then refreshes the cache for this presentation, and finally
        /// falls back to the composite-upload flag. Non-custom presentations are always Viewer.
        /// </summary>
        private PresentationUserRole GetPresentationCurrentUserRole(LogicalPresentation pres)
        {
            // Exact, case-sensitive match on owner__v.
            static PresentationUserRole checkRole(string role)
            {
                if (!string.IsNullOrWhiteSpace(role) && role == "owner__v")
                {
                    return PresentationUserRole.Owner;
                }

                return PresentationUserRole.Viewer;
            }

            if (pres == null || !pres.IsCustom)
            {
                return PresentationUserRole.Viewer;
            }

            if(TryGetCachedRole(pres.Id, out string? role))
            {
                return checkRole(role);
            }

            // This may add nothing, for example when there is no user id or no role row, in which
            // case the second lookup misses.
            CachePresentationRoles([pres]);

            if(TryGetCachedRole(pres.Id, out role))
            {
                return checkRole(role);
            }

            string presId = pres.Id;
            // SaveDocumentPresentation sets _composite_upload__x to 'true' on new and updated
            // saves, so a presentation saved on this device counts as owned even without a role
            // row.
            var compositeUploadCommand = _databaseService.CreateCommand(_databaseService.MainDbConn, $"SELECT _composite_upload__x FROM documents " +
                $"WHERE id = ? OR mobile_id__v = ?", presId, presId);
            if (compositeUploadCommand.ExecuteScalar<string>() == "true") 
            { 
                // owner__v is selected only by custom presentations of type='presentation__v'.  Presentations from Vault, or those synced from remote users
                // return a document_role__v = 'owner__v', and not a role_name__sys = 'owner__v'.

                try
                {
                    _presRolesLock.EnterWriteLock();
                    // Caching the fallback result lets the next check return from the cache
                    // without querying.
                    _presRoles[pres.Id] = "owner__v";
                }
                finally
                {
                    _presRolesLock.ExitWriteLock();
                }

                return PresentationUserRole.Owner;
            }

            return PresentationUserRole.Viewer;
        }

        /// <summary>
        /// A read lock lets several readers look up roles at once while excluding writers.
        /// </summary>
        private bool TryGetCachedRole(string id, out string? role)
        {
            try
            {
                _presRolesLock.EnterReadLock();
                return _presRoles.TryGetValue(id, out role);
            }
            finally
            {
                _presRolesLock.ExitReadLock();
            }
        }

        public bool GetIsPresentationViewable(LogicalPresentation pres)
        {
            // Only the hidden flag is checked; role and feature state are not.
            if (pres == null || pres.IsHidden)
            {
                return false;
            }

            return true;
        }

        public bool GetIsPresentationViewableInMyPresentations(LogicalPresentation pres)
        {
            // this member is used insead of GetIsPresentationViewable for the MyPresentations action - because we don't want to
            // accidentaly show people presentations they naturally should not be seeing
            return pres != null && 
                GetIsPresentationViewable(pres) &&
                IsAssemblePresentationsEnabled && 
                GetPresentationCurrentUserRole(pres) == PresentationUserRole.Owner;
        }

        public bool GetIsPresentationDeletable(LogicalPresentation pres)
        {
            return pres != null && pres.IsCustom && IsAssemblePresentationsEnabled && GetPresentationCurrentUserRole(pres) == PresentationUserRole.Owner;
        }

        /// <summary>
        /// After this, IsAssemblePresentationsEnabled recomputes on its next read and roles are
        /// queried again on demand. The flag is reset outside the lock.
        /// </summary>
        public void ClearCache()
        {
            // The feature flag and the cached presentation roles are reset.
            _isAssemblePresentationsEnabled = null;
            try
            {
                _presRolesLock.EnterWriteLock();
                _presRoles.Clear();
            }
            finally
            {
                _presRolesLock.ExitWriteLock();
            }
        }
    }
}
