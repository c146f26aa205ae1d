/*
 * Shows a XAML element only when the bound modal-control type equals the enum name passed as the
 * converter parameter, and collapses it for any other value.
 */
using System;
using SeltaVo.ViewModel;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Controls
{
    public class ModalBtnTypeToVisibility : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, String language)
        {
            try
            {
                VmTortenexModalControl.TortenexModalControlType convertedParam;
                Enum.TryParse((String)parameter, out convertedParam);

                // The type check guards the unboxing cast, so a null or differently typed value
                // falls through to Collapsed.
                if (value is VmTortenexModalControl.TortenexModalControlType && convertedParam == (VmTortenexModalControl.TortenexModalControlType) value)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
            catch (System.Exception ex)
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// One-way only: converting back always yields Collapsed and never produces a modal type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return Visibility.Collapsed;
        }
    }
}
