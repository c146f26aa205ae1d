using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;

namespace SeltaVo.View.Converter
{
    // Converts a VM's value to a UI type
    public sealed class VMValueToAccountPlanStatusConverter : IValueConverter
    {
        #region Public Interface
        /// <summary>
        /// Returns the formatted field value followed by a comma and the plan's status text (Active
        /// or Inactive) when the active flag converts to a non-empty string; otherwise returns an
        /// empty string.
        /// </summary>
        public object Convert(object sObj, Type targetType, object parameter, string language)
        {
            MAccountPlan pltManager = sObj as MAccountPlan;
            if (pltManager == null)
            {
                return string.Empty;
            }
            // call the UI converter for the value of the field
            VMValueToViewConverter fieldValueConverter = new VMValueToViewConverter();
            // The plan is passed as the record, so parameter must be a dotted path starting with
            // the account plan object name.
            string valueStr = fieldValueConverter.Convert(sObj, targetType, parameter, language) as string;
            if (string.IsNullOrEmpty(valueStr))
            {
                return string.Empty;
            }

            // add the status is active or not
            ActiveToStringConverter activeValueConverter = new ActiveToStringConverter();
            string activeValueStr = activeValueConverter.Convert(pltManager.active__v, typeof(string), null, null) as string;
            if (!string.IsNullOrEmpty(activeValueStr)) 
            {
                return valueStr + ", " + activeValueStr;
            }
            return string.Empty;
        }

       
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
        
        #endregion

    }
}
