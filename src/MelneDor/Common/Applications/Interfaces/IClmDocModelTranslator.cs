/*
 * Translates object and field names into doc-model names and field values into object-model
 * results with a status. It also reports object support.
 */
namespace MelneDor.Common.Applications.Interfaces;

public interface IClmDocModelTranslator
{
    bool IsSupportedObject(string objectName);
    bool IsSupportedViaCustomFieldOnly(string objectName);
    string ObjectToDocModel(string objectName);
    string FieldToDocModel(string objectName, string fieldName);
    IFieldValueToObjectModelResult FieldValueToObjectModel(string objectName, string fieldName, string fieldValue);
}
