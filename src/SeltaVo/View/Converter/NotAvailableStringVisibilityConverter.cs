/*
 * Shows an element in two cases: when an SObject's reference field is set but its referenced
 * record, or that record's name__v, is missing; or when the field is blank but listed in
 * RequiredReferenceFields. The converter parameter has the form "fieldName|referenceKey".
 */
using SeltaVo.Model;
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public class NotAvailableStringVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null || parameter == null)
            {
                return Visibility.Collapsed;
            }

            SObject sObject = value as SObject;
            string objNameString = parameter as string;

            if (string.IsNullOrWhiteSpace(objNameString) || sObject == null)
            {
                return Visibility.Collapsed;
            }

            // Only the first two segments are used, so "a|b|c" acts like "a|b"; fewer than two
            // segments hides the element.
            string[] fieldNameArray = objNameString.Split('|');

            if (fieldNameArray.Length < 2)
            {
                return Visibility.Collapsed;
            }

            try
            {
                // A non-string field value also counts as blank here, because of the as-string
                // cast.
                if (string.IsNullOrWhiteSpace(sObject.GetValue(fieldNameArray[0]) as string))
                {
                    if (sObject.RequiredReferenceFields.Contains(fieldNameArray[0]))
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;

                    }
                }
                else
                {
                    if (!sObject.References.ContainsKey(fieldNameArray[1]))
                    {
                        return Visibility.Visible;
                    }

                    if (string.IsNullOrWhiteSpace(sObject.References[fieldNameArray[1]].name__v))
                    {
                        return Visibility.Visible;
                    }
                }
            }
            catch { }

            // Any exception while reading the field or the references is swallowed and ends here,
            // hiding the element.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
