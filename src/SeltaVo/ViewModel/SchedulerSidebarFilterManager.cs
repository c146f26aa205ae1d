/*
 * Decides whether one record matches a single sidebar filter condition, with one comparer class
 * per kind of field value: text, email, phone, URL, checkbox, number, date-time and date. A caller
 * asks a comparer for CompareSObjProperty on a record. That method resolves the record's CLR type
 * from SidebarFilterConstants.SupportedTypes by table name and reads the named member by
 * reflection, falling back to the record's custom fields. It then hands the raw value to the
 * subclass's DoCompare. Each DoCompare accepts only the operators its constructor put into
 * Operators. It returns false, rather than throwing, on null values, empty filter text, wrong
 * value types or unparsable input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.UI.Xaml;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
  /// <summary>
  /// Each instance is bound to one table and one property at construction, so one comparer can test
  /// the same field on any number of records.
  /// </summary>
  public abstract class SidebarFilterBaseType
  {
    /// <summary>
    /// Used as the key into SidebarFilterConstants.SupportedTypes; a table missing from that map
    /// makes every comparison false.
    /// </summary>
    protected string TableName;
    protected string PropertyName;

    public abstract bool DoCompare(object propertyValue, string comparedValue, string oper, SidebarFilterItem filterItem);

    /// <summary>
    /// Filled by the constructors along the inheritance chain, base first, so a subclass ends up
    /// with its parent's operators plus any it adds. DoCompare treats an operator outside this list
    /// as no match.
    /// </summary>
    public List<string> Operators = new List<string>();
    protected SidebarFilterBaseType(string tableName, string propertyName)
    {
      this.TableName = tableName;
      this.PropertyName = propertyName;
    }

    /// <summary>
    /// Entry point for filtering a record. The DoCompare override only ever sees a value already
    /// pulled out of the record.
    /// </summary>
    public bool CompareSObjProperty(SObject sobjToBeCompared, string comparedValue, string oper, SidebarFilterItem filterItem)
    {
      if (sobjToBeCompared == null || string.IsNullOrEmpty(this.TableName) || !SidebarFilterConstants.SupportedTypes.ContainsKey(this.TableName))
      {
        return false;
      }

      object propertyValue;
      // The bool result is not checked. A missing member leaves propertyValue null, and each
      // DoCompare in this file returns false for null.
      this.TryGetMember(this.PropertyName, SidebarFilterConstants.SupportedTypes[this.TableName], sobjToBeCompared, out propertyValue);
      return this.DoCompare(propertyValue, comparedValue, oper, filterItem);
    }

    /// <summary>
    /// Looks for a member in a fixed order: a property first, then a field, then the record's
    /// CustomFields dictionary. The first match wins, so a custom field whose key equals a property
    /// or field name is never reached. Name matching is exact and case-sensitive.
    /// </summary>
    private bool TryGetMember(string propertyName, Type type, object inputObj, out object result)
    {
      try
      {
        PropertyInfo pInfo = type.GetRuntimeProperties().FirstOrDefault(x => x.Name == propertyName);
        if (pInfo != null)
        {
          result = pInfo.GetValue(inputObj);
          return true;
        }

        FieldInfo fInfo = type.GetRuntimeFields().FirstOrDefault(x => x.Name == propertyName);
        if (fInfo != null)
        {
          result = fInfo.GetValue(inputObj);
          return true;
        }

        // The custom-field fallback needs an SObject instance; for other inputs, a name that
        // matches no reflected member gives no value.
        SObject obj = inputObj as SObject;
        if (obj != null && obj.CustomFields.ContainsKey(propertyName))
        {
          result = obj.CustomFields[propertyName];
          return true;
        }

        result = null;
        return false;
      }
      catch
      {
        // Any reflection failure, such as an instance that does not fit the looked-up type, counts
        // as a missing value and does not propagate.
        result = null;
        return false;
      }
    }
  }

  public class SidebarTextType : SidebarFilterBaseType
  {
    /// <summary>
    /// The constructor below sets this to false, so text comparisons in this class and its
    /// subclasses ignore case unless something sets it back to true.
    /// </summary>
    protected bool caseSensitive = true;
    public SidebarTextType(string tableName, string propertyName)
      : base(tableName, propertyName)
    {
      this.caseSensitive = false;
      this.Operators.Add(SidebarFilterConstants.EqualsTo);
      this.Operators.Add(SidebarFilterConstants.NotEquals);
      this.Operators.Add(SidebarFilterConstants.Contains);
      this.Operators.Add(SidebarFilterConstants.NotContains);
      this.Operators.Add(SidebarFilterConstants.Starts);
    }

    public override bool DoCompare(object propertyValue, string comparedValue, string oper, SidebarFilterItem filterItem)
    {
      // Non-string values never match. For example, a number stored in a text-configured property
      // returns false rather than being converted.
      if (propertyValue == null || string.IsNullOrEmpty(comparedValue) || !this.Operators.Contains(oper) || !(propertyValue is string))
      {
        return false;
      }

      string targetValue = (string)propertyValue;
      // Equality and inequality use culture-aware comparison, so case folding follows the current
      // culture.
      var sc = this.caseSensitive == true ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
      if (oper == SidebarFilterConstants.EqualsTo)
      {
        return string.Compare(targetValue, comparedValue, sc) == 0;
      }
      else if (oper == SidebarFilterConstants.NotEquals)
      {
        return string.Compare(targetValue, comparedValue, sc) != 0;
      }
      else
      {
        // string.Contains and the single-argument overload used here for substrings are ordinal,
        // so case is dropped by upper-casing both sides first. For example, "Smith" with Contains
        // "mit" becomes "SMITH" and "MIT" and matches.
        if (!this.caseSensitive)
        {
          targetValue = targetValue.ToUpper();
          comparedValue = comparedValue.ToUpper();
        }

        if (oper == SidebarFilterConstants.Contains)
        {
          return targetValue.Contains(comparedValue);
        }
        else if (oper == SidebarFilterConstants.NotContains)
        {
          return !targetValue.Contains(comparedValue);
        }
        else if (oper == SidebarFilterConstants.Starts)
        {
          return targetValue.StartsWith(comparedValue);
        }
      }

      return false;
    }
  }

  /// <summary>
  /// Reuses the text comparison unchanged; its operators come from the SidebarTextType constructor.
  /// </summary>
  public class SidebarEmailType : SidebarTextType
  {
    public SidebarEmailType(string tableName, string propertyName)
      : base(tableName, propertyName)
    {
      this.caseSensitive = false;
    }
  }

  /// <summary>
  /// Phone numbers are compared after removing formatting, so differently punctuated forms of the
  /// same digits count as equal.
  /// </summary>
  public class SidebarPhoneType : SidebarTextType
  {
    public SidebarPhoneType(string tableName, string propertyName)
      : base(tableName, propertyName)
    {
    }

    public override bool DoCompare(object propertyValue, string comparedValue, string oper, SidebarFilterItem filterItem)
    {
      if (propertyValue == null || string.IsNullOrEmpty(comparedValue) || !this.Operators.Contains(oper) || !(propertyValue is string))
      {
        return false;
      }

      // Only whitespace and hyphens are removed; parentheses, dots and a plus sign stay. For
      // example, "555-123 4567" and "5551234567" both become "5551234567" and are equal.
      string comparedStr = new string(comparedValue.ToCharArray().Where(c => !Char.IsWhiteSpace(c) && c != '-').ToArray());
      string propertyStr = new string(((string)propertyValue).ToCharArray().Where(c => !Char.IsWhiteSpace(c) && c != '-').ToArray());
      var sc = StringComparison.CurrentCultureIgnoreCase;
      if (oper == SidebarFilterConstants.EqualsTo)
      {
        return string.Compare(propertyStr, comparedStr, sc) == 0;
      }
      else if (oper == SidebarFilterConstants.NotEquals)
      {
        return string.Compare(propertyStr, comparedStr, sc) != 0;
      }
      else
      {
        if (oper == SidebarFilterConstants.Contains)
        {
          return propertyStr.Contains(comparedStr);
        }
        else if (oper == SidebarFilterConstants.NotContains)
        {
          return !propertyStr.Contains(comparedStr);
        }
        else if (oper == SidebarFilterConstants.Starts)
        {
          return propertyStr.StartsWith(comparedStr);
        }
      }

      return false;
    }
  }

  public class SidebarUrlType : SidebarTextType
  {
    public SidebarUrlType(string tableName, string propertyName)
      : base(tableName, propertyName)
    {
      this.caseSensitive = false;
    }
  }

  public class SidebarCheckBoxType : SidebarFilterBaseType
  {
    /// <summary>
    /// Localized yes and no labels, read once at construction; the filter text is expected to carry
    /// one of these labels rather than "true" or "false".
    /// </summary>
    private string _yes;
    private string _no;

    public SidebarCheckBoxType(string tableName, string propertyName)
      : base(tableName, propertyName)
    {
      this._yes = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, "Common", "Yes");
      this._no = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, "Common", "No");
      this.Operators.Add(SidebarFilterConstants.EqualsTo);
      this.Operators.Add(SidebarFilterConstants.NotEquals);
    }

    public override bool DoCompare(object propertyValue, string comparedValue, string oper, SidebarFilterItem filterItem)
    {
      if (propertyValue == null || string.IsNullOrEmpty(comparedValue) || !this.Operators.Contains(oper) || !(propertyValue is bool))
      {
        return false;
      }

      // The comparison is exact and case-sensitive. For example, with the default labels a true
      // value is "Yes", so EqualsTo "Yes" matches while "yes" does not.
      if (oper == SidebarFilterConstants.EqualsTo)
      {
        return this.Convert((bool)propertyValue) == comparedValue;
      }
      else
      {
        return this.Convert((bool)propertyValue) != comparedValue;
      }
    }

    private string Convert(bool value)
    {
      return value ? this._yes : this._no;
    }
  }

  /// <summary>
  /// Numeric comparer that handles decimal, int and long values, parsing the filter text into the
  /// same type as the stored value.
  /// </summary>
  public class SidebarDecimalType : SidebarFilterBaseType
  {
    public SidebarDecimalType(string tableName, string propertyName)
      : base(tableName, propertyName)
    {
      this.Operators.Add(SidebarFilterConstants.EqualsTo);
      this.Operators.Add(SidebarFilterConstants.NotEquals);
      this.Operators.Add(SidebarFilterConstants.GreaterThan);
      this.Operators.Add(SidebarFilterConstants.GreaterThanEq);
      this.Operators.Add(SidebarFilterConstants.LessThan);
      this.Operators.Add(SidebarFilterConstants.LessThanEq);
    }

    public override bool DoCompare(object propertyValue, string comparedValue, string oper, SidebarFilterItem filterItem)
    {
      // Unlike the other comparers there is no single type check here; the value's runtime type
      // picks one of the three blocks below.
      if (propertyValue == null || string.IsNullOrEmpty(comparedValue) || !this.Operators.Contains(oper))
      {
        return false;
      }

      if (propertyValue is decimal)
      {
        decimal comparedNumeric;
        // Parsed with the current culture and NumberStyles.Number, so group separators and a
        // decimal point in the culture's own format are accepted. For example, in an English
        // culture "1,250.5" parses as 1250.5.
        if (!decimal.TryParse(comparedValue, NumberStyles.Number, CultureInfo.CurrentCulture, out comparedNumeric))
        {
          return false;
        }

        decimal propertyNumeric = (decimal)propertyValue;
        if (oper == SidebarFilterConstants.EqualsTo)
        {
          return propertyNumeric == comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.NotEquals)
        {
          return propertyNumeric != comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.LessThan)
        {
          return propertyNumeric < comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.LessThanEq)
        {
          return propertyNumeric <= comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.GreaterThan)
        {
          return propertyNumeric > comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.GreaterThanEq)
        {
          return propertyNumeric >= comparedNumeric;
        }
      }

      if (propertyValue is int)
      {
        int comparedNumeric;
        // An int property needs filter text that parses as int in the current culture, and parse
        // failure gives false. A value outside the int range is one such failure.
        if (!int.TryParse(comparedValue, NumberStyles.Number, CultureInfo.CurrentCulture, out comparedNumeric))
        {
          return false;
        }

        int propertyNumeric = (int)propertyValue;
        if (oper == SidebarFilterConstants.EqualsTo)
        {
          return propertyNumeric == comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.NotEquals)
        {
          return propertyNumeric != comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.LessThan)
        {
          return propertyNumeric < comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.LessThanEq)
        {
          return propertyNumeric <= comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.GreaterThan)
        {
          return propertyNumeric > comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.GreaterThanEq)
        {
          return propertyNumeric >= comparedNumeric;
        }
      }

      if (propertyValue is long)
      {
        long comparedNumeric;
        if (!long.TryParse(comparedValue, NumberStyles.Number, CultureInfo.CurrentCulture, out comparedNumeric))
        {
          return false;
        }

        long propertyNumeric = (long)propertyValue;
        if (oper == SidebarFilterConstants.EqualsTo)
        {
          return propertyNumeric == comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.NotEquals)
        {
          return propertyNumeric != comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.LessThan)
        {
          return propertyNumeric < comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.LessThanEq)
        {
          return propertyNumeric <= comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.GreaterThan)
        {
          return propertyNumeric > comparedNumeric;
        }
        else if (oper == SidebarFilterConstants.GreaterThanEq)
        {
          return propertyNumeric >= comparedNumeric;
        }
      }

      // Reached for any other runtime type, such as double or float, which therefore never
      // matches.
      return false;
    }
  }

  /// <summary>
  /// Same operators and parsing as date-time, but the time of day is dropped before comparing.
  /// </summary>
  public class SidebarDateOnlyType : SidebarDateTimeType
  {
    public SidebarDateOnlyType(string tableName, string propertyName)
      : base(tableName, propertyName)
    {
      DateOnly = true;
    }
  }

  public class SidebarDateTimeType : SidebarFilterBaseType
  {
    /// <summary>
    /// When true, DoCompare truncates both sides to midnight before comparing.
    /// </summary>
    protected bool DateOnly;

    public SidebarDateTimeType(string tableName, string propertyName)
      : base(tableName, propertyName)
    {
      this.Operators.Add(SidebarFilterConstants.EqualsTo);
      this.Operators.Add(SidebarFilterConstants.NotEquals);
      this.Operators.Add(SidebarFilterConstants.GreaterThan);
      this.Operators.Add(SidebarFilterConstants.GreaterThanEq);
      this.Operators.Add(SidebarFilterConstants.LessThan);
      this.Operators.Add(SidebarFilterConstants.LessThanEq);
    }

    public override bool DoCompare(object propertyValue, string comparedValue, string oper, SidebarFilterItem filterItem)
    {
      if (propertyValue == null || string.IsNullOrEmpty(comparedValue) || !this.Operators.Contains(oper) || !(propertyValue is DateTime))
      {
        return false;
      }

      DateTime comparedDate;
      // The filter text is parsed in the current culture; text that does not parse gives false
      // rather than an exception.
      if (!DateTime.TryParse(comparedValue, CultureInfo.CurrentCulture, DateTimeStyles.None, out comparedDate))
      {
        return false;
      }

      DateTime propertyDate = (DateTime)propertyValue;
      // With truncation, a stored value at 14:30 equals filter text for the same day with no time,
      // and LessThan that day is false.
      if (DateOnly)
      {
        comparedDate = new DateTime(comparedDate.Year, comparedDate.Month, comparedDate.Day);
        propertyDate = new DateTime(propertyDate.Year, propertyDate.Month, propertyDate.Day);
      }

      if (oper == SidebarFilterConstants.EqualsTo)
      {
        return propertyDate == comparedDate;
      }
      else if (oper == SidebarFilterConstants.NotEquals)
      {
        return propertyDate != comparedDate;
      }
      else if (oper == SidebarFilterConstants.LessThan)
      {
        return propertyDate < comparedDate;
      }
      else if (oper == SidebarFilterConstants.LessThanEq)
      {
        return propertyDate <= comparedDate;
      }
      else if (oper == SidebarFilterConstants.GreaterThan)
      {
        return propertyDate > comparedDate;
      }
      else if (oper == SidebarFilterConstants.GreaterThanEq)
      {
        return propertyDate >= comparedDate;
      }

      return false;
    }
  }

  /// <summary>
  /// Single-choice picklist comparer. It reuses the multi-selection comparer with
  /// multipleSelections turned off.
  /// </summary>
  public class SidebarPickListType : SidebarPickListMultiSelectionsType
  {
    public SidebarPickListType(string tableName, string propertyName)
      : base(tableName, propertyName)
    {
      this.multipleSelections = false;
    }
  }
}
