/*
 * Turns a DCRButtonStyle value into a Style from the application resources, using the enum
 * member's name as the key. It returns null for a null or non-DCRButtonStyle value, for None, for
 * a missing key, or for a resource that is not a Style. Conversion is one-way only.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.ConsentCapture
{
    public class DCRButtonStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null || !(value is DCRButtonStyle))
            {
                return null;
            }

            DCRButtonStyle dcrButtonStyle = (DCRButtonStyle)value;
            if(dcrButtonStyle == DCRButtonStyle.None)
            {
                return null;
            }

            // A value whose name is X looks up the resource key "X"; checking ContainsKey first
            // turns a missing entry into a null result.
            if (!Application.Current.Resources.ContainsKey(dcrButtonStyle.ToString()))
            {
                return null;
            }

            return Application.Current.Resources[dcrButtonStyle.ToString()] as Style;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Two-way bindings through this converter fail with NotSupportedException.
            throw new System.NotSupportedException();
        }
    }
}
