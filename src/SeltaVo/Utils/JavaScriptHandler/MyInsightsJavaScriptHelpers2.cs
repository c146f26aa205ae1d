using HtmlAgilityPack;
using Newtonsoft.Json;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;

namespace SeltaVo.Utils.JavaScriptHandler;

/// <summary>
/// Abstract base for request handlers built from a parsed JSON payload. It exposes the payload's
/// object, command, messageId and fields through properties, and each subclass does its work in
/// RunRequest. Fields are parsed once from the payload's "fields" entry and cached, so later
/// setFieldValue writes go into that cached dictionary. The GetFailJsonResponse override adds the
/// request's messageId to every error built through setError, so the page can match an error to its
/// request. The static ParseJsonRequest turns raw text into the payload dictionary these handlers
/// take.
/// </summary>
public abstract class MyInsightsJavaScriptHelpers2 : MyInsightsJavaScriptHelpers, IMyInsightsJavaScriptHelpers2
{
    public const string OBJECT_FIELD_NAME             = "object";
    public const string FIELDS_FIELD_NAME             = "fields";
    public const string MESSAGEID_FIELD_NAME          = "messageId";
    public const string ID_FIELD_NAME                 = "id";
    public const string POSTMESSAGE_CALLBACK_NAME     = "postMessage";
    public const string TOKEN_JSON_KEY = "tokens";
    public const string SUCCESS_JSON_KEY = "success";

    /// <summary>
    /// May be null. Every payload accessor then returns null, and getRequestPayloadString returns
    /// an empty string.
    /// </summary>
    protected Dictionary<string, object>? _requestPayload;
    protected IJavaScriptHelpersManager? _javaScriptHelpersManager;
    protected IDataService? _dataSrc;
    /// <summary>
    /// Null until the first successful parse. A failed parse leaves it null, so the next access
    /// tries again.
    /// </summary>
    private Dictionary<string, object>? _fields;
    public abstract Task RunRequest();

    public virtual string? ObjectName => getPayloadValue(OBJECT_FIELD_NAME)?.ToString();
    
    /// <summary>
    /// Read from the payload again on each access, not cached.
    /// </summary>
    public int? MessageId => getMessageId();
    
    public string? Command => getCommand();
    
    /// <summary>
    /// When parsing fails, a new empty dictionary is returned on each access. Writes made to that
    /// dictionary are not kept.
    /// </summary>
    public Dictionary<string, object> Fields => getFields() ?? new Dictionary<string, object>();
    
    public string? ReportId { get; set; }
    public string? ReportName { get; set; }

    public MyInsightsJavaScriptHelpers2()
    {
    }

    public MyInsightsJavaScriptHelpers2(Dictionary<string, object> requestPayload, IJavaScriptHelpersManager? javaScriptHelpersManager, IDataService? dataSrc)
    {
        this._requestPayload = requestPayload;
        this._javaScriptHelpersManager = javaScriptHelpersManager;
        this._dataSrc = dataSrc;
    }

    /// <summary>
    /// The caller's dictionary is changed in place, or created when null. An existing messageId
    /// entry is left as it is.
    /// </summary>
    public override string GetFailJsonResponse(string msg, string errorCode, Dictionary<string, object>? additionalValues = null)
    {
        if (MessageId.HasValue)
        {
            additionalValues ??= new Dictionary<string, object>();

            if (!additionalValues.ContainsKey(MESSAGEID_FIELDNAME))
            {
                additionalValues.Add(MESSAGEID_FIELDNAME, MessageId.Value);
            }
        }
        return JavaScriptHelpers.GetFailJsonResponse(msg, errorCode, additionalValues);
    }
    
    /// <summary>
    /// Only the first non-blank character is checked. For example, "  {\"a\":1}" passes and "[1]"
    /// fails, and the content is not validated here.
    /// </summary>
    public static bool IsJsonRequest(string? request)
    {
        return !string.IsNullOrEmpty(request) && request.Trim().StartsWith('{');
    }

    public static Dictionary<string, object>? ParseJsonRequest(string? request)
    {
        // Non-object text returns null without attempting a parse. Malformed JSON is logged and
        // also returns null.
        if (!IsJsonRequest(request))
        {
            return null;
        }

        try
        {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(request);
        }
        catch (Exception e)
        {
            Logger.WriteException("ParseJsonRequest", e);
            return null;
        }
    }

    private string? getCommand()
    {
        return getPayloadValue("command")?.ToString();
    }

    private int? getMessageId()
    {
        var messageIdVal = getPayloadValue("messageId");
        if (messageIdVal != null)
        {
            try
            {
                // Newtonsoft stores JSON integers as Int64, and Convert also accepts numeric
                // strings, so both 42 and "42" give 42. A fractional 3.7 rounds to 4. Non-numeric
                // or out-of-range values fall to the catch and give null.
                return Convert.ToInt32(messageIdVal);
            }
            catch
            {
                // ignored
            }
        }

        return null;
    }

    private Dictionary<string, object>? getFields()
    {
        if (_fields == null)
        {
            try
            {
                var fldValues = getPayloadValue(FIELDS_FIELD_NAME);
                // A nested object's ToString yields its JSON text, and a string value is parsed as
                // JSON text. A missing entry, or text that is not a JSON object, leaves _fields
                // null.
                _fields = JsonConvert.DeserializeObject<Dictionary<string, object>>(fldValues?.ToString() ?? string.Empty);
            }
            catch (Exception e)
            {
                Logger.WriteException("getFields", e);
            }
        }

        return _fields;
    }
    
    protected void setFieldValue(string key, object FildValue)
    {
        // Writes go only to a parsed fields dictionary. Existing keys are never overwritten, so
        // the first value wins. When fields failed to parse, nothing is written.
        if (getFields() != null && !string.IsNullOrEmpty(key) && !_fields!.ContainsKey(key))
        {
            _fields[key] = FildValue;
        }
    }

    /// <summary>
    /// Looks the name up through the Fields property, so the first call here triggers the same
    /// parse and cache.
    /// </summary>
    protected object? getFieldValue(string fieldName)
    {
        if (string.IsNullOrEmpty(fieldName))
        {
            return null;
        }

        if (Fields!.ContainsKey(fieldName))
        {
            return Fields[fieldName];
        }
        return null;
    }
    
    /// <summary>
    /// Returns null for a null payload or a missing key. It also returns null when the key is
    /// present with a null value.
    /// </summary>
    protected object? getPayloadValue(string key)
    {
        if (_requestPayload == null || !_requestPayload.ContainsKey(key))
        {
            return null;
        }
        return _requestPayload[key];
    }

    /// <summary>
    /// Supplies the serialized request that error messages embed as an argument.
    /// </summary>
    public string getRequestPayloadString()
    {
        if (_requestPayload == null)
        {
            return string.Empty;
        }

        return JsonConvert.SerializeObject(_requestPayload);
    }
}
