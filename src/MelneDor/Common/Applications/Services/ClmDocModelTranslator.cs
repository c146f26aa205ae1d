/*
 * Translates CLM object and field names into a documents-based model when the CLM document model
 * setting is on, and converts keyword and website record ids into the values stored on documents.
 * Object and field translations come from case-insensitive in-memory tables that the constructor
 * builds. Custom __c fields that reference clm_presentation__v or key_message__v are translated
 * through object metadata to a paired doc_ field. FieldValueToObjectModel combines
 * ObjectToDocModel and FieldToDocModel, then reads local database tables to convert the value.
 */
using CommonServiceLocator;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Service;
using CMap = System.Collections.Generic.Dictionary<string, string>;

namespace MelneDor.Common.Applications.Services;

/// <summary>
/// Objects maps a source object to its target model name, and Fields maps a source object to its
/// own field translation table. The JSON names are declared, but here LoadTranslations fills both
/// in code.
/// </summary>
internal class ClmDocModelTranslations
{
    [JsonProperty("object")]
    public IReadOnlyDictionary<string, string>? Objects { get; set; }

    [JsonProperty("field")]
    public IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>>? Fields { get; set; }
}

/// <summary>
/// Status starts as NoOp; the status-only constructor leaves FieldValue null, while the value
/// constructor defaults to Success.
/// </summary>
public class FieldValueToObjectModelResult : IFieldValueToObjectModelResult
{
    public FieldValueToObjectModelStatus Status { get; set; } = FieldValueToObjectModelStatus.NoOp;

    public FieldValueToObjectModelResult(FieldValueToObjectModelStatus status) { Status = status; }

    public FieldValueToObjectModelResult(string fieldValue, FieldValueToObjectModelStatus status = FieldValueToObjectModelStatus.Success)
    {
        FieldValue = fieldValue;
        Status = status;
    }

    public string FieldValue { get; set; }
}

public class ClmDocModelTranslator : IClmDocModelTranslator
{
    private readonly ILogWrapper _logger;
    private readonly IMetadataProvider _metadataProvider;
    private readonly IDataBaseService _databaseService;
    private ClmDocModelTranslations _translations;

    /// <summary>
    /// Read anew on every access, so each translation call sees the current setting without a new
    /// translator.
    /// </summary>
    private bool IsClmDocModelEnabled => ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();

    public bool IsSupportedObject(string objectName)
    {
        // Unlike the translation methods, this ignores the enabled setting. For objects outside
        // the static table it inspects every field through metadata.
        return !string.IsNullOrWhiteSpace(objectName) && (IsStaticDocModelObject(objectName) || HasTranslatableCustomReferenceField(objectName));
    }

    public bool IsSupportedViaCustomFieldOnly(string objectName)
    {
        return !string.IsNullOrWhiteSpace(objectName) && !IsStaticDocModelObject(objectName) && HasTranslatableCustomReferenceField(objectName);
    }

    private bool IsStaticDocModelObject(string objectName)
    {
        // The lookup ignores case because Objects is built with OrdinalIgnoreCase.
        return _translations?.Objects.ContainsKey(objectName) ?? false;
    }

    public ClmDocModelTranslator()
    {
        _logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
        _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        _databaseService = ServiceLocator.Current.GetInstance<IDataBaseService>();

        // Must run in the constructor, because all lookups read _translations.
        LoadTranslations();
    }

    /// <summary>
    /// Only clm_presentation__v and key_message__v map to documents. The other objects map to
    /// themselves, so they count as static objects and keep their names while their reference
    /// fields are still renamed. Field tables are keyed by source object, e.g. call_clickstream__v
    /// plus key_message__v gives slide_document__v.
    /// </summary>
    private void LoadTranslations()
    {
        // lookup tables for objects and fields
        _translations = new ClmDocModelTranslations {
            Objects = new CMap(StringComparer.OrdinalIgnoreCase) {
                // convert static references to 'documents'
                { "clm_presentation__v", "documents" },
                { "key_message__v", "documents" },

                // these objects are not converted to the 'documents' model; only their field translations are defined below.
                { "call2_key_message__v", "call2_key_message__v" },
                { "multichannel_activity_line__v", "multichannel_activity_line__v" },
                { "call_clickstream__v", "call_clickstream__v" },
                { "content_preference__v", "content_preference__v" },
                { "call_objective__v", "call_objective__v" }
            },
            Fields = new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.OrdinalIgnoreCase) {
                // convert 'documents' fields to specific field references
                { "clm_presentation__v", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    // static references to the 'documents' fields
                    { "product__v", "detail_product__v" },
                    { "description__v", "title__v" },
                    { "type__v", "presentation_type__v" },
                    // support of the clm_presentation status change
                    { "clm_presentation_status__v", "status__v" },
                    // this will be converted with ValueToObject conversion to 'documents' comma-separated list of keywords
                    { "keywords__v", "keyword__v" }
                } },
                { "key_message__v", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    // static references to the 'documents' fields
                    { "product__v", "detail_product__v" },
                    { "description__v", "title__v" },
                    // support of keyMessage status change
                    { "key_message_status__v", "status__v" },
                    // this will be converted with ValueToObject conversion a comma-separated list of keywords: 'documents.keyword__v'
                    { "keywords__v", "keyword__v" }
                } },
                // these objects are not converted to the 'documents' model; only their fields are translated.
                { "call2_key_message__v", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "clm_presentation__v", "presentation_binder__v" },
                    { "key_message__v", "slide_document__v" }
                } },
                { "multichannel_activity_line__v", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "clm_presentation__v", "presentation_binder__v" },
                    { "key_message__v", "slide_document__v" }
                } },
                { "call_clickstream__v", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "key_message__v", "slide_document__v" }
                } },
                { "content_preference__v", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "clm_presentation__v", "preference_document__v" }
                } },
                { "call_objective__v", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "clm_presentation__v", "presentation_binder__v" }
                } }
            }
        };
    }

    /// <summary>
    /// Returns null when either key is missing, so callers fall through to the next strategy.
    /// </summary>
    private static string GetValueFromDictionaries(IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> dictionaries, string mainKey, string subKey)
    {
        if (dictionaries.TryGetValue(mainKey, out var subDictionary) && subDictionary.TryGetValue(subKey, out var val)) {
            return val;
        }
        return null;
    }

    public string ObjectToDocModel(string objectName)
    {
        // When the setting is off, the input is returned as given, even null or blank; when it is
        // on, a blank name gives null.
        if (!IsClmDocModelEnabled) {
            return objectName;
        }

        if (string.IsNullOrWhiteSpace(objectName)) {
            return null;
        }

        // An unlisted object keeps its name; for example, "KEY_MESSAGE__V" becomes "documents"
        // because the table ignores case.
        if (_translations.Objects.TryGetValue(objectName, out var translatedObject) && !string.IsNullOrEmpty(translatedObject)) {
            return translatedObject;
        }

        return objectName;
    }

    /// <summary>
    /// Tries the static field table first, then a custom doc_ pairing, and otherwise returns
    /// fieldName unchanged. For example, (call2_key_message__v, clm_presentation__v) gives
    /// presentation_binder__v.
    /// </summary>
    public string FieldToDocModel(string objectName, string fieldName)
    {
        if (!IsClmDocModelEnabled) {
            return fieldName;
        }

        if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(fieldName)) {
            return fieldName;
        }

        var translatedField = GetValueFromDictionaries(_translations.Fields, objectName, fieldName);
        if (!string.IsNullOrEmpty(translatedField)) {
            return translatedField;
        }

        var customDocField = GetCustomDocReferenceField(objectName, fieldName);
        if (!string.IsNullOrEmpty(customDocField)) {
            return customDocField;
        }

        return fieldName;
    }

    private string GetCustomDocReferenceField(string objectName, string fieldName)
    {
        // Only custom __c fields qualify. Fields that already start with doc_ are excluded so the
        // paired field is not itself translated to doc_doc_....
        if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(fieldName) || !fieldName.EndsWith("__c", StringComparison.OrdinalIgnoreCase) || fieldName.StartsWith("doc_", StringComparison.OrdinalIgnoreCase)) {
            return null;
        }

        var meta = _metadataProvider.GetObjectField(fieldName, objectName);
        // The source field must reference one of the two CLM objects; any other reference, or
        // missing metadata, means no translation.
        if (meta == null || (!string.Equals(meta.ReferenceTo, "clm_presentation__v", StringComparison.OrdinalIgnoreCase) && !string.Equals(meta.ReferenceTo, "key_message__v", StringComparison.OrdinalIgnoreCase))) {
            return null;
        }

        // Example: if my_pres__c references clm_presentation__v and doc_my_pres__c exists on the
        // same object and references documents, the result is doc_my_pres__c.
        var docFieldName = "doc_" + fieldName;
        var docMeta = _metadataProvider.GetObjectField(docFieldName, objectName);
        if (docMeta != null && string.Equals(docMeta.ReferenceTo, "documents", StringComparison.OrdinalIgnoreCase)) {
            return docFieldName;
        }

        return null;
    }

    private bool HasTranslatableCustomReferenceField(string objectName)
    {
        var objectFields = _metadataProvider.GetObjectFields(objectName);
        // Each field costs another metadata lookup inside GetCustomDocReferenceField.
        return objectFields != null && objectFields.Any(field => GetCustomDocReferenceField(objectName, field.Name) != null);
    }

    public IFieldValueToObjectModelResult FieldValueToObjectModel(string objectName, string fieldName, string fieldValue)
    {
        // Blank names are reported as IncorrectParameters before the value is examined.
        if (string.IsNullOrWhiteSpace(objectName) || string.IsNullOrWhiteSpace(fieldName)) {
            return new FieldValueToObjectModelResult(FieldValueToObjectModelStatus.IncorrectParameters);
        }

        if (string.IsNullOrWhiteSpace(fieldValue)) {
            return new FieldValueToObjectModelResult(FieldValueToObjectModelStatus.NoOp);
        }

        // Both calls honour the enabled setting. When it is off, objModel equals objectName, and
        // the object checks below then require clm_presentation__v or key_message__v, so the
        // result is NoOp.
        var objModel = ObjectToDocModel(objectName);
        var fieldModel = FieldToDocModel(objectName, fieldName);

        // mapping values from object model to doc model is needed ONLY for 'documents'
        if (objModel == "documents") {
            // handle 'keywords__v' in clm_presentation and key_message objects
            // keywords must be mapped from keyword__v record ids to the actual keyword names stored in 'documents.keyword__v'
            if (fieldModel is "keyword__v" or "url__v") {
                // The object names here are compared exactly, while fieldName ignores case. If the
                // keyword__v table is missing, control reaches the url__v branch, which fails for
                // a keywords field, so the result is NoOp.
                if ((objectName == "clm_presentation__v" || objectName == "key_message__v") && string.Equals(fieldName, "keywords__v", StringComparison.OrdinalIgnoreCase) &&
                    _databaseService.DoesTableExist(_databaseService.MainDbConn, "keyword__v")) {
                    // Keywords with no name are skipped, so an id pointing to one later causes
                    // ConversionFailure. If ids repeat in the table, the last row wins.
                    var keywordMap = new Dictionary<string, string>();
                    foreach (var keyword in _databaseService.QueryTable<MKeyword>(_databaseService.MainDbConn, "keyword__v")) {
                        if (keyword.name__v.IsSomething()) {
                            keywordMap[keyword.id] = keyword.name__v;
                        }
                    }

                    var docKeywords = new List<string>();
                    // Example: "k1; k2;" with k1 named Alpha and k2 named Beta gives "Alpha,Beta".
                    // A single unknown id fails the whole value, and a value such as ";;" gives
                    // Success with an empty string.
                    foreach (var objKeywordId in fieldValue.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
                        if (keywordMap.TryGetValue(objKeywordId, out var keywordName)) {
                            docKeywords.Add(keywordName);
                        }
                        else {
                            return new FieldValueToObjectModelResult(FieldValueToObjectModelStatus.ConversionFailure);
                        }
                    }

                    // Names are joined by commas with no spaces or quotes, in input order and with
                    // duplicates kept.
                    var quoatedParameters = string.Join(',', docKeywords);
                    return new FieldValueToObjectModelResult(quoatedParameters);
                }
                else if (objectName == "clm_presentation__v" || objectName == "key_message__v") {
                    // handle 'url__v' in clm_presentation and key_message objects
                    // similarly to the 'keywords__v' (above), 'url__v' has to be 'mapped' from the reference record id to the 'url__v' value itself
                    if (string.Equals(fieldName, "url__v", StringComparison.OrdinalIgnoreCase) && _databaseService.DoesTableExist(_databaseService.MainDbConn, "website__v")) {
                        // The field model stays url__v because neither static table lists it and
                        // it does not end in __c.
                        var websiteMap = new Dictionary<string, string>();
                        foreach (var website in _databaseService.QueryTable<MWebsite>(_databaseService.MainDbConn, "website__v")) {
                            if (website.url__v.IsSomething()) {
                                websiteMap[website.id] = website.url__v;
                            }
                        }

                        // The whole fieldValue is used as one id, without trimming or splitting.
                        if (websiteMap.TryGetValue(fieldValue, out var websiteUrl)) {
                            return new FieldValueToObjectModelResult(websiteUrl, FieldValueToObjectModelStatus.Success);
                        }

                        return new FieldValueToObjectModelResult(FieldValueToObjectModelStatus.ConversionFailure);
                    }
                }
            }
        }

        // Reached for non-documents objects, for other fields, and when the needed table is
        // missing.
        return new FieldValueToObjectModelResult(FieldValueToObjectModelStatus.NoOp);
    }
}
