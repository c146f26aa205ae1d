/*
 * Fetches Align territory data from the server REST API over the shared authenticated HttpClient:
 * projects with their territory trees, a territory's assignments and its geographies. It also
 * posts territory challenges back to the server. Each fetch checks the token, authenticates if
 * needed and builds a URL from the session server and context plus the vault and language query.
 * It then sends the request and turns the JSON "payload" and "metadata" into a ReturnDataState
 * subtype, while cancellations and exceptions are logged and become cancel or error states. The
 * projects response is kept in a static cache that GetTerritoryTree answers from, and saving
 * challenges clears that cache so the next tree request fetches again. The Stub methods parse the
 * same JSON layouts from fixed files in the user folder instead of calling the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model.Align;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Localization;
using SeltaVo.Utils;

namespace SeltaVo.Sync.Align
{
    /// <summary>
    /// Every member is static, so the projects cache is shared by all callers in the process, and
    /// it is read and written without locking.
    /// </summary>
    public class AlignRequestsHelper
    {
        /// <summary>
        /// We should cancel any alter request after X seconds
        /// </summary>
        public static readonly int CANCELTIMEOUT = 5;

        /// <summary>
        /// increase the action message after a specific number of seconds of waiting
        /// this handles the notion of preventing actions after some number of seconds
        /// of waiting
        /// </summary>
        public static readonly int WAITTIMESHOWCANCEL = 10;

        /// <summary>
        /// Cache all the terrtory projects in memory
        /// </summary>
        private static TerritoryProjectsState _projectTerritoryCache = null;

        /// <summary>
        /// This is expression-bodied, so every read asks the ServiceLocator again. Only the stub
        /// readers use it, to find the folder that holds their JSON files.
        /// </summary>
        private static ICommonFolderPathProvider CommonFolderPathProvider => ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();

        #region Align API Retrieval

        #region -Project And Territories

        /// <summary>
        /// Builds the projects URL. The session is refreshed only when McContext or McServer is
        /// empty, and if that refresh fails the method returns null.
        /// </summary>
        private static async Task<string> getTerrProjectsLink(bool includeSubTerritories = false)
        {
            StringBuilder url = new StringBuilder();
            if (String.IsNullOrEmpty(CommFunc.McContext) || String.IsNullOrEmpty(CommFunc.McServer))
            {
                if (!await CommFunc.RefreshSessionForOnline())
                {
                    return null;
                }
            }

            // Yields "{McServer}/{McContext}/api/v1/align/projects" before the query string is
            // added.
            url.Append(CommFunc.McServer).Append("/").Append(CommFunc.McContext).Append("/api/v1/align/projects");

            // includeSubTerritories becomes "&fetchTerritories=true". The result is null when no
            // vault integration id is set.
            return AddAlignParameters(url.ToString(), includeSubTerritories);
        }

        /// <summary>
        /// This is the only method that fills the projects cache. It clears the cache first, so any
        /// failure or cancel path leaves it null and GetTerritoryTree will try the network again on
        /// its next call. On success, the parsed projects and metadata are both cached and
        /// returned.
        /// </summary>
        public static async Task<ReturnDataState> GetTerritoryProjectsWithSubTerritories(CancellationToken cancellationToken)
        {
            ClearCache();
            // The token is checked before authentication, after it and again after the response. A
            // cancel requested during authentication or while waiting on the server therefore
            // returns a cancel state instead of going on to parse.
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();
            if (!await CommFunc.AuthenticateIfNecessary())
            {
                // The log entry is written only when a connection message is available; the error
                // state is returned either way.
                if (CommFunc.ConnectionErrorMsg != null)
                {
                    ActivityLog.updateActionLog("Authenticate", "AuthFailed", CommFunc.ConnectionErrorMsg, null, "", "", "", "", ActivityLog.INVALIDLOGID);
                }
                return ReturnDataState.CreateErrorState();
            }
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();

            string urlString = await getTerrProjectsLink(true);
            // The shared client instance is not disposed here; only the request is, in finally.
            var httpClient = HttpClientInstanceAuth.Instance;
            var request = CommFunc.ConstructRESTAPIRequestFromURL(HttpMethod.Get, urlString);
            try
            {
                // The token is passed to SendAsync, so cancelling mid-request throws
                // TaskCanceledException, which is handled below.
                using var response = await httpClient.SendAsync(request, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                    return ReturnDataState.CreateCancelState();

                if (response != null)
                {
                    // The body is read in full before the status is checked. A non-success status
                    // falls out of the using blocks to the final error return without a log entry.
                    using (Stream dataStream = await response.Content.ReadAsStreamAsync())
                    {
                        using (StreamReader dataReader = new StreamReader(dataStream, Encoding.UTF8))
                        {
                            var dataReaderResult = await dataReader.ReadToEndAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                // JObject.Parse throws on malformed text, which lands in the
                                // general catch and is logged as a communication error.
                                var json = JObject.Parse(dataReaderResult);
                                if (json is null)
                                    return ReturnDataState.CreateErrorState();

                                // If the response has no "payload" object, indexing into it throws
                                // and ends in the general catch. A missing "projects" or
                                // "metadata" property gives null and returns an error state here.
                                JToken payload = json["payload"]["projects"];
                                JToken metadata = json["metadata"];
                                if (payload is null || metadata is null)
                                    return ReturnDataState.CreateErrorState();

                                // The metadata is deserialized as ProjectsWithTerritoriesMetaData;
                                // its territoryFields later become the field metadata of every
                                // territory tree served from the cache.
                                var projectsState = new TerritoryProjectsState()
                                {
                                    projects = JsonConvert.DeserializeObject<List<MTerritoryProject>>(payload.ToString()),
                                    meta = JsonConvert.DeserializeObject<ProjectsWithTerritoriesMetaData>(metadata.ToString())
                                };
                                // Stored before returning, so GetTerritoryTree can answer from it
                                // without another request.
                                _projectTerritoryCache = projectsState;
                                return projectsState;
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient also raises TaskCanceledException when its own timeout expires, so a
                // timeout is logged here and reported as a cancel rather than an error.
                ActivityLog.updateActionLog("Error", "RequestCanceled", ex.Message, null, "", "", "", "", ActivityLog.INVALIDLOGID);
                return ReturnDataState.CreateCancelState();
            }
            catch (Exception exp)
            {
                string sInnerMsg = string.Empty;

                // Only the message of the first inner exception is captured.
                if (exp.InnerException != null)
                    sInnerMsg = String.Format("InnerExceptionMessage: {0}", exp.InnerException.Message);

                // The logged URL is the result of UrlQueryUtils.CleanQueryParameterFromUri with
                // the parameter name "ses", not the raw urlString.
                string urlFromRequest = string.Format("URI :{0}", UrlQueryUtils.CleanQueryParameterFromUri(urlString, "ses"));
                ActivityLog.updateActionLog("Error", "Communication error during Align requests", exp.Message, sInnerMsg, urlFromRequest, "", "", "", ActivityLog.INVALIDLOGID);
                return ReturnDataState.CreateErrorState();
            }
            finally
            {
                // Runs on every path once the try is entered; the null-conditional covers a null
                // request from ConstructRESTAPIRequestFromURL.
                request?.Dispose();
            }
            // Reached when the response is null or its status is not a success code.
            return ReturnDataState.CreateErrorState();
        }

        /// <summary>
        /// Requires _projectTerritoryCache to be set, since reading its members throws when it is
        /// null. The result is a new TerritoryProjectsState built from the cached projects and
        /// metadata.
        /// </summary>
        private static ReturnDataState GetTerritoryProjectsWithSubTerritoriesFromCache()
        {
            return new TerritoryProjectsState()
            {
                projects = _projectTerritoryCache.projects,
                meta = _projectTerritoryCache.meta
            };
        }

        /// <summary>
        /// Drops the cached projects. It is called at the start of every projects fetch and in the
        /// finally block of every save that reaches its request.
        /// </summary>
        public static void ClearCache()
        {
            _projectTerritoryCache = null;
        }

        #endregion

        #region -Territory Tree

        /// <summary>
        /// Answers from the projects cache, first fetching projects with sub-territories when the
        /// cache is empty. A failed or cancelled fetch is returned as is. With no terrId the result
        /// is the project's top-level territories; with a terrId it is the direct children of that
        /// territory. If the project id or territory id is not found in the cache, the result is
        /// null rather than an error state.
        /// </summary>
        public static async Task<ReturnDataState> GetTerritoryTree(string terrProjectId, CancellationToken cancellationToken, string terrId = null)
        {
            if (_projectTerritoryCache == null)
            {
                var terrProjsResult = await GetTerritoryProjectsWithSubTerritories(cancellationToken);
                if (!terrProjsResult.Success)
                {
                    return terrProjsResult;
                }
            }

            // After a successful fetch the cache holds the new projects; the error return covers a
            // cache that is still empty.
            if (_projectTerritoryCache != null)
            {
                return GetTerritoryTreeFromCache(terrProjectId, terrId);
            }
            return ReturnDataState.CreateErrorState();
        }

        /// <summary>
        /// Looks up the project by exact id with List.Find, so only the first project with that id
        /// is used. The metadata is read with "as", so metadata of any other type leaves meta unset
        /// on the result.
        /// </summary>
        private static ReturnDataState GetTerritoryTreeFromCache(string terrProjectId, string terrId)
        {
            var projectsWithTerrsMetaData = _projectTerritoryCache.meta as ProjectsWithTerritoriesMetaData;
            var projectTerrData = _projectTerritoryCache.projects.Find(p => p.id == terrProjectId);
            if (projectTerrData != null)
            {
                // A blank or whitespace terrId selects the project's root level.
                if (string.IsNullOrWhiteSpace(terrId))
                {
                    var conveyData = new AlignedTerritoriesState();
                    conveyData.territories = projectTerrData.Territories;
                    if (projectsWithTerrsMetaData != null)
                    {
                        conveyData.meta = new AlignedMetaData();
                        conveyData.meta.fields = projectsWithTerrsMetaData.territoryFields;
                    }
                    return conveyData;
                }
                else
                {
                    // A non-blank id is searched through the whole tree of the project, and a miss
                    // falls through to the null return.
                    var searchTerr = FindChildTerritory(projectTerrData, terrId);
                    if (searchTerr != null)
                    {
                        return ExtractTerritoryData(projectsWithTerrsMetaData, searchTerr);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search over the project's territories. The top level is checked first with
        /// Find; then each top-level territory is searched in list order, and the first match wins.
        /// Example: with territories A (children A1, A2) and B, a search for "A2" misses in Find,
        /// then the walk into A checks A, A1 and A2 and returns A2 without visiting B.
        /// project.Territories must be non-null.
        /// </summary>
        private static MAlignedTerritory FindChildTerritory(MTerritoryProject project, string terrId)
        {
            MAlignedTerritory currTerr = project.Territories.Find(t => t.id == terrId);
            if (currTerr != null)
                return currTerr;

            foreach (var proj in project.Territories)
            {
                currTerr = FindChildTerritory(proj, terrId);
                if (currTerr != null)
                    return currTerr;
            }
            return null;
        }

        /// <summary>
        /// Checks the territory itself before its children, so a match higher in the tree is
        /// returned before any descendant with the same id. A null Territories list ends that
        /// branch with no match.
        /// </summary>
        private static MAlignedTerritory FindChildTerritory(MAlignedTerritory territory, string terrID)
        {
            if (territory.id == terrID)
                return territory;
            else if (territory.Territories != null)
            {
                foreach (var terr in territory.Territories)
                {
                    var match = FindChildTerritory(terr, terrID);
                    if (match is not null)
                        return match;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the matched territory's child list, not the territory itself. The project-level
        /// territoryFields are attached as field metadata when metadata exists.
        /// </summary>
        private static ReturnDataState ExtractTerritoryData(ProjectsWithTerritoriesMetaData territoryMetaData, MAlignedTerritory territory)
        {
            var terrState = new AlignedTerritoriesState();
            terrState.territories = territory.Territories;
            if (territoryMetaData != null)
            {
                terrState.meta = new AlignedMetaData();
                terrState.meta.fields = territoryMetaData.territoryFields;
            }
            return terrState;
        }

        /// <summary>
        /// Reads the tree from a fixed file in the user folder instead of the server, after the
        /// same cancel and authentication checks as the server calls. The file is territoryTree.txt
        /// when terrId is empty and subTerrs.txt otherwise, and projectId plays no part in the
        /// choice. There is no try here, so a missing file or bad JSON throws to the caller instead
        /// of becoming an error state. The projects cache is not touched.
        /// </summary>
        public static async Task<ReturnDataState> GetTerritoryTreeStub(string terrProjectId, CancellationToken cancellationToken, string terrId = null)
        {
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();
            if (!await CommFunc.AuthenticateIfNecessary())
            {
                if (CommFunc.ConnectionErrorMsg != null)
                {
                    ActivityLog.updateActionLog("Authenticate", "AuthFailed", CommFunc.ConnectionErrorMsg, null, "", "", "", "", ActivityLog.INVALIDLOGID);
                }
                return ReturnDataState.CreateErrorState();
            }
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();

            var outputFolder = CommonFolderPathProvider.VTransUserFolder;
            var file = string.IsNullOrEmpty(terrId)? Path.Combine(outputFolder, "territoryTree.txt") : Path.Combine(outputFolder, "subTerrs.txt");
            using var fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            using (StreamReader dataReader = new StreamReader(fs, Encoding.UTF8))
            {
                var json = JObject.Parse(await dataReader.ReadToEndAsync());
                if (json is null)
                    return ReturnDataState.CreateErrorState();

                // Expects the same payload/metadata layout as the server responses, with the
                // territories under payload.territories and the metadata as AlignedMetaData.
                JToken payload = json["payload"]["territories"];
                JToken metadata = json["metadata"];
                if (payload is null || metadata is null)
                    return ReturnDataState.CreateErrorState();

                return new AlignedTerritoriesState()
                {
                    territories = JsonConvert.DeserializeObject<List<MAlignedTerritory>>(payload.ToString()),
                    meta = JsonConvert.DeserializeObject<AlignedMetaData>(metadata.ToString())
                };
            }
        }

        /// <summary>
        /// Builds the territory-tree URL, adding the territory segment only when terrId is given.
        /// Example: project "P 1" and territory "T/2" give ".../api/v1/align/P+1/T%2F2/territorys"
        /// followed by the vault query, because WebUtility.UrlEncode turns a space into "+" and "/"
        /// into "%2F".
        /// </summary>
        private static async Task<string> getTerrTreeLink(string terrProjectId, string terrId = null)
        {
            StringBuilder url = new StringBuilder();
            if (String.IsNullOrEmpty(CommFunc.McContext) || String.IsNullOrEmpty(CommFunc.McServer))
            {
                if (!await CommFunc.RefreshSessionForOnline())
                {
                    return null;
                }
            }

            url.Append(CommFunc.McServer).Append("/").Append(CommFunc.McContext).Append("/api/v1/align/")
                .Append(WebUtility.UrlEncode(terrProjectId));
            if(!string.IsNullOrEmpty(terrId))
            {
                url.Append("/").Append(WebUtility.UrlEncode(terrId));
            }
            url.Append("/territorys");

            return AddAlignParameters(url.ToString());
        }

        #endregion

        #region -Territory Assignment

        /// <summary>
        /// Follows the same request flow as the projects fetch, but hands parsing to
        /// ParseAssignmentsData. The result is not cached.
        /// </summary>
        public static async Task<ReturnDataState> GetTerritoryAssignments(string projectId, string terrId, string fieldForceId, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();
            if (!await CommFunc.AuthenticateIfNecessary())
            {
                if (CommFunc.ConnectionErrorMsg != null)
                {
                    ActivityLog.updateActionLog("Authenticate", "AuthFailed", CommFunc.ConnectionErrorMsg, null, "", "", "", "", ActivityLog.INVALIDLOGID);
                }
                return ReturnDataState.CreateErrorState();
            }
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();

            string urlString = await getTerrAssignmentLink(projectId, terrId, fieldForceId);
            var httpClient = HttpClientInstanceAuth.Instance;
            var request = CommFunc.ConstructRESTAPIRequestFromURL(HttpMethod.Get, urlString);
            try
            {
                using var response = await httpClient.SendAsync(request, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                    return ReturnDataState.CreateCancelState();

                if (response != null)
                {
                    using (Stream dataStream = await response.Content.ReadAsStreamAsync())
                    {
                        using (StreamReader dataReader = new StreamReader(dataStream, Encoding.UTF8))
                        {
                            var dataReaderResult = await dataReader.ReadToEndAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                // Parse exceptions thrown inside ParseAssignmentsData are caught
                                // below and logged as communication errors.
                                return ParseAssignmentsData(dataReaderResult);
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                ActivityLog.updateActionLog("Error", "RequestCanceled", ex.Message, null, "", "", "", "", ActivityLog.INVALIDLOGID);
                return ReturnDataState.CreateCancelState();
            }
            catch (Exception exp)
            {
                string sInnerMsg = string.Empty;

                if (exp.InnerException != null)
                    sInnerMsg = String.Format("InnerExceptionMessage: {0}", exp.InnerException.Message);

                string urlFromRequest = string.Format("URI :{0}", UrlQueryUtils.CleanQueryParameterFromUri(urlString, "ses"));
                ActivityLog.updateActionLog("Error", "Communication error during Align requests", exp.Message, sInnerMsg, urlFromRequest, "", "", "", ActivityLog.INVALIDLOGID);
                return ReturnDataState.CreateErrorState();
            }
            finally
            {
                request?.Dispose();
            }

            return ReturnDataState.CreateErrorState();
        }

        /// <summary>
        /// Turns an assignments response body into a TerritoryAssignmentsState. Blank text gives an
        /// error state, and malformed JSON throws from JObject.Parse. The assignments array is
        /// handed to the state's ToAlignObject, and the metadata is deserialized as
        /// AssignmentAlignedMetaData.
        /// </summary>
        public static ReturnDataState ParseAssignmentsData(string jsonText)
        {
            if (string.IsNullOrWhiteSpace(jsonText))
                return ReturnDataState.CreateErrorState();

            var json = JObject.Parse(jsonText);
            if (json is null)
                return ReturnDataState.CreateErrorState();

            JToken metadata = json["metadata"];
            JToken payload = json["payload"]["assignments"];
            if (payload is null || metadata is null)
                return ReturnDataState.CreateErrorState();

            var state = new TerritoryAssignmentsState();
            state.ToAlignObject(payload);
            state.meta = JsonConvert.DeserializeObject<AssignmentAlignedMetaData>(metadata.ToString());

            return state;
        }

        /// <summary>
        /// File-based counterpart of GetTerritoryAssignments that reads terrAssignments.txt from
        /// the user folder whatever ids are passed. Exceptions from opening or parsing the file are
        /// not caught.
        /// </summary>
        public static async Task<ReturnDataState> GetTerritoryAssignmentsStub(string projectId, string terrId, string forceid, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();
            if (!await CommFunc.AuthenticateIfNecessary())
            {
                if (CommFunc.ConnectionErrorMsg != null)
                {
                    ActivityLog.updateActionLog("Authenticate", "AuthFailed", CommFunc.ConnectionErrorMsg, null, "", "", "", "", ActivityLog.INVALIDLOGID);
                }
                return ReturnDataState.CreateErrorState();
            }
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();

            var outputFolder = CommonFolderPathProvider.VTransUserFolder;
            var file = Path.Combine(outputFolder, "terrAssignments.txt");
            using var fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            using (StreamReader dataReader = new StreamReader(fs, Encoding.UTF8))
            {
                var json = JObject.Parse(await dataReader.ReadToEndAsync());
                if (json is null)
                    return ReturnDataState.CreateErrorState();

                JToken payload = json["payload"]["assignments"];
                JToken metadata = json["metadata"];
                if (payload is null || metadata is null)
                    return ReturnDataState.CreateErrorState();

                var state = new TerritoryAssignmentsState();
                state.ToAlignObject(payload);
                state.meta = JsonConvert.DeserializeObject<AssignmentAlignedMetaData>(metadata.ToString());

                return state;
            }
        }

        /// <summary>
        /// The fieldForce pair is appended after AddAlignParameters because that method starts the
        /// query with "?vaultGuid=", so "&amp;" is the right joiner. Example: project "P",
        /// territory "T" and field force "F" give
        /// ".../align/P/T/assignments?vaultGuid={id}&amp;language={lang}&amp;fieldForce=F" when a
        /// language is set.
        /// </summary>
        private static async Task<string> getTerrAssignmentLink(string projectId, string terrId, string fieldForceId)
        {
            StringBuilder url = new StringBuilder();
            if (String.IsNullOrEmpty(CommFunc.McContext) || String.IsNullOrEmpty(CommFunc.McServer))
            {
                if (!await CommFunc.RefreshSessionForOnline())
                {
                    return null;
                }
            }

            url.Append(CommFunc.McServer).Append("/").Append(CommFunc.McContext).Append("/api/v1/align/")
                .Append(WebUtility.UrlEncode(projectId)).Append("/").Append(WebUtility.UrlEncode(terrId)).Append("/assignments");

            var resultUrl = AddAlignParameters(url.ToString());
            if (!string.IsNullOrEmpty(fieldForceId))
            {
                resultUrl += "&fieldForce=" + fieldForceId;
            }
            return resultUrl;
        }

        /// <summary>
        /// Uses the same layout as the assignments URL, ending in "/challenges/submit" when
        /// isSaveAndSubmit is true and "/challenges/save" otherwise.
        /// </summary>
        private static async Task<string> getTerrChallengesSaveLink(string projectId, string terrId, string fieldForceId, bool isSaveAndSubmit)
        {
            StringBuilder url = new StringBuilder();
            if (String.IsNullOrEmpty(CommFunc.McContext) || String.IsNullOrEmpty(CommFunc.McServer))
            {
                if (!await CommFunc.RefreshSessionForOnline())
                {
                    return null;
                }
            }

            url.Append(CommFunc.McServer).Append("/").Append(CommFunc.McContext).Append("/api/v1/align/")
                .Append(WebUtility.UrlEncode(projectId)).Append("/").Append(WebUtility.UrlEncode(terrId)).Append("/challenges/")
                .Append(isSaveAndSubmit ? "submit" : "save");

            var resultUrl = AddAlignParameters(url.ToString());
            if (!String.IsNullOrEmpty(fieldForceId))
            {
                resultUrl += "&fieldForce=" + fieldForceId;
            }
            return resultUrl;
        }

        #endregion

        #region -Territory Geos

        /// <summary>
        /// Follows the same flow as the other fetches. payload.geographies becomes a list of
        /// MTerritoryGeography, and the metadata uses the same AssignmentAlignedMetaData type as
        /// assignments.
        /// </summary>
        public static async Task<ReturnDataState> GetTerritoryGeo(string projectId, string terrId, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();
            if (!await CommFunc.AuthenticateIfNecessary())
            {
                if (CommFunc.ConnectionErrorMsg != null)
                {
                    ActivityLog.updateActionLog("Authenticate", "AuthFailed", CommFunc.ConnectionErrorMsg, null, "", "", "", "", ActivityLog.INVALIDLOGID);
                }
                return ReturnDataState.CreateErrorState();
            }
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();

            string urlString = await getTerrGeolLink(projectId, terrId);
            var httpClient = HttpClientInstanceAuth.Instance;
            var request = CommFunc.ConstructRESTAPIRequestFromURL(HttpMethod.Get, urlString);
            try
            {
                using var response = await httpClient.SendAsync(request, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                    return ReturnDataState.CreateCancelState();

                if (response != null)
                {
                    using (Stream dataStream = await response.Content.ReadAsStreamAsync())
                    {
                        using (StreamReader dataReader = new StreamReader(dataStream, Encoding.UTF8))
                        {
                            var dataReaderResult = await dataReader.ReadToEndAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                var json = JObject.Parse(dataReaderResult);
                                if (json is null)
                                    return ReturnDataState.CreateErrorState();

                                JToken payload = json["payload"]["geographies"];
                                JToken metadata = json["metadata"];
                                if (payload is null || metadata is null)
                                    return ReturnDataState.CreateErrorState();

                                return new TerritoryGeographiesState()
                                {
                                    meta = JsonConvert.DeserializeObject<AssignmentAlignedMetaData>(metadata.ToString()),
                                    geographies = JsonConvert.DeserializeObject<List<MTerritoryGeography>>(payload.ToString())
                                };
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                ActivityLog.updateActionLog("Error", "RequestCanceled", ex.Message, null, "", "", "", "", ActivityLog.INVALIDLOGID);
                return ReturnDataState.CreateCancelState();
            }
            catch (Exception exp)
            {
                string sInnerMsg = string.Empty;

                if (exp.InnerException != null)
                    sInnerMsg = String.Format("InnerExceptionMessage: {0}", exp.InnerException.Message);

                string urlFromRequest = string.Format("URI :{0}", UrlQueryUtils.CleanQueryParameterFromUri(urlString, "ses"));
                ActivityLog.updateActionLog("Error", "Communication error during Align requests", exp.Message, sInnerMsg, urlFromRequest, "", "", "", ActivityLog.INVALIDLOGID);
                return ReturnDataState.CreateErrorState();
            }
            finally
            {
                request?.Dispose();
            }
            return ReturnDataState.CreateErrorState();
        }

        /// <summary>
        /// Reads terrGeos.txt from the user folder in place of the server, with the same checks and
        /// parsing as GetTerritoryGeo and no exception handling.
        /// </summary>
        public static async Task<ReturnDataState> GetTerritoryGeoStub(string projectId, string terrId, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();
            if (!await CommFunc.AuthenticateIfNecessary())
            {
                if (CommFunc.ConnectionErrorMsg != null)
                {
                    ActivityLog.updateActionLog("Authenticate", "AuthFailed", CommFunc.ConnectionErrorMsg, null, "", "", "", "", ActivityLog.INVALIDLOGID);
                }
                return ReturnDataState.CreateErrorState();
            }
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();

            var outputFolder = CommonFolderPathProvider.VTransUserFolder;
            var file = Path.Combine(outputFolder, "terrGeos.txt");
            using Stream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            using (StreamReader dataReader = new StreamReader(fs, Encoding.UTF8))
            {
                var json = JObject.Parse(await dataReader.ReadToEndAsync());
                if (json is null)
                    return ReturnDataState.CreateErrorState();

                JToken payload = json["payload"]["geographies"];
                JToken metadata = json["metadata"];
                if (payload is null || metadata is null)
                    return ReturnDataState.CreateErrorState();

                return new TerritoryGeographiesState()
                {
                    meta = JsonConvert.DeserializeObject<AssignmentAlignedMetaData>(metadata.ToString()),
                    geographies = JsonConvert.DeserializeObject<List<MTerritoryGeography>>(payload.ToString())
                };
            }
        }

        /// <summary>
        /// Produces ".../api/v1/align/{project}/{territory}/geographys" plus the vault and language
        /// query, with both ids URL-encoded.
        /// </summary>
        private static async Task<string> getTerrGeolLink(string projectId, string terrId)
        {
            StringBuilder url = new StringBuilder();
            if (String.IsNullOrEmpty(CommFunc.McContext) || String.IsNullOrEmpty(CommFunc.McServer))
            {
                if (!await CommFunc.RefreshSessionForOnline())
                {
                    return null;
                }
            }

            url.Append(CommFunc.McServer).Append("/").Append(CommFunc.McContext).Append("/api/v1/align/")
                .Append(WebUtility.UrlEncode(projectId)).Append("/").Append(WebUtility.UrlEncode(terrId)).Append("/geographys");

            return AddAlignParameters(url.ToString());
        }

        #endregion

        /// <summary>
        /// Posts the edited assignments and geographies as challenges, to the submit endpoint when
        /// isSaveAndSubmit is true and to the save endpoint otherwise. A success response is read
        /// by ParsePayloadForErrors, which can still report failures item by item. Once the try is
        /// entered, the projects cache is cleared, so later tree reads fetch fresh data.
        /// </summary>
        public static async Task<ReturnDataState> SaveTerritoryChallengesAsync(string projectId, string terrId, string fieldForceId,
            List<MTerritoryAssignment> assignmentChallenges, List<MTerritoryGeography> geographyChallenges, CancellationToken cancellationToken, bool isSaveAndSubmit)
        {
            // Waits one second before anything else without using the token, so a cancellation is
            // noticed only after the delay.
            await Task.Delay(1000);
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();
            if (!await CommFunc.AuthenticateIfNecessary())
            {
                if (CommFunc.ConnectionErrorMsg != null)
                {
                    ActivityLog.updateActionLog("Authenticate", "AuthFailed", CommFunc.ConnectionErrorMsg, null, "", "", "", "", ActivityLog.INVALIDLOGID);
                }
                return ReturnDataState.CreateErrorState();
            }
            if (cancellationToken.IsCancellationRequested)
                return ReturnDataState.CreateCancelState();

            string urlString = await getTerrChallengesSaveLink(projectId, terrId, fieldForceId, isSaveAndSubmit);
            var httpClient = HttpClientInstanceAuth.Instance;
            var request = CommFunc.ConstructRESTAPIRequestFromURL(HttpMethod.Post, urlString);
            // The body is built before the try. An exception from
            // ConstructPayloadForTerritoryChallenges, such as from a null list, therefore reaches
            // the caller directly and skips the cache clear in finally.
            request.Content = new StringContent(ConstructPayloadForTerritoryChallenges(assignmentChallenges, geographyChallenges));
            // Set explicitly because StringContent created without a media type is labelled
            // text/plain.
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            try
            {
                using var response = await httpClient.SendAsync(request, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                    return ReturnDataState.CreateCancelState();

                if (response != null)
                {
                    using (Stream dataStream = await response.Content.ReadAsStreamAsync())
                    {
                        using (StreamReader dataReader = new StreamReader(dataStream, Encoding.UTF8))
                        {
                            var dataReaderResult = await dataReader.ReadToEndAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                var json = JObject.Parse(dataReaderResult);
                                if (json is null)
                                    return ReturnDataState.CreateErrorState();

                                // A success status only means the server answered; the status
                                // field in the body decides whether the save worked.
                                return ParsePayloadForErrors(json, assignmentChallenges, geographyChallenges);
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                ActivityLog.updateActionLog("Error", "RequestCanceled", ex.Message, null, "", "", "", "", ActivityLog.INVALIDLOGID);
                return ReturnDataState.CreateCancelState();
            }
            catch (Exception exp)
            {
                string sInnerMsg = string.Empty;

                if (exp.InnerException != null)
                    sInnerMsg = String.Format("InnerExceptionMessage: {0}", exp.InnerException.Message);

                string urlFromRequest = string.Format("URI: {0}", UrlQueryUtils.CleanQueryParameterFromUri(urlString, "ses"));
                ActivityLog.updateActionLog("Error", "Communication error during Align requests", exp.Message, sInnerMsg, urlFromRequest, "", "", "", ActivityLog.INVALIDLOGID);
                return ReturnDataState.CreateErrorState();
            }
            finally
            {
                request?.Dispose();
                // Placed in finally, so even a cancelled or failed save clears the cache; the
                // early returns above the try do not.
                ClearCache();
            }

            return ReturnDataState.CreateErrorState();
        }

        /// <summary>
        /// Compares "status" to "FAILURE" ignoring case, and any other value counts as success. On
        /// failure, each entry in payload.assignments and payload.geographies is turned into an id
        /// by the model's ParseIDFromErrorPayload. Those ids are collected in a
        /// ChallengeSaveErrors, which is returned in place of a plain success state. Example:
        /// status "failure" with two assignment entries and an empty geographies array adds two
        /// assignment error ids and no geography ids.
        /// </summary>
        private static ReturnDataState ParsePayloadForErrors(JObject jObject, List<MTerritoryAssignment> assignmentChallenges, List<MTerritoryGeography> geographyChallenges)
        {
            if (jObject["status"].ToString().ToUpper() == "FAILURE")
            {
                var saveErrors = new ChallengeSaveErrors();

                var assErrors = jObject["payload"]["assignments"].ToObject<List<Dictionary<string, object>>>();
                foreach (var e in assErrors)
                {
                    saveErrors.AssignmentErrorIDs.Add(MTerritoryAssignment.ParseIDFromErrorPayload(e));
                }
                var geoErrors = jObject["payload"]["geographies"].ToObject<List<Dictionary<string, object>>>();
                foreach (var e in geoErrors)
                {
                    saveErrors.GeographyErrorIDs.Add(MTerritoryGeography.ParseIDFromErrorPayload(e));
                }
                return saveErrors;
            }

            //Success!
            return new ReturnDataState() { Success = true };
        }

        /// <summary>
        /// Serializes to one JSON object of the form {"assignments":[...],"geographies":[...]}.
        /// Empty lists give empty arrays, and both lists must be non-null.
        /// </summary>
        private static string ConstructPayloadForTerritoryChallenges(List<MTerritoryAssignment> assignmentChallenges, List<MTerritoryGeography> geographyChallenges)
        {
            return JObject.FromObject(new
            {
                assignments = ConstructPayloadForChallenges(assignmentChallenges),
                geographies = ConstructPayloadForChallenges(geographyChallenges)
            }).ToString();
        }

        /// <summary>
        /// Each item supplies its own dictionary through
        /// IChallengableObject.ConstructChallengePayload, kept in input order. Both model lists go
        /// through this one method because the parameter is the interface sequence.
        /// </summary>
        private static List<Dictionary<string, object>> ConstructPayloadForChallenges(IEnumerable<IChallengableObject> challenges)
        {
            var payload = new List<Dictionary<string, object>>();
            foreach (var challenge in challenges)
            {
                payload.Add(challenge.ConstructChallengePayload());
            }
            return payload;
        }

        /// <summary>
        /// Starts the query string, so the url passed in must not already have one. Returns null
        /// when no vault integration id is set. Example: "x/projects" with id G, language "en-US"
        /// and fetchSubTerritories true becomes
        /// "x/projects?vaultGuid=G&amp;language=en-US&amp;fetchTerritories=true"; with no language
        /// the language pair is left out. The vault id is appended as stored, while the language is
        /// URL-encoded.
        /// </summary>
        internal static string AddAlignParameters(string url, bool fetchSubTerritories = false)
        {
            var uriBuilder = new StringBuilder(url);
            if (!string.IsNullOrEmpty(TortenexSettings.AlignVaultIntegrationId))
            {
                uriBuilder.Append("?vaultGuid=").Append(TortenexSettings.AlignVaultIntegrationId);
            }
            else
            {
                // exit early if no valid vault detected, the AddAlignParameters method should never be used if there is no align integration id
                // as this method is all about adding that.
                return null; 
            }

            if (!string.IsNullOrEmpty(LocalizationUtils.Language))
            {
                uriBuilder.Append("&language=").Append(WebUtility.UrlEncode(LocalizationUtils.Language));
            }

            if (fetchSubTerritories) uriBuilder.Append("&fetchTerritories=").Append("true");
            return uriBuilder.ToString();
        } 
        #endregion
    }
}
