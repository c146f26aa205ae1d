using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Visibility of the expense-error button on the event list, from the event's failed expense
    /// flag.
    /// </summary>
    public class EventListViewShowExpenseErrorConverter : IValueConverter
    {
        /// <summary>
        /// Resolved once per converter instance through the service locator, so the provider must
        /// be registered before XAML creates this converter.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();


        /// <summary>
        /// Converter's current behavior is to set the visibilty of the "Show Expense Error" 
        /// button on the Engage list view. If the event has a failed expense, the button will be 
        /// shown to the user.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="language"></param>
        /// <returns> A Visbility type based on whether the event has a failed expense </returns>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            Visibility hideExpensesErrorButton = Visibility.Collapsed;
            Visibility showExpensesErrorButton = Visibility.Visible;

            MMedicalEvent event_ = value as MMedicalEvent;

            if (event_ != null)
            {
                // When the field definition is not found, the flag is not read and the button
                // stays hidden.
                var failedExpense = _metadataProvider.GetObjectField("failed_expense__v", "medical_event__v", true);

                if (failedExpense == null)
                {
                    return hideExpensesErrorButton;
                }

                // Compared with true so a null flag hides the button.
                if (event_.failed_expense__v == true)
                {
                    return showExpensesErrorButton;
                }
                else
                {
                    return hideExpensesErrorButton;
                }
            }
            return hideExpensesErrorButton;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
