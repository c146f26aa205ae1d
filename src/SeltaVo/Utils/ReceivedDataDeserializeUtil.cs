using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SeltaVo;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Turns dictionaries received from the server into typed SObjects using the object metadata.
    /// </summary>
    class ReceivedDataDeserializeUtil
    {
        static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// don't process the reference objects, sort and filter the objects.
        /// This is called when clients want to get:
        ///     1. what has been updated to UI cache, directly convert the data received from TCP to objects which can be consumed by UI
        /// </summary>
        /// <param name="objType"></param>
        /// <param name="objectsReceived"></param>
        /// <returns></returns>
        public static List<Model.SObject> DeserializeToSObjsSimple(string objType,  IList<Dictionary<string, object>> objectsReceived)
        {
            List<Model.SObject> objs = new List<Model.SObject>();
            // A missing type or empty input gives an empty list, never null.
            if (string.IsNullOrEmpty(objType) || objectsReceived == null || objectsReceived.Count == 0)
                return objs;

            foreach (var item in objectsReceived)
            {
                // Records without a string id are skipped and produce no object.
                if (!(item.ContainsKey("id")) || string.IsNullOrEmpty(item["id"] as String))
                    continue;

                var id = item["id"] as String;
                var loadedObj = GetSObjects(objType, id, item);
                if (loadedObj != null)
                    objs.Add(loadedObj);
            }
            return objs;
        }

        /// <summary>
        /// Create a SObject from objectReceived Dictionary, whole table receive from QDP
        /// This is called when clients want to get:
        ///     1. what has been updated to UI cache, directly convert the data received from TCP to objects which can be consumed by UI
        /// </summary>
        /// <param name="objName"></param>
        /// <param name="id"></param>
        /// <param name="objectsReceived"></param>
        /// <returns></returns>
        private static Model.SObject GetSObjects(string objName, string id, Dictionary<string, object> objectsReceived)
        {
            var objDefn = MetadataProvider.GetDescribeObjectResult(objName);
            if (objDefn == null)
                return null;

            // The model type comes from the object name. SObjName is filled in only if the model
            // type did not set it already.
            var sobj = Activator.CreateInstance(SObjectBuilder.GetModelType(objName)) as Model.SObject;
            if (sobj.SObjName == null)
                sobj.SObjName = objName;

            foreach (var kvp in objectsReceived)
            {
                //populate Field into sobj
                var fieldDefn = objDefn.Fields.FirstOrDefault(x => x.Name == kvp.Key);
                if (fieldDefn != null)
                {
                    SetSObjectAccordingToType(sobj, fieldDefn, kvp);
                }
            }

            return sobj;
        }

        /// <summary>
        /// Assigns one received value to the field by metadata type. Values that cannot be
        /// converted usually leave the field as it was.
        /// </summary>
        public static void SetSObjectAccordingToType(Model.SObject sobj, Field fieldDefn, KeyValuePair<string, object> keyValuePair)
        {
            if (sobj == null || fieldDefn == null)
            {
                return;
            }

            var valToSet = keyValuePair.Value;
            var fieldName = keyValuePair.Key;
            switch (fieldDefn.Type)
            {
                case FieldType.Number:
                    if (fieldDefn.IsIntegralType)
                    {
                        if (fieldDefn.IsSystemInt32)
                        {
                            // This is part of the fixup work we're doing now to work around the connected API problem
                            // of returning 64-bit numbers for CRM fields even though the metadata say the field is a 32-bit int.
                            int? i = TryToConvertInt32(valToSet);
                            // Out-of-range or unparseable values leave the field untouched.
                            if (i != null)
                                sobj.SetValue(fieldName, i.Value);
                        }
                        else
                        {
                            long? i = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToInt64(valToSet, CultureInfo.InvariantCulture);
                            if (i == null)
                            {
                                var d = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToDecimal(valToSet, CultureInfo.InvariantCulture, fieldDefn.Scale);
                                if (d != null)
                                    i = (long)d;
                            }

                            // Precision of 9 or less fits an int, so the value is narrowed. A
                            // failed conversion stores null.
                            if (fieldDefn.Precision <= 9 && i != null)
                                sobj.SetValue(fieldName, (int)i);
                            else
                                sobj.SetValue(fieldName, i);
                        }
                    }
                    else
                    {
                        var str = valToSet as string;
                        if (str != null)
                        {
                            decimal val;
                            // Non-numeric text skips the whole case, including the fallback below.
                            if (!decimal.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out val))
                                break;
                        }

                        // Deal with floats/decimals in the often found European format of ",". 
                        var d = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToDecimal(valToSet, CultureInfo.InvariantCulture, fieldDefn.Scale);
                        if (d != null)
                            sobj.SetValue(fieldName, d);

                    }

                    // Fallback for values the formatter rejected. It accepts currency-style text
                    // such as "$1,234.50".
                    if (sobj.GetValue(fieldName) == null)
                    {
                        var d = TryConvertToDecimal(valToSet as string);
                        if (d != null)
                        {
                            sobj.SetValue(fieldName, d.Value);
                        }
                    }
                    break;

                case FieldType.DateTime:
                    if (valToSet is Int64)
                    {
                        var dtOrigin = DateTime.SpecifyKind(new DateTime(1970, 1, 1), DateTimeKind.Utc);
                        DateTime utcTime = dtOrigin.AddMilliseconds((Int64)valToSet);
                        sobj.SetValue(fieldName, utcTime.ToLocalTime());
                        break;
                    }
                    else if (valToSet is string)
                    {
                        // If the text cannot be parsed, the field is not set.
                        var dt = TryConvertToDateTime(valToSet as string);
                        if (dt.HasValue)
                        {
                            sobj.SetValue(fieldName, dt.Value);
                            break;
                        }
                    }
                    else if (valToSet is DateTime?)
                    {
                        var dt = (DateTime?)valToSet;
                        sobj.SetValue(fieldName, dt.Value.ToLocalTime());
                        break;
                    }
                    break;

                case FieldType.Date:
                    if (valToSet is Int64)
                    {
                        var dtOrigin = DateTime.SpecifyKind(new DateTime(1970, 1, 1), DateTimeKind.Utc);
                        DateTime utcTime = dtOrigin.AddMilliseconds((Int64)valToSet);
                        sobj.SetValue(fieldName, utcTime);
                        break;
                    }
                    else if (valToSet is string)
                    {
                        var dt = TryConvertToDateTime(valToSet as string);
                        if (dt.HasValue)
                        {
                            sobj.SetValue(fieldName, dt.Value);
                            break;
                        }
                    }
                    else if (valToSet is DateTime?)
                    {
                        var dt = (DateTime?)valToSet;
                        sobj.SetValue(fieldName, dt.Value.Date);
                        break;
                    }
                    break;

                case FieldType.Object:
                    if (!string.IsNullOrEmpty(fieldDefn.ReferenceTo))
                    {
                        string whatConnType = fieldDefn.ReferenceTo;

                        // Lets a polymorphic reference pick its target type from the id. When it
                        // returns false, the metadata ReferenceTo is used.
                        if(IsTaskWhatReference(sobj, valToSet as string, fieldDefn.RelationshipOutboundName, out var whatTaskConnectedType))
                        {
                            whatConnType = whatTaskConnectedType;
                        }

                        Model.SObject refobj = SObjectBuilder.CreateInstance(whatConnType);

                        if (refobj != null)
                        {
                            refobj.SObjName = whatConnType;
                            refobj.id = valToSet as String;
                            // The stub reference object carries only the type and id, keyed by
                            // relationship name. The raw id is still stored on the field below.
                            sobj.References[fieldDefn.RelationshipOutboundName] = refobj;
                        }

                    }
                    sobj.SetValue(fieldName, valToSet);
                    break;

                case FieldType.Picklist:
                    object multiPicklistVal = RetrieveMultiPicklist(valToSet, fieldDefn);
                    sobj.SetValue(fieldName, multiPicklistVal);
                    break; 

                case FieldType.Boolean:
                    {
                        var obj = valToSet;

                        if (obj is bool)
                        {
                            sobj.SetValue(fieldName, obj);
                            break;
                        }
                        else if (obj is string)
                        {
                            bool retVal = false;
                            // Text other than "true" or "false" in any case leaves the field
                            // unset. Unlike the helper in ObjectToSObjectValueHelper, "1" is not
                            // accepted.
                            if (bool.TryParse(valToSet.ToString(), out retVal))
                            {
                                sobj.SetValue(fieldName, retVal);
                                break;
                            }
                        }
                    }
                    break;
                case FieldType.Time:
                    if(fieldDefn.IsTimeOnly)
                    {
                        string tmStr = valToSet as string;
                        if (tmStr != null)
                        {
                            DateTime?  Tm = global::Tortenex.CrmDesktop.Common.Localization.LocalizationHelper.ConvertDBStringToLocalTime(tmStr);
                            if (Tm.HasValue)
                            {
                                sobj.SetValue(fieldName, Tm.Value);
                                break;
                            }
                            // Unparseable time text leaves the field unset and skips the raw
                            // assignment below.
                            break;
                        }
                    }
                    
                    // For non-time-only fields, and for time-only fields given a non-string value,
                    // the value is stored as received.
                    sobj.SetValue(fieldName, valToSet);
                    break;

                case FieldType.String:
                case FieldType.LongText:
                case FieldType.Currency:
                default:
                    sobj.SetValue(fieldName, valToSet);
                    break;

            }
        }

        private static bool IsTaskWhatReference(Model.SObject sobj, string connectedObjId, string relationshipName, out string whatConnectedType)
        {
            whatConnectedType = string.Empty;
            try
            {
                
                return !string.IsNullOrEmpty(whatConnectedType);
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        private static decimal? TryConvertToDecimal(string data)
        {
            if (String.IsNullOrEmpty(data))
                return null;

            // Support "," separator: E.G: "999,999,999.00"
            data = data.Replace(" ", String.Empty);
            // Try Export US format
            try
            {
                decimal decimalVal;
                // en-US is tried first, then the invariant culture. Both accept the currency
                // symbol and thousands separators.
                if (decimal.TryParse(data, NumberStyles.Currency, new CultureInfo("en-US"), out decimalVal))
                    return decimalVal;

                if (decimal.TryParse(data, NumberStyles.Currency, CultureInfo.InvariantCulture, out decimalVal))
                    return decimalVal;

            }
            catch (Exception ex) { }

            return null;
        }

        private static DateTime? TryConvertToDateTime(string dt)
        {
            if (string.IsNullOrWhiteSpace(dt))
                return null;

            DateTime pDt;
            if (DateTime.TryParse(dt, CultureInfo.InvariantCulture, DateTimeStyles.None, out pDt))
                return pDt;
            return null;
        }

        /// <summary>
        /// Convert an object to integral value. Mainly handle the "long" type value we return from connected API
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static int? TryToConvertInt32(object data)
        {
            try
            {
                // If it is a null:
                if (data == null)
                    return null;

                // If it is a long, check within range or not.
                if (data is long)
                {
                    // Guards against 64-bit values that would not fit the 32-bit field. They
                    // become null, not wrapped values.
                    var _64Val = (long)data;
                    if (_64Val >= Int32.MinValue && _64Val <= Int32.MaxValue)
                        return Convert.ToInt32(_64Val);
                    else
                        return null;

                }
                else if (data is int)
                {
                    return (int)data;
                }
                else if (data is string)
                {
                    int retVal;
                    if (int.TryParse(data as string, out retVal))
                        return retVal;
                }
            }
            catch (Exception ex) { }

            return null;
        }

        /// <summary>
        /// Parse the multipicklist string, expected as array of objects or a string in the format of "A;B;C".
        /// </summary>
        /// <param name="multipicklist"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private static object RetrieveMultiPicklist(object multipicklist, Field field)
        {
            try
            {
                if (multipicklist is JArray)
                {
                    // Array elements are joined as "A;B;C", and the trailing separator is trimmed
                    // before filtering.
                    var selectedValues = (multipicklist as JArray).ToObjArray();
                    if (selectedValues != null && selectedValues.Length != 0)
                    {
                        var strSelectedValues = String.Empty;
                        foreach (var selectedVal in selectedValues)
                            strSelectedValues += (selectedVal != null ? selectedVal.ToString() : null) + ";";

                        return ProcessMultiPicklistSelectedValues(strSelectedValues.Trim(';'), field);
                    }
                }
                else if (multipicklist is string)
                {
                    //old DCP success cases comes as expected
                    return ProcessMultiPicklistSelectedValues(multipicklist as string, field);
                }

                //The values sent from service was either empty array or invalid string.
                return null;
            }
            catch (Exception)
            {
                //defensive code if there are some unknown formats we should not stop processing, but give a chance for fellow data
                return null;
            }
        }

        /// <summary>
        /// Given a string of selected multipicklist values separated by ';' determine which value make sense to local cache copy in metadata and add further connected repo processing.
        /// 
        /// When we get a bad structure of ';' format structured multipicklist, we need to match supported picklist values,
        /// e.g. we cant get "A;B;C;" -> "A;B;C;;;;;".
        /// </summary>
        /// <param name="input"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private static string ProcessMultiPicklistSelectedValues(string input, Field field)
        {
            // If anything that appears bad, we cant convert the multipicklist, return just null anyway, client just assume the local cached copy is right
            // If getting emptyString, return null anyway, don't have a chance to process one value only success case.
            if (string.IsNullOrEmpty(input) || field?.ActivePicklistValues == null)
            {
                return null;
            }

            // Output keeps the metadata order of the active values, not the input order. Each
            // active value appears at most once.
            var filterStr = string.Empty;
            foreach (var pair in field.ActivePicklistValues)
            {
                // Only a whole ';'-separated entry of the input matches an active value, so "AB"
                // does not match "A".
                if (input.Split(';').Contains(pair.Name))
                {
                    filterStr = filterStr + pair.Name + ";";
                }
            }
            return filterStr.Trim(';');
        }
    }

}
