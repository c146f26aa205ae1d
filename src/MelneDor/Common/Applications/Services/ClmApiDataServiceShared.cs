/*
 * Validates attachment metadata against a size limit and an allowed MIME type, and rewrites query
 * text from a contains(...) form to SQL IN (...). Attachments accept text/plain by default, but
 * three HTML file fields of approved_document__v accept only text/html.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Models.Services;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Applications.Services;

public static class ClmApiDataServiceShared
{
    /// <summary>
    /// A size equal to this limit passes; only larger sizes are rejected.
    /// </summary>
    public const long MAX_FILE_SIZE = 1258291;

    private const string DefaultAllowedMimeType = "text/plain";

    internal static readonly string[] ALLOWED_APPROVED_DOC_ATTACH_FIELDS =
    [
        "email_html_file__v",
        "email_template_fragment_html_file__v",
        "email_fragment_html_file__v"
    ];

    internal static readonly HashSet<string> ALLOWED_APPROVED_DOC_ATTACH_MIME_TYPES = new(StringComparer.OrdinalIgnoreCase)
    {
        "text/html"
    };

    public static AttachmentFieldValidationResult ValidateAttachmentFieldMeta(string objectName, AttachmentFieldMetadata meta)
    {
        // Size is checked before type, so a file that is both too large and of the wrong type
        // reports OverMaxSize.
        if (meta.FileSize > MAX_FILE_SIZE) {
            return AttachmentFieldValidationResult.OverMaxSize;
        }

        if (!IsSupportedMimeType(objectName, meta.FieldName, meta.MimeType)) {
            return AttachmentFieldValidationResult.WrongFileType;
        }

        return AttachmentFieldValidationResult.NoErrors;
    }

    private static bool IsSupportedMimeType(string objectName, string fieldName, string mimeType)
    {
        if (mimeType == null) {
            return false;
        }

        // Approved docs HTML attachments may be HTML content, so allow text/html for those specific fields.
        if (objectName == "approved_document__v" && ALLOWED_APPROVED_DOC_ATTACH_FIELDS.Contains(fieldName)) {
            // For these fields text/plain is rejected; the MIME set ignores case, but the object
            // and field names must match exactly.
            return ALLOWED_APPROVED_DOC_ATTACH_MIME_TYPES.Contains(mimeType);
        }

        return mimeType.IsSameAs(DefaultAllowedMimeType);
    }

    public static string EnsureSQLNotation(string query)
    {
        var result = query;
        try {
            // The pattern needs a leading space, so "Id contains ('a')" becomes "Id IN ('a')",
            // while a query that begins with contains is left as is. If the regex throws, the
            // error is logged and the query is returned unchanged.
            var containsMatch = System.Text.RegularExpressions.Regex.Match(result, @" contains\s*\(", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (containsMatch.Success) {
                result = System.Text.RegularExpressions.Regex.Replace(result, @" contains\s*\(", " IN (", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
        }
        catch (Exception ex) {
            ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
        }
        return result;
    }
}
