using System;
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ValroNor.ObjectDefinitions;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Localization;
using SeltaVo.Repository;

namespace MelneDor.Common.Applications.Services.WebsiteUrlToken
{
    /// <summary>
    /// The resolver for the token defined for detail records fields
    /// </summary>
    public class UrlTokenObjectFieldResolver : IUrlTokenResolver
    {
        /// <summary>
        /// Translator from CcmTranslator for translating the component obj name and field name from server definition
        /// </summary>
        private ICcmTranslator _translator;
        /// <summary>
        /// Metadata provider, from the workflow context, to get the field information of the object
        /// </summary>
        private IMetadataProvider _metaDataProvider;
        /// <summary>
        /// Indicating if use general datetime format
        /// </summary>
        private readonly bool _generalDateTimeFormat = true;
        /// <summary>
        /// Dictionary of mapping from object name to object id, so the resolver can query
        /// from target database if there is no other reference to go
        /// </summary>
        private Dictionary<string, string> _objectIdPair;
        /// <summary>
        /// Create the object with dictionary of mapping from object name to object id
        /// </summary>
        /// <param name="ObjectIdPair"></param>
        public UrlTokenObjectFieldResolver(Dictionary<string, string> ObjectIdPair, IMetadataProvider metadataProvider, ICcmTranslator translator, bool generalDateTimeFormat = true)
        {
            _objectIdPair = ObjectIdPair ?? new Dictionary<string, string>();
            _metaDataProvider = metadataProvider;
            _translator = translator;
            _generalDateTimeFormat = generalDateTimeFormat;
        }
        /// <summary>
        /// Check if the token is supported. To be supported:
        /// 1) The token should be format of .Valut object.vault field<br></br>
        /// 2) Only the object in the dictionary _objectIdPair will be queried<br></br>
        /// 3) The field should exist
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool IsSupported(string token)
        {
            // Without metadata, a translator or at least one object id, nothing can be queried, so
            // every token is left for other resolvers.
            if (_metaDataProvider == null || _translator == null || !_objectIdPair.Any())
            {
                return false;
            }
            var (objName, fieldName, toObjName) = GetVaultObjNameAndVaultFieldName(token);
            if (objName.IsNothing() || fieldName.IsNothing())
            {
                return false;
            }
            //Check if object name match to the dictionary and the field existed
            if (!_objectIdPair.Keys.Contains(objName))
            {
                return false;
            }

            // A three-part token "object.relation.field" requires the relation field to exist on
            // the source object and the field to exist on the related object.
            if (objName.IsSomething() && toObjName.IsSomething() && fieldName.IsSomething())
            {
                if (_metaDataProvider.GetFieldDefn(objName, toObjName, true) != null)
                {
                    //for backward compatibility, handle the account__v relationship merge issue
                    string actualToObjName = HandleAcctRelationNameIfNeeded(objName, toObjName);
                    // The field is checked on the related object, with
                    // account__v.primary_parent__v mapped to account__v.
                    return _metaDataProvider.GetFieldDefn(actualToObjName, fieldName, true) != null;
                }
                return false;
            }
            else
            {
                return _metaDataProvider.GetFieldDefn(objName, fieldName, true) != null;
            }
        }
        /// <summary>
        /// Resolve one token and escape the data to be a URL format. As part of resolution logic, an escape will be performed,
        /// and get the escaped value.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public string ResolveToken(string token)
        {
            if (!IsSupported(token))
            {
                return null;
            }
            var rawData = ResolveTokenRaw(token);
            if (!rawData.IsSomething())
            {
                return rawData;
            }
            //Transform escaped chars to be URL valid
            return Uri.EscapeDataString(rawData);
        }
        /// <summary>
        /// The raw data without URL escape encoding
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public string ResolveTokenRaw(string token)
        {
            var (objName, fieldName, toObjName) = GetVaultObjNameAndVaultFieldName(token);
            // The supported check guarantees the key, but the id value itself may be null or
            // empty, which yields null and leaves the token unresolved.
            var objectId = _objectIdPair.ContainsKey(objName) ? _objectIdPair[objName] : null;
            if (objectId.IsNothing())
            {
                return null;
            }
            object output = null;
            try
            {
                string objToQuery = string.Empty;
                if (toObjName.IsSomething())
                {
                    // The relation field holds the parent record id. Only that one field is
                    // fetched from the source record.
                    var parentObjectId = DataServiceUtils.GetObjectFromId(objName, objectId, [toObjName])?.GetValue(toObjName) as string;
                    // With no parent id, output stays null and objToQuery stays empty, which
                    // produces an empty string, not an unresolved token.
                    if (parentObjectId != null && parentObjectId.IsSomething())
                    {
                        objToQuery = HandleAcctRelationNameIfNeeded(objName, toObjName);
                        output = DataServiceUtils.GetObjectFromId(objToQuery, parentObjectId, [fieldName])?.GetValue(fieldName);
                    }
                }
                else
                {
                    objToQuery = objName;
                    output = DataServiceUtils.GetObjectFromId(objToQuery, objectId, [fieldName])?.GetValue(fieldName);
                }
                // The same objToQuery is passed on so that the field type is looked up on the
                // object the value came from.
                return GetDataByFieldType(output, objToQuery, fieldName, _generalDateTimeFormat);
            }
            catch (Exception)
            {
                // If querying or formatting throws, the raw value's ToString is used, or an empty
                // string when nothing was read. The token still counts as resolved.
                return output?.ToString() ?? string.Empty;
            }
        }
        /// <summary>
        /// Check if the token match the basic pattern &lt;Object Vault name&gt;.&lt;Object Field Vault name&gt;
        /// </summary>
        /// <param name="token"></param>
        /// <returns>Tuple object for object name, field name and mapped object name</returns>
        private (string objName, string fieldName, string toObjName) GetVaultObjNameAndVaultFieldName(string token)
        {
            var objName = string.Empty;
            var fieldName = string.Empty;
            var toObjName = string.Empty;

            if (token.IsSomething())
            {
                var list = token.Split('.');
                if (list.Length == 2)
                {
                    // Token parts are translated to vault names before any lookup, so tokens may
                    // use the translator's component names.
                    objName = _translator.ObjectToVault(list[0]);
                    fieldName = _translator.FieldToVault(objName, list[1]);
                }
                if (list.Length == 3)
                {
                    objName = _translator.ObjectToVault(list[0]);
                    // A relationship name ending "__vr" is turned into the "__v" form used as the
                    // related object name, for example "parent__vr" to "parent__v".
                    toObjName = (_translator.FieldToVault(objName, list[1]) ?? string.Empty).Replace("__vr", "__v");
                    fieldName = _translator.FieldToVault(objName, list[2]);

                }

            }
            return (objName, fieldName, toObjName);
        }
        /// <summary>
        /// For common data type, use the display string of the value.<br></br>
        /// But if the field is of Date or Datetime type and generalDateTimeFormat is specified as false,
        /// then use LocalizationUtils DateToString and DatetimeToString, otherwise use the general ToString
        /// format, with current culture setting
        /// </summary>
        /// <param name="input"></param>
        /// <param name="objectName"></param>
        /// <param name="fieldName"></param>
        /// <param name="generalDateTimeFormat"></param>
        /// <returns></returns>
        private string GetDataByFieldType(object input, string objectName, string fieldName, bool generalDateTimeFormat)
        {
            // Null or blank values give an empty string, so the token is blanked rather than left
            // in the URL.
            if (input == null || input is string str && str.IsNothing())
            {
                return string.Empty;
            }
            Field fieldDefn = _metaDataProvider.GetFieldDefn(objectName, fieldName, true);
            // A field without a definition gives an empty string, not the raw value.
            if (fieldDefn == null)
            {
                return string.Empty;
            }
            switch (fieldDefn.Type)
            {
                case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Date:
                    if (TryGetUtcDateTime(input, out var utcDate))
                    {
                        // "d" uses the current culture, so the same date can render differently on
                        // different machines. The other branch formats with InvariantCulture.
                        return generalDateTimeFormat
                            ? utcDate.ToString("d")
                            : SeltaVo.Localization.LocalizationUtils.DateToString(utcDate, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // A date that is not a DateTime and does not parse as one is passed through as
                    // its own text.
                    return input.ToString();
                case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.DateTime:
                    if (TryGetUtcDateTime(input, out var utcDateTime))
                    {
                        // "G" uses the current culture's general date and long time pattern. The
                        // value is in UTC, not local time.
                        return generalDateTimeFormat
                            ? utcDateTime.ToString("G")
                            : SeltaVo.Localization.LocalizationUtils.DatetimeToString(utcDateTime, System.Globalization.CultureInfo.InvariantCulture, false);
                    }
                    return input.ToString();
                default:
                    // Other field types use the display formatter with InvariantCulture, and fall
                    // back to ToString when it returns null.
                    string output = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToDisplayString(input, fieldDefn, System.Globalization.CultureInfo.InvariantCulture, false, null, null, null) ?? input.ToString();
                    return output;
            }
        }

        /// <summary>
        /// Converts the input value to a UTC DateTime if it represents a DateTime or DateTime string.
        /// </summary>
        /// <param name="input">The input value.</param>
        /// <param name="utc">The resulting UTC DateTime.</param>
        /// <returns>True if conversion succeeded; otherwise, false.</returns>
        private bool TryGetUtcDateTime(object input, out DateTime utc)
        {
            utc = default;
            switch (input)
            {
                case DateTime dt:
                    utc = NormalizeToUtc(dt);
                    return true;
                // RoundtripKind keeps a trailing "Z" or an offset as the string's kind. A string
                // without either parses as Unspecified.
                case string s when !string.IsNullOrWhiteSpace(s) && DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var p):
                    utc = NormalizeToUtc(p);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Normalizes a DateTime to UTC kind.
        /// </summary>
        /// <param name="dt">The input DateTime.</param>
        /// <returns>The normalized DateTime in UTC.</returns>
        private DateTime NormalizeToUtc(DateTime dt) =>
            dt.Kind switch
            {
                DateTimeKind.Utc => dt,
                DateTimeKind.Local => dt.ToUniversalTime(),
                DateTimeKind.Unspecified => DateTime.SpecifyKind(dt, DateTimeKind.Utc),
                _ => dt
            };

        /// <summary>
        /// Handle the case for account__v.primary_parent__v, where the related object to query is account__v
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="relationName"></param>
        /// <returns></returns>
        private string HandleAcctRelationNameIfNeeded(string objectName, string relationName)
        {
            // Only this exact pair is remapped. Every other relation name is used directly as the
            // object to query.
            if (objectName == "account__v" && relationName == "primary_parent__v")
            {
                return "account__v";
            }
            return relationName;
        }
    }
}
