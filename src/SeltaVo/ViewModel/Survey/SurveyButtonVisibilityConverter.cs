/*
 * Decides whether an app bar button is shown for a survey target. The bound value is the
 * MSurveyTarget and the converter parameter names the button. The error state is checked first,
 * then view mode versus edit mode, and any button or case not matched ends Collapsed.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Survey
{
    public class SurveyButtonVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var survTargetData = value as MSurveyTarget;
            // If the value is null (when exiting page), use default behavior
            if (survTargetData == null) return Visibility.Collapsed;
            var isUserSurvey = parameter as string;
            // An error overrides the mode, and only the done button stays visible.
            if (survTargetData.HasError)
            {
                if (isUserSurvey == "appbarDone") return Visibility.Visible;
                else return Visibility.Collapsed;
            }
            if (survTargetData.isViewMode)
            {
                if (isUserSurvey == "appbarSubmit" || isUserSurvey == "appbarSave" || isUserSurvey == "appbarCancel")
                    return Visibility.Collapsed;
                // In view mode, update is shown only for the recurring__v record type; other
                // buttons fall through to Collapsed.
                if (isUserSurvey == "appbarDone" || (isUserSurvey == "appbarUpdate" && survTargetData.RecordTypeName == "recurring__v"))
                    return Visibility.Visible;
            }//We are not in View mode
            else
            {
                if (isUserSurvey == "appbarSubmit" || isUserSurvey == "appbarCancel")
                    return Visibility.Visible;
                if (isUserSurvey == "appbarUpdate" || isUserSurvey == "appbarDone")
                    return Visibility.Collapsed;
                // In edit mode, save is hidden for recurring surveys and otherwise follows
                // HasSavedPicklistRecordTypeValue.
                if (isUserSurvey == "appbarSave")
                {
                    if (survTargetData.SurveyTargetType == SurveyTargetType.RecurringSurvey)
                        return Visibility.Collapsed;
                    else return survTargetData.HasSavedPicklistRecordTypeValue ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
