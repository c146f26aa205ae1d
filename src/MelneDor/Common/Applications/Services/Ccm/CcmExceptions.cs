/*
 * Maps a conversions payload's hyphenated JSON keys onto nested dictionary and list types, and
 * provides a service that loads that payload as a raw string. The service's Initialize method
 * checks authentication and lets only one call run at a time. It then tries the REST endpoint up
 * to twice, copying each accepted response to a local file. If both attempts fail, it reads the
 * last saved file instead. Success is announced through a replaying observable that also drives
 * IsInitialized. Callers must see IsInitialized true before reading ExceptionJson, or that getter
 * throws.
 */
using Metadata;
using Newtonsoft.Json;
using ReactiveUI;
using System.Collections.Generic;
using SeltaVo;
using SeltaVo.Service;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Services.Options;
using MelneDor.Common.Wrappers;
using System.Reactive.Subjects;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reactive;
using System;
using System.Net.Http.Headers;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers.Exceptions;
using MelneDor.Common.Commands;
using MelneDor.Common.Constants;
using MelneDor.Common.Utils.Authentication;
using Newtonsoft.Json.Linq;
using MelneDor.Common.Utils.Network;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using System.Reactive.Linq;
using System.IO;

namespace MelneDor.Common.Applications.Services.Ccm
{
    /// <summary>
    /// Each property is bound by JsonProperty to a hyphenated key, so renaming a C# property is
    /// safe but changing an attribute string breaks binding; a key absent from the JSON leaves its
    /// property null.
    /// </summary>
    public class CcmExceptions
    {
        [JsonProperty("object")]
        public Dictionary<string, string> Objects { get; set; }

        [JsonProperty("default-field")]
        public Dictionary<string, string> DefaultFields { get; set; }

        [JsonProperty("excluded-field")]
        public List<string> ExcludedFields { get; set; }

        [JsonProperty("field")]
        public Dictionary<string, Dictionary<string, string>> Fields { get; set; }

        [JsonProperty("picklist-values")]
        public Dictionary<string, Dictionary<string, string>> PicklistValues { get; set; }

        [JsonProperty("object-type-api-names")]
        public Dictionary<string, Dictionary<string, string>> ObjectTypeApiNames { get; set; }

        /// <summary>
        /// Each relationship key maps to its own pair of inbound and outbound string maps rather
        /// than to a single string.
        /// </summary>
        [JsonProperty("relationship")]
        public Dictionary<string, RelationshipExceptions> Relationships { get; set; }

        [JsonProperty("action")]
        public Dictionary<string, Dictionary<string, string>> Actions { get; set; }

        /// <summary>
        /// Unlike most members this is one object, not a keyed collection.
        /// </summary>
        [JsonProperty("remapped")]
        public RemappedExceptions Remapped { get; set; }

        [JsonProperty("metadata-in-data")]
        public Dictionary<string, MetadataInData> MetadataInData { get; set; }

        [JsonProperty("picklist")]
        public Dictionary<string, Dictionary<string, string>> Picklist { get; set; }

        [JsonProperty("setting-objects")]
        public List<string> SettingObjects { get; set; }
    }

    public class RelationshipExceptions
    {
        [JsonProperty("inbound")]
        public Dictionary<string, string> Inbound { get; set; }

        [JsonProperty("outbound")]
        public Dictionary<string, string> Outbound { get; set; }
    }

    public class RemappedExceptions
    {
        [JsonProperty("default-field")]
        public Dictionary<string, string> DefaultField { get; set; }

        /// <summary>
        /// Three levels deep: an outer key, an inner key, then a list of strings, so lookups need
        /// two keys before reaching values.
        /// </summary>
        [JsonProperty("field")]
        public Dictionary<string, Dictionary<string, List<string>>> Field { get; set; }
    }

    public class MetadataInData
    {
        [JsonProperty("object-dot-field")]
        public List<string> ObjectDotField { get; set; }

        [JsonProperty("object")]
        public List<string> Object { get; set; }

        [JsonProperty("field")]
        public Dictionary<string, string> Field { get; set; }

        [JsonProperty("field-by-object-ref")]
        public Dictionary<string, string> FieldByObjectRef { get; set; }

        [JsonProperty("inbound-relationship")]
        public Dictionary<string, string> InboundRelationship { get; set; }

        [JsonProperty("picklist")]
        public Dictionary<string, string> Picklist { get; set; }

        [JsonProperty("object-type")]
        public Dictionary<string, string> ObjectType { get; set; }
    }

    /// <summary>
    /// The service keeps the response as the unparsed JSON string and hands that string to
    /// consumers through ExceptionJson.
    /// </summary>
    public class CcmTranslatorExceptionService : ReactiveObject, ICcmTranslatorExceptionService, IDisposable
    {
        /// <summary>
        /// Reads false until the subject has emitted true at least once.
        /// </summary>
        public bool IsInitialized => _IsInitialized?.Value ?? false;
        public IObservable<bool> OnInitialized { get; }

        /// <summary>
        /// The loop below runs retryIndex 0 and 1, so this bounds the total number of HTTP attempts
        /// at two, not two extra tries after a first one.
        /// </summary>
        private const int EndpointRetryCount = 2;
        private const string TranslatorExceptionEndpointVersion = "v23.3";
        /// <summary>
        /// Replaying means a subscriber that arrives after a successful Initialize still receives
        /// true immediately.
        /// </summary>
        private readonly ReplaySubject<bool> _initializedSubject = new ReplaySubject<bool>();
        private readonly ObservableAsPropertyHelper<bool> _IsInitialized;
        private readonly HttpClientWithProxyCredentials _httpClient = HttpClientInstanceAuto.Instance;
        private readonly SessionContextProvider _sessionContextProvider;
        private readonly ILogWrapper _logger;
        private const string backupFileName = "merged-exceptions.json";

        /// <summary>
        /// A blank value means nothing is loaded yet; Initialize skips the network entirely once
        /// this holds non-blank text.
        /// </summary>
        private string _exceptionJson = string.Empty;
        /// <summary>
        /// Set and tested only under _initializationLock so that two concurrent Initialize calls
        /// cannot both start fetching.
        /// </summary>
        private bool _isInitializing;
        private readonly object _initializationLock = new object();

        public CcmTranslatorExceptionService(SessionContextProvider sessionContextProvider, ILogWrapper logger)
        {
            _sessionContextProvider = sessionContextProvider;
            _logger = logger;

            OnInitialized = _initializedSubject.AsObservable();
            // Binds IsInitialized to OnInitialized, so the property changes only when the subject
            // emits.
            _IsInitialized = OnInitialized.ToProperty(this, x => x.IsInitialized);
        }

        public string ExceptionJson
        {
            get
            {
                if (!IsInitialized)
                {
                    throw new UninitializedException("Check IsInitialized before requesting ExceptionJson");
                }
                return _exceptionJson;
            }
        }

        /// <summary>
        /// Returns true when JSON is already held, fetched, or read from the backup file; returns
        /// false when authentication fails, another call is already running, or every source fails.
        /// </summary>
        public async Task<bool> Initialize()
        {
            bool isInitialized = false;
            bool ownsInitialization = false;

            // Authentication is checked before taking the lock, so a failed check never marks
            // initialization as in progress.
            if (!await ServiceLocator.Current.GetInstance<IAuthService>().EnsureAuthenticated(false))
            {
                return isInitialized;
            }

            try
            {
                lock (_initializationLock)
                {
                    // A concurrent caller gets false at once rather than waiting, even if the
                    // running call later succeeds.
                    if (_isInitializing)
                    {
                        return false;
                    }

                    _isInitializing = true;
                    ownsInitialization = true;
                }

                // When JSON is already held this is true, the fetch is skipped, and true is
                // emitted again below.
                isInitialized = !string.IsNullOrWhiteSpace(_exceptionJson);
                if (string.IsNullOrWhiteSpace(_exceptionJson))
                {
                    for (var retryIndex = 0; !isInitialized && retryIndex < EndpointRetryCount; retryIndex++)
                    {
                        try
                        {
                            // Produces "{EndPoint}/v23.3/app/vaultcrm/metadata/conversions" from
                            // the current session's REST parameters.
                            var curEndpoint = _sessionContextProvider.AuthContext?.RestApiParams?.EndPoint + "/" + TranslatorExceptionEndpointVersion + "/app/vaultcrm/metadata/conversions";
                            var request = new HttpRequestMessage
                            {
                                Method = HttpMethod.Get,
                                RequestUri = new Uri(curEndpoint),
                                Headers = { { "Authorization", _sessionContextProvider?.AuthContext?.RestApiParams?.SecurityToken } }
                            };
                            // Sent synchronously on the shared client; any exception from here on
                            // is caught per attempt and uses up one of the two tries.
                            var responseMessage = _httpClient.Send(request);
                            responseMessage.EnsureSuccessStatusCode();
                            var exceptionResponse = await responseMessage.Content.ReadAsStringAsync();
                            var jsonResponse = JObject.Parse(exceptionResponse);
                            var data = jsonResponse.Value<JObject>("data");
                            var responseStatus = jsonResponse.Value<string>("responseStatus");
                            // Accepts the response only when it has a top-level "data" object and
                            // responseStatus is not FAILURE in any letter case; a missing
                            // responseStatus passes this test.
                            if (data != null && !string.Equals(responseStatus, "FAILURE", StringComparison.OrdinalIgnoreCase))
                            {
                                // The whole response body is stored, wrapper included, not only
                                // the "data" object.
                                _exceptionJson = exceptionResponse;
                                // Saving failures are only logged, so a good fetch still counts as
                                // success even when the backup cannot be written.
                                SaveExceptionsJsonToFile();
                                isInitialized = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error($"Failed to retrieve CcmTranslator Exceptions: {ex}, Retry Index: {retryIndex}");
                        }
                    }
                    if (!isInitialized)
                    {
                        _logger.Error($"Failed to retrieve CcmTranslator Exceptions after {EndpointRetryCount} retries. Fallback to hardcoded sample exceptions file.");
                        // Falls back to whatever the last successful fetch saved, or the file
                        // shipped with the app.
                        isInitialized = LoadExceptionsJsonFromFile();
                    }
                }

                if (isInitialized)
                {
                    // Nothing is emitted on failure, so OnInitialized subscribers keep waiting for
                    // a later successful call.
                    _initializedSubject.OnNext(true);
                }
            }
            catch (Exception exception)
            {
                _logger.Error($"Failed to initialize CcmTranslatorExceptionService: {exception}");
            }
            finally
            {
                // Only the call that set the flag clears it, so a rejected concurrent call cannot
                // reset the running call's guard.
                if (ownsInitialization)
                {
                    _isInitializing = false;
                }
            }

            return isInitialized;
        }

        /// <summary>
        /// Disposes the subject and the property helper that this instance created itself.
        /// </summary>
        public void Dispose()
        {
            _initializedSubject?.Dispose();
            // The client comes from a shared static instance, so it is left for its owner to
            // dispose.
            _IsInitialized?.Dispose();
        }

        /// <summary>
        /// Reads AppRootFolder/Assets/CcmTranslator/merged-exceptions.json into _exceptionJson; any
        /// read error is logged and returns false.
        /// </summary>
        private bool LoadExceptionsJsonFromFile()
        {
            try
            {
                var filesystem = ServiceLocator.Current.GetInstance<IFileSystemService>();
                var targetPath = filesystem.BuildPath(filesystem.AppRootFolder, "Assets", "CcmTranslator", backupFileName);
                if (!string.IsNullOrWhiteSpace(targetPath))
                {
                    using var f = File.OpenRead(targetPath);
                    using var sr = new StreamReader(f);
                    _exceptionJson = sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
                _logger.Error($"Failed to retrieve backup CcmTranslator exceptions from file.");
                return false;
            }
            return true;
        }
        private void SaveExceptionsJsonToFile()
        {
            try
            {
                var filesystem = ServiceLocator.Current.GetInstance<IFileSystemService>();
                // Same path the loader reads, so each accepted fetch replaces the fallback used on
                // the next failed start.
                var targetPath = filesystem.BuildPath(filesystem.AppRootFolder, "Assets", "CcmTranslator", backupFileName);
                if (!string.IsNullOrWhiteSpace(targetPath))
                {
                    File.WriteAllText(targetPath, _exceptionJson);
                }
            }
            catch (Exception)
            {
                _logger.Error($"Failed to save data to backup CcmTranslator exceptions file: merged-exceptions.json.");
            }
        }
    }
}
