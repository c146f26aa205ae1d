/*
 * Converts field values between a view-model source and a XAML control, driven by field metadata
 * such as type, scale, precision and the percent, currency, integral and URL flags. Convert
 * formats a value for display through ConvertForView when the field is read-only or
 * ForceReadOnlyMode is set, and otherwise prepares it for an editor through convertForEdit.
 * ConvertBack marks the model changed, then turns editor text back into typed values through
 * convertBackForEdit. That method records problems as field errors on the view model instead of
 * throwing. Every call overwrites the parameter's culture from the model.
 * VMTeamMemberTypeToViewTarget fills an empty team member type with a picklist default and keeps a
 * required-field error across repeated conversions.
 */
using Metadata.SeltaVo.Metadata.VaultObject;

using Microsoft.UI.Xaml.Data;

using System;
using System.Globalization;
using System.Net;

using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.View.Converter
{
	/// <summary>
	/// With a missing or incomplete parameter, both directions return the value unchanged, so a
	/// wrongly configured binding passes values through.
	/// </summary>
	public class VMSourceToViewTarget : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, string language)
		{
			if (parameter == null)
			{
				return value;
			}

			var param = parameter as VMSourceToViewTargetParameter;
			if (param == null || param.VMField == null || param.VMField.DescribeControl.DescribeField.DefnField == null || param.VMObject == null || param.VMObject.Model == null)
			{
				return value;
			}

			// Reassigned on every call, so a corporate-currency culture set by an earlier call
			// does not carry over to fields that are not corporate currency.
			param.CultureInfo = param.VMObject.Model.GetCultureInfo();

			if (value == null)
			{
				// A null source is replaced by the field's implicit default; if that is null too,
				// the control gets null.
				value = param.VMField.DescribeControl.DefnField.GetImplicitDefaultValue();
			}

			// Return null early if value stil is null
			if (value == null)
			{
				return null;
			}

			object result = null;

			if (param.VMField.DescribeControl.DefnField.IsCorporateCurrency)
			{
				// The global culture is cloned so that replacing the currency symbol with the
				// corporate ISO code affects only this conversion.
				if (LocalizationUtils.Culture.Clone() is CultureInfo corporateCurrencyCulture)
				{
					corporateCurrencyCulture.NumberFormat.CurrencySymbol = LocalizationUtils.GetCorporateCurrencyIsoCode();
					param.CultureInfo = corporateCurrencyCulture;
				}
			}

			if (param.VMField.ReadOnly || param.ForceReadOnlyMode)
			{
				//In readonly control, Ensure empty string doesn't break the date
				//  formatter: Ex, last_mandatory_alert_scan_date__v = ''
				if (param.VMField.DescribeControl.DescribeField.DefnField.Type == FieldType.DateTime && value is DateTime)
				{
					// DateTime.MinValue stands for an empty date here, so null is returned instead
					// of letting the formatter render that minimum date.
					var typedValue = (DateTime)value;
					if (typedValue == DateTime.MinValue)
					{
						return null;
					}
				}
				if (value is string && param.VMField.DescribeControl.DescribeField.DefnField.FormulaField)
				{
					if (param.VMField.DescribeControl.DescribeField.DefnField.Type == FieldType.String ||
						param.VMField.DescribeControl.DescribeField.DefnField.Type == FieldType.String)
					{
						// Formula string results are HTML-decoded before display, for example
						// "&amp;" becomes "&".
						value = WebUtility.HtmlDecode(value as string);
					}
				}
				result = ConvertForView(value, param.VMField.DescribeControl.DescribeField.DefnField, param.CultureInfo, param.VMObject, param.VMObject.Model.SObjName);
			}
			else
			{
				// Editable fields get a value shaped for the editor control rather than display
				// text.
				result = convertForEdit(value, param);
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			if (parameter == null)
			{
				return value;
			}

			var param = parameter as VMSourceToViewTargetParameter;
			if (param == null || param.VMField == null || param.VMObject == null || param.VMObject.Model == null)
			{
				return value;
			}

			// Every write back with a usable parameter marks the model changed, whether or not the
			// value differs.
			param.VMObject.Model.IsChanged_vod = true;

			param.CultureInfo = param.VMObject.Model.GetCultureInfo();

			object result = null;

			// Read-only fields pass the control value back untouched.
			if (param.VMField.ReadOnly)
			{
				result = convertBackForView(value, param);
			}
			else
			{
				result = convertBackForEdit(value, param);
			}

			return result;
		}

		#endregion IValueConverter Members

		/// <summary>
		/// Builds display output for one field value, usually a string but a Uri for links and a
		/// boolean for Boolean fields. Any exception, such as a failed cast or parse, is logged and
		/// the raw value is returned.
		/// </summary>
		public static object ConvertForView(object value, Field field, CultureInfo culture, IFieldErrorSupport vmbase, string parentObjectName)
		{
			if (value == null || field == null)
			{
				return value;
			}
			try
			{
				switch (field.Type)
				{
					case FieldType.Date:
						return LocalizationUtils.DateToString(new DateTime?((DateTime)value), culture);

					case FieldType.DateTime:
						string dtStr = LocalizationUtils.DatetimeToString((DateTime)value, culture, false);
						if (LocalizationUtils.ShouldDisplayTimeZone())
						{
							dtStr = dtStr + ", " + LocalizationUtils.TimeZoneShortName((DateTime)value);
						}
						return dtStr;

					case FieldType.Number:

						// Whole numbers use the field scale as the number of decimals, and percent
						// fields use "p0". Negative currency is wrapped in parentheses; for
						// example, -12.5 with scale 2 in en-US becomes "($12.50)".
						int scale = field.Scale;
						if (value is int)
						{
							var val = (int)value;
							if (field.IsPercent)
							{
								scale = 0;
								return val.ToString(@"p" + scale.ToString(), culture);
							}

							if (field.IsCurrency)
							{
								if (val >= 0)
								{
									return val.ToString(@"C" + scale.ToString(), culture);
								}
								string tmp3 = Math.Abs(val).ToString(@"C" + scale.ToString(), culture);
								return "(" + tmp3 + ")";
							}

							return val.ToString(@"n" + scale.ToString(), culture);
						}

						if (value is long)
						{
							var val = (long)value;
							if (field.IsPercent)
							{
								scale = 0;
								return val.ToString(@"p" + scale.ToString(), culture);
							}

							if (field.IsCurrency)
							{
								if (val >= 0)
								{
									return val.ToString(@"C" + scale.ToString(), culture);
								}
								string tmp3 = Math.Abs(val).ToString(@"C" + scale.ToString(), culture);
								return "(" + tmp3 + ")";
							}

							return val.ToString(@"n" + scale.ToString(), culture);
						}

						if (value is decimal)
						{
							var val = (decimal)value;
							if (field.IsPercent)
							{
								// The "p" format multiplies by 100, so two decimals are removed
								// from the smaller of the field and value scales; for example,
								// 0.1234 with Scale 4 gives "p2", shown as 12.34 % in en-US.
								scale = Math.Min(scale, val.Scale);
								scale = Math.Max(0, scale - 2);
								return val.ToString(@"p" + scale.ToString(), culture);
							}
							if (field.IsCurrency)
							{
								if (val >= 0.0m)
								{
									return val.ToString(@"C" + scale.ToString(), culture);
								}
								string tmp3 = Math.Abs(val).ToString(@"C" + scale.ToString(), culture);
								return "(" + tmp3 + ")";
							}
							return val.ToString(@"n" + scale.ToString(), culture);
						}

						if (value is string)
						{
							var stringValue = value.ToString();
							if (stringValue == string.Empty)
							{
								return value;
							}

							// Strings are parsed with the invariant culture and then formatted in
							// the field culture; for example, "1234.5" with scale 2 becomes
							// "1,234.50" in en-US, and unparsable text ends in the catch block.
							var val = decimal.Parse(stringValue, CultureInfo.InvariantCulture);
							if (field.IsPercent)
							{
								scale = Math.Min(scale, val.Scale);
								scale = Math.Max(0, scale - 2);
								return val.ToString(@"p" + scale.ToString(), culture);
							}
							if (field.IsCurrency)
							{
								if (val >= 0.0m)
								{
									return val.ToString(@"C" + scale.ToString(), culture);
								}
								string tmp3 = Math.Abs(val).ToString(@"C" + scale.ToString(), culture);
								return "(" + tmp3 + ")";
							}

							return val.ToString(@"n" + scale.ToString(), culture);
						}

						return value;

					case FieldType.Picklist:
						// A dependent picklist shows its label only while the view model is in
						// Update state; otherwise the stored value is shown as is.
						if (field.DependentPicklist && vmbase != null && vmbase is VMBase)
						{
							VMBase vm = vmbase as VMBase;
							return vm.VMState == eObjectState.Update ? ValueFormatter.ValueToPicklistLabel(value as string, field) : value;
						}

						if (field.Multivalue)
						{
							return ValueFormatter.MultiPicklistSelectedStringToLabel(value as string, field);
						}
						else
						{
							return ValueFormatter.ValueToPicklistLabel(value as string, field);
						}

					case FieldType.Boolean:
						return ValueFormatter.ValueToBoolean(value);

					case FieldType.Object:
						// Shows the name__v of the parent record found through the relationship
						// name; when none is found, the break falls through to returning the raw
						// value.
						if (vmbase != null)
						{
							var referencedObject = vmbase.Model.GetParent(field.RelationshipOutboundName);
							if (referencedObject != null)
							{
								return referencedObject.name__v;
							}
						}
						break;

					default:
						// For Formatting, Validation, Conversion
						// If the field is an Url type, or the contents looks like an Url, 
						// we want a Uri value, not a string
						if (field.IsUrl || (value.ToString()?.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) ?? false))
						{
							return ValueFormatter.ValueToURI(value);
						}

						if (field.IsTimeOnly)
						{
							return LocalizationUtils.TimeToString(value, culture);
						}

						if (field.Name == "state__v" || field.Name == "lifecycle__v")
						{
							// Lifecycle and state names are mapped to labels using the object name
							// from the view model's model.
							return VMValueToViewConverter.ConvertLifesycleStateNameToLabel(vmbase.Model.SObjName, field.Name, value.ToString());
						}

						return value.ToString();
				}
			}
			catch (Exception ex)
			{
				Logger.Info("convertForView", ex.Message);
			}
			return value;
		}

		/// <summary>
		/// Shapes a value for the editor: strings stay strings, numbers become formatted text or
		/// decimals, and multi-value picklists become collections. Types without a case, such as
		/// dates, return the value unchanged, as do exceptions.
		/// </summary>
		private object convertForEdit(object value, VMSourceToViewTargetParameter param)
		{
			try
			{
				Field fieldDefn = param.VMField.DescribeControl.DescribeField.DefnField;
				FieldType fieldType = fieldDefn.Type;
				switch (fieldType)
				{
					case FieldType.String:
						if (fieldDefn.IsTimeOnly)
						{
							return value;
						}
						return value as string;

					case FieldType.Number:
						// With ConvertNumberToDecimal the editor works on decimals: int and long
						// are widened, strings are parsed with the field culture, and anything
						// else passes through.
						if (param.ConvertNumberToDecimal)
						{
							if (value is int || value is long)
							{
								return System.Convert.ToDecimal(value);
							}

							var strValue = value as string;
							if (strValue != null && decimal.TryParse(strValue, param.CultureInfo, out decimal result))
							{
								return result;
							}

							return value;
						}

						// Currency uses the same parenthesised negative format that
						// convertBackForEdit strips when reading input back.
						if (fieldDefn.IsCurrency)
						{
							if (value is int)
							{
								var val = (int)value;
								if (val >= 0)
								{
									return val.ToString(@"C" + fieldDefn.Scale.ToString(), param.CultureInfo);
								}
								string tmp2 = Math.Abs(val).ToString(@"C" + fieldDefn.Scale.ToString(), param.CultureInfo);
								return "(" + tmp2 + ")";
							}
							if (value is long)
							{
								var val = (long)value;
								if (val >= 0)
								{
									return val.ToString(@"C" + fieldDefn.Scale.ToString(), param.CultureInfo);
								}
								string tmp2 = Math.Abs(val).ToString(@"C" + fieldDefn.Scale.ToString(), param.CultureInfo);
								return "(" + tmp2 + ")";
							}
							if (value is decimal)
							{
								var val = (decimal)value;
								if (val >= 0.0m)
								{
									return val.ToString(@"C" + fieldDefn.Scale.ToString(), param.CultureInfo);
								}
								string tmp2 = Math.Abs(val).ToString(@"C" + fieldDefn.Scale.ToString(), param.CultureInfo);
								return "(" + tmp2 + ")";
							}
							return value;
						}

						// Whole numbers get group separators and no decimals, for example 1234567
						// becomes "1,234,567" in en-US.
						if (value is int)
						{
							var val = (int)value;
							return val.ToString(@"n0", param.CultureInfo);
						}
						if (value is long)
						{
							var val = (long)value;
							return val.ToString(@"n0", param.CultureInfo);
						}
						if (value is decimal)
						{
							var val = (decimal)value;
							int scale = fieldDefn.Scale;
							if (fieldDefn.IsPercent)
							{
								scale = Math.Min(scale, val.Scale);
								scale = Math.Max(0, scale - 2);
								return val.ToString(@"p" + scale.ToString(), param.CultureInfo);
							}
							return val.ToString(@"n" + scale.ToString(), param.CultureInfo);
						}

						return value;

					case FieldType.Boolean:
						return ValueFormatter.ValueToBoolean(value);

					case FieldType.Picklist:
						if (fieldDefn.Multivalue)
						{
							// The stored multi-select string becomes a collection for the control;
							// convertBackForEdit turns the collection back into the string.
							return ValueFormatter.MultiPicklistSelectedStringToCollection(value, fieldDefn);
						}

						return value;
				}
			}
			catch (Exception ex)
			{
				Logger.Info("convertForEdit", ex.Message);
			}
			return value;
		}

		/// <summary>
		/// Clears the field's error and marks it changed before parsing, so each edit is validated
		/// afresh. Null or blank input returns the implicit default. Failures are recorded with
		/// SetFieldError and the best value so far is still returned. Types without a case, such as
		/// String, return the original untrimmed input, because unformattedValue is captured before
		/// trimming.
		/// </summary>
		protected virtual object convertBackForEdit(object value, VMSourceToViewTargetParameter param)
		{
			// Percent input is typed in percent units and divided by this factor, for example
			// "12.5" is stored as 0.125.
			const int factor = 100;

			Field field = param.VMField.DescribeControl.DescribeField.DefnField;

			param.VMObject.ClearFieldError(field);
			param.VMField.IsChanged = true;

			var unformattedValue = value;
			if (value == null)
			{
				return field.GetImplicitDefaultValue();
			}

			if (value is string)
			{
				var val = (value as string).Trim();
				if (val.Length == 0)
				{
					return field.GetImplicitDefaultValue();
				}
				value = val;
			}

			try
			{
				switch (field.Type)
				{
					case FieldType.Date:
					case FieldType.DateTime:
						if (value is string)
						{
							// The time-zone suffix that ConvertForView appends is removed before
							// parsing.
							if (LocalizationUtils.ShouldDisplayTimeZone() && field.Type == FieldType.DateTime)
							{
								unformattedValue = LocalizationUtils.TargetStringToSourceDate(LocalizationUtils.RemoveTimeZoneShortName(value as string), param.CultureInfo);
							}
							else
							{
								unformattedValue = LocalizationUtils.TargetStringToSourceDate(value as string, param.CultureInfo);
							}

							// Unparsable date text sets the invalid-date error and yields null.
							if (unformattedValue == null)
							{
								param.VMObject.SetFieldError(field, MessageManager.ErrInvalidDate);
							}
						}
						break;

					case FieldType.Number:
						if (param.ConvertNumberToDecimal)
						{
							decimal? decimalResult = value as decimal?;
							// In decimal mode, int and long go to the integral type the field
							// declares or to decimal, strings are parsed with the field culture,
							// and an unparsable string sets the invalid-format error.
							if (value is int || value is long)
							{
								if (field.IsIntegralType)
								{
									unformattedValue = field.IsSystemInt32 ? System.Convert.ToInt32(value) : System.Convert.ToInt64(value);
								}
								else
								{
									decimalResult = System.Convert.ToDecimal(value);
								}
							}
							else
							{
								var strValue = value as string;
								if (strValue != null && decimal.TryParse(strValue, param.CultureInfo, out decimal result))
								{
									decimalResult = result;
								}
								else if (strValue != null)
								{
									param.VMObject.SetFieldError(field, MessageManager.ErrInvalidFormat);
								}
							}

							if (field.IsIntegralType)
							{
								unformattedValue = field.IsSystemInt32 ? System.Convert.ToInt32(value) : System.Convert.ToInt64(value);
							}
							else
							{
								unformattedValue = decimalResult;
							}
						}
						else
						{
							int finalStrlength = 0;

							bool bNegative = false;
							if (field.IsCurrency && value is string)
							{
								//
								// Format negative currency fields as (n.nn) instead of -n.nn
								//
								string val = (value as string).Trim();
								// "(12.50)" becomes "12.50" with bNegative set; the length check
								// keeps "()" from becoming an empty string.
								if (val.StartsWith("(") && val.EndsWith(")") && val.Length > 2)
								{
									value = val.Substring(1, val.Length - 2);
									bNegative = true;
								}
							}

							if (field.IsPercent)
							{
								string strValue = value as string;

								if (strValue != null)
								{
									string tmpValue = strValue.Trim();

									// The culture's negative sign is removed wherever it occurs,
									// and the sign is put back after parsing through bNegative.
									if (param != null && param.CultureInfo?.NumberFormat?.NegativeSign?.IsSomething() == true && tmpValue.Contains(param.CultureInfo.NumberFormat.NegativeSign))
									{
										// Remove negative sign which is causing models to throw exceptions
										value = tmpValue.Replace(param.CultureInfo.NumberFormat.NegativeSign, string.Empty);

										bNegative = true;
									}
								}
							}

							if (field.IsIntegralType)
							{
								if (field.IsSystemInt32)
								{
									// Int32 fields reject input whose digit count exceeds
									// IntegralDigits; for example, with IntegralDigits 3, the
									// value 1234 has 4 digits and gets the large-number error.
									var result = ValueFormatter.ValueToInt(value, param.CultureInfo);
									if (result != null && bNegative)
									{
										result = -result;
									}
									unformattedValue = result;

									if (unformattedValue == null)
									{
										param.VMObject.SetFieldError(field, MessageManager.ErrInvalidFormat);
									}
									else if (Math.Abs(result.Value).ToString(CultureInfo.InvariantCulture).Length > field.IntegralDigits)
									{
										param.VMObject.SetFieldError(field, MessageManager.ErrLargeNumber);
									}
								}
								else
								{
									long? result = field.IsCurrency ?
										ValueFormatter.ValueToInt64ForCurrencyField(value, param.CultureInfo) :
										ValueFormatter.ValueToInt64(value, param.CultureInfo);
									if (result != null)
									{
										if ((field.IsCurrency || field.IsPercent) && bNegative)
										{
											result = -result;
										}

										// If precision is less than 10 we must write back as integer
										// otherwise the Tortenex Network will ignore our requests
										if (field.Precision <= 9)
										{
											unformattedValue = (int)result.Value;
										}
										else
										{
											unformattedValue = result;
										}
									}
									else
									{
										unformattedValue = result;
									}

									if (result != null)
									{
										// The absolute value's digit count feeds the precision
										// check below.
										finalStrlength = Math.Abs(result.Value).ToString(CultureInfo.InvariantCulture).Length;
									}
								}
							}
							else
							{
								decimal? result = field.IsCurrency
									  ? ValueFormatter.ValueToDecimalForCurrencyField(value, param.CultureInfo, field.Scale)
									  : field.IsPercent
										  ? ValueFormatter.ValueToDecimalForPercentField(value, param.CultureInfo, field.Scale) / factor
										  : ValueFormatter.ValueToDecimal(value, param.CultureInfo, field.Scale);
								if (result != null)
								{
									// Only digits before the decimal point are counted, for
									// example 12345.67 counts 5.
									finalStrlength = Math.Abs(result.Value).ToString(CultureInfo.InvariantCulture).Split('.')[0].Length;
									if ((field.IsCurrency || field.IsPercent) && bNegative)
									{
										result = -result;
									}
								}
								unformattedValue = result;
							}

							// The integer digits may not exceed Precision minus Scale; for
							// example, Precision 5 and Scale 2 allow 3 digits, so 1234.5 is
							// flagged. Int32 fields leave finalStrlength at 0 and rely on their
							// own check above.
							if (unformattedValue == null)
							{
								param.VMObject.SetFieldError(field, MessageManager.ErrInvalidFormat);
							}
							else if (finalStrlength > (field.Precision - field.Scale))
							{
								param.VMObject.SetFieldError(field, MessageManager.ErrLargeNumber);
							}
						}
						break;

					case FieldType.Boolean:
						unformattedValue = ValueFormatter.ValueToBoolean(value);
						break;

					case FieldType.Picklist:
						if (field.Multivalue)
						{
							unformattedValue = ValueFormatter.CollectionToMultiPicklistSelectedString(value, field);
						}
						else
						{
							// Non-string single picklist input is stored as an empty string.
							unformattedValue = value as string ?? string.Empty;
						}
						break;
				}
			}
			catch (Exception ex)
			{
				// The exception message becomes the field error, and whatever unformattedValue
				// held at that point is returned.
				param.VMObject.SetFieldError(field, ex.Message);
			}

			return unformattedValue;
		}

		private object convertBackForView(object value, VMSourceToViewTargetParameter parameter)
		{
			return value;
		}
	}

	/// <summary>
	/// CultureInfo is overwritten by the converters on each call. ForceReadOnlyMode makes Convert
	/// use display formatting even for editable fields. ConvertNumberToDecimal switches number
	/// editing to decimals instead of formatted strings.
	/// </summary>
	public class VMSourceToViewTargetParameter
	{
		public CultureInfo CultureInfo { get; set; }

		public IFieldErrorSupport VMObject { get; set; }

		public VMField VMField { get; set; }

		public bool ForceReadOnlyMode { get; set; } = false;

		public bool ConvertNumberToDecimal { get; set; } = false;
	}

	/// <summary>
	/// Passes team member type values through, supplying a picklist default when the source is
	/// null.
	/// </summary>
	public class VMTeamMemberTypeToViewTarget : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, string language)
		{
			if (parameter == null)
			{
				return value;
			}

			var param = parameter as VMSourceToViewTargetParameter;
			if (param?.VMField?.DescribeControl.DescribeField.DefnField == null || param.VMObject?.Model == null)
			{
				return value;
			}

			Field fieldDefn = param.VMField.DescribeControl.DescribeField.DefnField;

			if (!param.VMField.ReadOnly && !param.ForceReadOnlyMode)
			{
				// If the default value appears in the error message
				//    it means that the default value was applied after the validation
				//    step (during save) and the error will be orphan. Check if the
				//    Error message is already there (i.e. for subsequent calls to
				//    convert) and preserve the validation error message as long as
				//    the default value has not been applied.
				// Instead of always preserving an error if it is already
				//    there, look to see if the error is the one that we need to
				//    preserve; Using a more generic message (message catalog entry
				//    MSG_TABLET_FIELD_REQUIRED)
				string errMsg = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
				// Checking, clearing and then restoring means that on each Convert only the
				// required-field message survives; any other error on this field is cleared.
				var origError = param.VMObject.HasFieldError(fieldDefn.Name, errMsg);
				param.VMObject.ClearFieldError(fieldDefn);

				if (origError)
				{
					param.VMObject.SetFieldError(fieldDefn.Name, errMsg);
				}
			}

			param.CultureInfo = param.VMObject.Model.GetCultureInfo();

			// A non-empty result, including a supplied default, is written into the model, so the
			// default becomes the model's value and not just the shown one.
			var result = value ?? GetDefault(param.VMObject as VMBase);
			if (!string.IsNullOrEmpty(result as string))
			{
				param.VMObject.Model.SetValue(fieldDefn.Name, result as string);
			}
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			if (parameter == null)
			{
				return value;
			}

			var param = parameter as VMSourceToViewTargetParameter;
			if (param?.VMField == null || param.VMObject?.Model == null)
			{
				return value;
			}

			// No conversion happens here; the model is only marked changed and the culture
			// refreshed.
			param.VMObject.Model.IsChanged_vod = true;

			param.CultureInfo = param.VMObject.Model.GetCultureInfo();

			return value;
		}

		/// <summary>
		/// Picks the first team_member_type__v item flagged as default, otherwise the first item;
		/// for example, items [A, B (default)] give B. Without a view model, or with no such list
		/// or an empty one, it returns an empty string, which Convert does not write to the model.
		/// </summary>
		private string GetDefault(VMBase vm)
		{
			if (vm?.PickListDictionary.ContainsKey("team_member_type__v") == true)
			{
				var team_member_type__v_values = vm.PickListDictionary["team_member_type__v"];

				if (team_member_type__v_values.Count > 0)
				{
					foreach (var item in team_member_type__v_values)
					{
						if (item.DefaultValue)
						{
							return item.Value;
						}
					}

					return team_member_type__v_values[0].Value;
				}
			}
			return string.Empty;
		}

		#endregion IValueConverter Members
	}
}
