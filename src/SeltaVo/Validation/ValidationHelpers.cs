/*
 * Holds a parsed validation rule and the static helpers that run it and fetch field values for
 * formula evaluation. RunValidationRule evaluates a rule's function tree against a record, on a
 * clone when extra reference records must be attached, and returns the rule's error message only
 * when the result is not true. GetValueFromSobj picks a field's value from memory, the data
 * service or generated system-field values, then shortens ids and normalises numbers. Metadata and
 * services are resolved through the service locator on each use, so they must be registered before
 * any helper runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Validation.SearchFilter;

namespace SeltaVo.Validation
{
	/// <summary>
	/// Rule is the root function of the parsed text. RunValidationRule evaluates it only when
	/// ParsedOK is true.
	/// </summary>
	public class ValidationRule
	{
		public FunctionBase Rule { get; set; }
		public bool ParsedOK { get; set; }
		public string ErrorMsg { get; set; }
		public string RuleName { get; set; }
		public string RuleText { get; set; }

		public string ParsedText { get; set; }

		public string AssignedField { get; set; }

		public string RuleLabel { get; set; }

		public string AssignedObjectTypeId { get; set; }
		/// <summary>
		/// When IsSomething holds for AssignedObjectTypeId, RunValidationRule skips records whose
		/// object_type__v differs.
		/// </summary>
		public bool IsObjectTypeValidation => AssignedObjectTypeId.IsSomething();
		public System.Collections.Generic.List<string> ErrorLocations { get; set; } = new System.Collections.Generic.List<string>();
	}

    public static partial class ValidationHelpers
    {

		//Try to avoid: don't want something that creates a new one each time, don't want something nested in method-call
		private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider
		{
			// Resolved from the service locator on every access and never stored in a field.
			get { return ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>(); }
		}

		/// <summary>
		/// Converts text to T with Convert.ChangeType, using either the invariant culture or the
		/// app's localization culture. Any exception turns into false with value left at
		/// default(T), so "abc" as int gives false and 0.
		/// </summary>
		private static bool TryParse<T>(string text, out T value, bool forceInvariantCulture)
		{
			bool retValue;
			value = default(T);

			try
			{
				CultureInfo c = null;
				if (forceInvariantCulture)
				{
					c = CultureInfo.InvariantCulture;
				}
				else
				{
					c = LocalizationUtils.Culture;
				}
				value = (T)Convert.ChangeType(text, typeof(T), c);
				retValue = true;
			}
			catch
			{ //Parsing didn't work, so it must not be something it could convert into
				retValue = false;
			}
			return retValue;
		}

		/// <summary>
		/// Returns the rule's error message when the record fails, otherwise empty text. An
		/// unparsed rule, a null record or a mismatched object type returns empty without
		/// evaluating.
		/// </summary>
		public static string RunValidationRule(ValidationRule rule, Model.SObject sobj, Dictionary<string, SObject> extraFields = null)
		{
			if (!rule.ParsedOK || sobj is null)
			{
				return string.Empty;
			}

			if (rule.IsObjectTypeValidation && rule.AssignedObjectTypeId != sobj.object_type__v)
			{
				return string.Empty;
			}

			bool valid = false;
			try
			{
				var newSobj = sobj;
				//Annoying way to add the needed FieldValue to the SObject so it can be passed into Result,
				//since Result checks the SObject's References dictionary for the field.`
				if (extraFields != null && extraFields.Count > 0)
				{
					// References are added only when extraFields has entries, and they are written
					// into the clone, not into sobj.
					newSobj = sobj.Clone();
					foreach (string key in extraFields.Keys)
					{
						newSobj.References[key] = extraFields[key];
					}
				}

				// Called before Result because MissingFLS is read after the evaluation.
				rule.Rule.ClearErrorInfo();

				//Do the validation check
				var checkValue = rule.Rule.Result(newSobj);
				// Only a boolean true passes. Null, false or any non-bool result counts as a
				// failure.
				valid = checkValue is bool checkResult && checkResult;

				if (!valid && rule.Rule.MissingFLS.Any())
				{
					// The log lists each inaccessible field once, however often the rule touched
					// it.
					var missingFLSString = string.Join(", ", rule.Rule.MissingFLS.Distinct());
					ActivityLog.updateActionLog("VALIDATION_RULE_EVAL", sobj.SObjName, rule.RuleName, "FAIL", sobj.id, rule.RuleName, "Cannot access " + missingFLSString);
					valid = true; // a failure caused by missing FLS doesn't block the record
				}
				if (!valid)
				{
					ActivityLog.updateActionLog("VALIDATION_RULE_EVAL", sobj.SObjName, rule.RuleName, "FAIL", sobj.id, rule.RuleName);
				}
			}
			catch (Exception ex)
			{
				// Any exception during evaluation is logged with its full text, and the record is
				// let through, so errors never produce the message.
				ActivityLog.updateActionLog("VALIDATION_RULE_ERROR", sobj.SObjName, rule.RuleName, $"Parsing Error :{ex.ToString()}", sobj.id, rule.RuleName);
				valid = true;
			}

			if (!valid)
			{
				return rule.ErrorMsg;
			}

			return string.Empty;
		}

		/// <summary>
		/// Maps a relationship name to a field definition. The suffixes __sysr, __vr and __cr are
		/// first swapped to __sys, __v and __c, so "account__vr" looks up "account__v".
		/// </summary>
		public static global::Metadata.SeltaVo.Metadata.VaultObject.Field FindReferenceField(string SObjName, string FieldName)
		{
			global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = null;
			var field = FieldName;
			if (field.EndsWith("__sysr"))
			{
				fieldDefn = MetadataProvider.GetFieldDefn(SObjName, field.Replace("__sysr", "__sys"), false);
			}
			else
			{
				if (field.EndsWith("__vr"))
				{
					fieldDefn = MetadataProvider.GetFieldDefn(SObjName, field.Replace("__vr", "__v"), false);
				}
				else if (field.EndsWith("__cr"))
				{
					fieldDefn = MetadataProvider.GetFieldDefn(SObjName, field.Replace("__cr", "__c"), false);
				}
			}

			// Without a describe result, whatever the suffix lookup found is returned, possibly
			// null.
			var descObjResult = MetadataProvider.GetDescribeObjectResult(SObjName);
			if (descObjResult == null)
			{
				return fieldDefn;
			}

			if (fieldDefn == null)
			{
				//detect a relationship name and convert it to the correct field name to be used
				//in the soaplist.  This is a complete hail-mary pass. (update: not that hail-mary anymore)
				foreach (var fld in descObjResult.Fields)
				{
					// Failing the suffix lookup, this scans reference fields for one whose
					// outbound relationship name equals the given name.
					if (!string.IsNullOrEmpty(fld.ReferenceTo) || fld.RelationshipOutboundName != null)
					{
						if (fld.RelationshipOutboundName == field)
						{
							fieldDefn = fld;
							break;
						}
					}
				}

				//Special pass to handle representing rt and ot - like for schema
				if (fieldDefn == null && field == "object_type__v")
				{
					fieldDefn = MetadataProvider.GetFieldDefn(SObjName, "object_type__v", true);
					if (fieldDefn != null)
					{
						field = "object_type__v";
					}
				}
			}

			if (fieldDefn == null)
			{
				// Last resort: the name is looked up as a plain field name.
				fieldDefn = MetadataProvider.GetFieldDefn(SObjName, field, false);
			}

			return fieldDefn;
		}

		/// <summary>
		/// Gets the raw value from the search-filter helper, then uses the field definition to
		/// shape it. Empty values become null for Date and DateTime fields and empty text for other
		/// known fields. With parentIsText, a picklist name becomes its active label.
		/// </summary>
		public static object ValidationGetValue(bool isOnLayout,
			SObject sobj,
			string fieldNameString,
			bool IgnoreMemory = false,
			bool allowTruncateId = true,
			bool noIdOk = false,
			bool parentIsText = false)
		{
			var retVal = ServiceLocator.Current.GetInstance<ISearchFilterHelpers>().GetObjectValue(isOnLayout, sobj, fieldNameString, IgnoreMemory, allowTruncateId, noIdOk);

			var fieldDescribe = MetadataProvider.GetFieldDefn(sobj.SObjName, fieldNameString, true);

			if (fieldDescribe != null)
			{
				if (retVal == null || string.IsNullOrEmpty(retVal.ToString()))
				{
					if ((fieldDescribe.Type == FieldType.DateTime || fieldDescribe.Type == FieldType.Date || fieldDescribe.Type == FieldType.DateTime))
					{
						return null;
					}

					return string.Empty;
				}
				else
				{ // Check if String value is Picklist Name to convert it to Label
					if (fieldDescribe.Type == FieldType.Picklist && parentIsText)
					{
						// A name with no active picklist entry falls through and returns the raw
						// value.
						var picklist = fieldDescribe.ActivePicklistValues.FirstOrDefault(p => p.Name == retVal.ToString());
						if (picklist != null)
						{
							return picklist.Label;
						}
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Resolves a field value for formulas. The name__v field of an object_type__v record is
		/// answered with the object type's label. Other fields are read according to isOnLayout and
		/// IgnoreMemory, then normalised.
		/// </summary>
		public static object GetValueFromSobj(bool isOnLayout,
			SObject sobj,
			string fieldNameString,
			bool IgnoreMemory = false,
			bool allowTruncateId = true,
			bool noIdOk = false)
		{
			Object sobjValue = null, dbValue = null;

			var fieldName = fieldNameString;
			if (sobj.SObjName == "object_type__v" && fieldName.ToUpperInvariant() == "name__v".ToUpperInvariant())
			{
				return MetadataProvider.GetObjectTypeById(sobj.id, sobj.GetValue("object_name__v")?.ToString())?.Label;
			}

			// New records with ids longer than 18 characters use the non-update system field set
			// in GetSystemValue.
			bool updating = true;
			if (sobj.id.Length > 18 && sobj.IsNew_vod)
				updating = false;

			var fieldDefn = MetadataProvider.GetFieldDefn(sobj.SObjName, fieldName, true);

			// An unknown name is treated as a relationship name. It is replaced by the matching
			// reference field's Name before the definition is looked up again.
			if (fieldDefn == null)
			{
				foreach (var fld in MetadataProvider.GetDescribeObjectResult(sobj.SObjName).Fields)
				{
					if (!string.IsNullOrEmpty(fld.ReferenceTo) || fld.RelationshipOutboundName != null)
					{
						if (fld.RelationshipOutboundName == fieldName)
						{
							fieldName = fld.Name;
							break;
						}
					}
				}

				fieldDefn = MetadataProvider.GetFieldDefn(sobj.SObjName, fieldName, true);
			}

			// On a layout with IgnoreMemory, the stored raw value is read from the data service,
			// falling back to a system value. Without IgnoreMemory, a system value wins over the
			// in-memory one.
			if (isOnLayout)
			{   // If on layout, use current value even if its empty (dont look at database)
				if (IgnoreMemory)
				{
					//Just find it in the database. we dont find it in memory, because we dont want to use a cached
					//value for our background rules.
					var dsResult = ServiceLocator.Current.GetInstance<IDataServiceUtilsAgent>().GetFieldValueFromSObjectIdRaw(sobj.SObjName, sobj.id, fieldName);
					if (dsResult != null)
					{
						dbValue = dsResult[0];
					}
					else
					{
						dbValue = GetSystemValue(sobj, fieldName, updating);
					}
				}
				else
				{
					dbValue = GetSystemValue(sobj, fieldName, updating) ?? sobj.GetValue(fieldName);
				}
			}
			else
			{   // If not on layout. use the database value if sobj is default.
				// Off layout, an in-memory value is used only when the record has an id (or noIdOk
				// is set) and the value is neither its type's default nor empty text. So an
				// in-memory false or 0 falls through to the data service.
				if ((!string.IsNullOrWhiteSpace(sobj.id) || noIdOk) && !IgnoreMemory)
				{
					sobjValue = GetSystemValue(sobj, fieldName, updating) ?? sobj.GetValue(fieldName);
					var def = GetDefault(sobjValue);
					if (sobjValue != null && !sobjValue.Equals(def))
					{
						if (!(sobjValue is string) || !string.IsNullOrEmpty((string)sobjValue))
						{
							dbValue = sobjValue;
						}
					}
				}

				if (dbValue == null)
				{
					var dsResult = ServiceLocator.Current.GetInstance<IDataServiceUtilsAgent>().GetFieldValueFromSObjectIdRaw(sobj.SObjName, sobj.id, fieldName);

					// When the data service finds nothing, the in-memory value is kept, even if it
					// is a default.
					dbValue = dsResult == null ? sobjValue : dsResult[0];
				}

				if (dbValue == null)
				{
					dbValue = GetSystemValue(sobj, fieldName, updating);
				}
			}

			if (dbValue != null)
			{
				if (dbValue is string dbValueStr)
				{
					// With allowTruncateId, an 18-character string on an Object field is cut to
					// its first 15 characters.
					if (allowTruncateId &&
						fieldDefn != null
						&&
						(fieldDefn.Type == FieldType.Object
						 ||
						 fieldDefn.Type == FieldType.Object)
						 &&
						 dbValueStr.Length == 18)
					{
						dbValue = dbValueStr.Substring(0, 15);
					}
				}
				else
				{
					// Value types other than bool and DateTime are turned into decimal. Percent
					// fields are rounded to Scale + 2 places, so scale 2 turns 0.123456 into
					// 0.1235.
					if (dbValue is ValueType && !(dbValue is bool) && !(dbValue is DateTime))
					{
						decimal? value = GetValueFromObject<decimal>(dbValue, false, false);
						if (value != null)
						{
							if (fieldDefn != null)
							{
								if (fieldDefn.IsPercent)
								{
									value = Math.Round(value.Value, fieldDefn.Scale + 2);
								}
							}
							dbValue = value.Value;
						}
					}
				}
			}
			else
			{
				// A null result gets one more try as a system value.
				dbValue = GetSystemValue(sobj, fieldName, updating);
			}

			//Just in case we get a phantom
			if (dbValue == null && fieldDefn != null)
			{
				// String and LongText fields fall back to empty text. Number and all other types
				// stay null.
				switch (fieldDefn.Type)
				{
					case FieldType.String:
					case FieldType.LongText:
						dbValue = string.Empty;
						break;

					case FieldType.Number:
						dbValue = null;
						break;

					default:
						break;
				}
			}
			return dbValue;
		}

		/// <summary>
		/// Produces generated values only for fields in the provider's system-field list for this
		/// object and update mode. Every other field gets null.
		/// </summary>
		public static object GetSystemValue(SObject sObj, string field, bool update)
		{
			var providerCommon = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

			object foundValue = null;

			if (!providerCommon.GetSysFields(sObj.SObjName, update).Contains(field))
			{
				return foundValue;
			}

			//We use to add owner but then a saved record would be unchanged.
			if ("ownerid__v".IsSameAs(field))
			{
				// A non-empty owner id already on the record is returned. Otherwise ownerid__v
				// falls to the switch and gets the current user.
				var id = sObj.GetValue(field) as string;
				if (id != null && id.IsSomething())
				{
					return id;
				}
			}

			switch (field)
			{
				case "modified_by__v":
				case "created_by__v":
				case "ownerid__v":
					// Null when the provider has no user info.
					foundValue = providerCommon.GetUserInfo()?.userId;
					break;

				case "created_date__v":
				case "mobile_created_datetime__v":
				case "modified_date__v":
				case "mobile_last_modified_datetime__v":
					// Timestamps take the local clock and are converted by LocalizationUtils into
					// the database string form.
					foundValue = LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now);
					break;

				case "last_device__v":

					// The field gets "winmodern__v" only when that picklist entry exists for the
					// record's object type, otherwise empty text.
					bool isModern = providerCommon.GetPicklistEntries(sObj.SObjName, "last_device__v", sObj.object_type__v)
												  .Any(x => "winmodern__v".Equals(x.Name));

					foundValue = isModern ? "winmodern__v" : string.Empty;
					break;

				default:
					break;
			}

			return foundValue;
		}

		/// <summary>
		/// Gives a value type's default instance, such as 0, false or DateTime.MinValue, and null
		/// for reference types and for null. GetValueFromSobj uses it to skip unset in-memory
		/// values.
		/// </summary>
		public static object GetDefault(object obj)
		{
			return obj == null ? null : obj is ValueType ? Activator.CreateInstance(obj.GetType()) : null;
		}
    }
}
