/*
 * Turns a bound picklist value into display text for an ExtField, using the field carried by an
 * ExtFieldPicklistConverterParam passed as the converter parameter. Conversion runs one way only.
 */
using Microsoft.UI.Xaml.Data;
using System;
using Tortenex.CrmDesktop.Common.Localization;

namespace SeltaVo.View.Controls
{
    public sealed class ExtFieldPicklistConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, string language)
        {
            // A null value stays null, while a non-null value with no usable parameter or another
            // field type yields an empty string.
            if (value == null) return null;
            string convResult  = "";
            var param = parameter as ExtFieldPicklistConverterParam;
            if (param != null)
            {
                switch (param.ProxyExtField.FieldType)
                {
                    case ExtFieldType.Picklist:
                    case ExtFieldType.RecordType:
                        // Single-value fields look up one label by the value's string form.
                        convResult = param.ProxyExtField.GetPicklistLabel(value.ToString());
                        break;
                    case ExtFieldType.MultiPicklist:
                        var defnField = param.ProxyExtField.ProxyTortenexPageField.VMField.DescribeControl.DescribeField.DefnField;
                        // Multi-select values are first joined into the selected-string form, then
                        // mapped to labels, both against the same field definition.
                        convResult = ValueFormatter.MultiPicklistSelectedStringToLabel(ValueFormatter.CollectionToMultiPicklistSelectedString(value, defnField), defnField);
                        break;
                }
            }
            return convResult;
        }

        public Object ConvertBack(Object value, Type targetType, object parameter, string language)
        {
            // Only one-way bindings are supported; writing back throws.
            throw new System.NotSupportedException();
        }
    }



    /// <summary>
    /// Wraps the ExtField so it can be supplied through the converter parameter.
    /// </summary>
    public class ExtFieldPicklistConverterParam
    {
        public ExtField ProxyExtField { get; set; }
        public ExtFieldPicklistConverterParam() { }
        public ExtFieldPicklistConverterParam(ExtField sourceExtField)
        {
            ProxyExtField = sourceExtField;
        }
    }
}
