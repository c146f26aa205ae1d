/*
 * Turns an attendee record into a display label for its status. The label comes from the metadata
 * provider's picklist for event_attendee__v. If the stored value has no label, the lookup is
 * retried with the _vod suffix added or removed. If that also fails, the raw value is shown.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;

namespace SeltaVo.View.Converter
{
    public class AttendeeStatusValueConverter : IValueConverter
    {
        /// <summary>
        /// The provider is resolved through the service locator when the converter is constructed,
        /// so it must be registered before XAML creates this converter.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is SObject sobj)
            {
                // A missing or non-string status gives null, which leads to the empty-string
                // result below.
                var attendeeStatusValue = sobj.GetValue("Status_vod__c") as string;
                var objectName = "event_attendee__v";
                if (string.IsNullOrEmpty(attendeeStatusValue) == false)
                {
                    var pickListValue = _metadataProvider.GetPicklistLabel(attendeeStatusValue, objectName, "Status_vod__c");
                    if (string.IsNullOrEmpty(pickListValue) == false) return pickListValue;

                    var pickListValueOldName = string.Empty;
                    // The suffix is swapped. For example, Attended_vod is retried as Attended, and
                    // Attended is retried as Attended_vod.
                    if (attendeeStatusValue.EndsWith("_vod"))
                    {
                        pickListValueOldName = attendeeStatusValue.Remove(attendeeStatusValue.LastIndexOf("_vod"));
                    }
                    else
                    {
                        pickListValueOldName = attendeeStatusValue + "_vod";
                    }

                    pickListValue = _metadataProvider.GetPicklistLabel(pickListValueOldName, objectName, "Status_vod__c");
                    if (string.IsNullOrEmpty(pickListValue) == false) return pickListValue;

                    // If neither name has a picklist label, the stored value is shown as is.
                    return attendeeStatusValue;
                }
            }

            // Non-SObject input, or an empty status, gives an empty string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
