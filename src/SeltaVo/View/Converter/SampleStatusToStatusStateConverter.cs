using System;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// A sample, DEA or CDS status text ("Valid", "Invalid", "Pending", any case) to the StatusState
    /// the call's status control shows; no status gives None (the banner is hidden) and any other
    /// text Unknown.
    /// </summary>
    public sealed class SampleStatusToStatusStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is StatusState state)
            {
                return state;
            }

            string status = value?.ToString()?.Trim();
            if (string.IsNullOrEmpty(status))
            {
                return StatusState.None;
            }

            if (string.Equals(status, "Valid", StringComparison.OrdinalIgnoreCase))
            {
                return StatusState.Valid;
            }

            if (string.Equals(status, "Invalid", StringComparison.OrdinalIgnoreCase))
            {
                return StatusState.Invalid;
            }

            if (string.Equals(status, "Pending", StringComparison.OrdinalIgnoreCase))
            {
                return StatusState.Pending;
            }

            return StatusState.Unknown;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
