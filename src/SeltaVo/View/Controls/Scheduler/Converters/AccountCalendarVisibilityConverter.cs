/*
 * Decides whether a scheduler sidebar account shows its calendar control. It returns Visible only
 * for a top-level account with a non-empty id whose account page layout, built for its record
 * type, offers the multichannel calendar action. Every other value collapses, and ConvertBack is
 * not supported.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Metadata;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    public class AccountCalendarVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The checks short-circuit left to right, so the page config is built only after the
            // cheaper type, child and id tests pass.
            if (value is SchedulerSidebarItem account
                && !account.IsChildAccount
                && !string.IsNullOrEmpty(account?.AccountId)
                && DescribePageBuilder.CreatePageConfig("account__v", account.AccountRecordTypeId, eObjectState.eObjStateNone).TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "multichannel_calendar__v")!=null)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
