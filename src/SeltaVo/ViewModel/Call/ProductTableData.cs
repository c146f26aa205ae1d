/*
 * Bindable objects for a product table: each RowData row holds a product record, a display name
 * and a background brush, and ProductTableData groups rows under a channel header. A converter
 * picks a foreground brush from an integer count, showing green when nothing remains.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Model.MCCP;
using SeltaVo.ViewModel;
using ColorUtils = SeltaVo.View.Utility.ColorUtils; 

namespace SeltaVo.ViewModel.Call
{
    public class RowData : TortenexObservableObject
    {
        /// <summary>
        /// Rows start white until a caller assigns another brush.
        /// </summary>
        private Brush _backgroundColor = ColorUtils.ColorWhite;

        public Brush BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                // Every assignment raises the notification, even when the new value equals the old
                // one.
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }

        private MMCCyclePlanProduct _data;
        public MMCCyclePlanProduct Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged(nameof(Data));
            }
        }

        private string _productName;
        public string ProductName
        {
            get { return _productName; }
            set
            {
                _productName = value;
                RaisePropertyChanged(nameof(ProductName));
            }
        }
    }

    public class ProductTableData : TortenexObservableObject
    {
        /// <summary>
        /// Plain auto-property, so unlike the other properties here it raises no change
        /// notification when set.
        /// </summary>
        public bool ShowHeader { get; set; }

        private string _ChannelHeaderName;
        public string ChannelHeaderName
        {
            get { return _ChannelHeaderName; }
            set
            {
                _ChannelHeaderName = value;
                RaisePropertyChanged(nameof(ChannelHeaderName));
            }
        }

        private List<RowData> _listData;

        /// <summary>
        /// Only replacing the whole list notifies bindings, since adding to or removing from a
        /// List&lt;T&gt; reports nothing.
        /// </summary>
        public List<RowData> ListData
        {
            get { return _listData; }
            set
            {
                _listData = value;
                RaisePropertyChanged(nameof(ListData));
            }
        }
    }
    public class ActivityRemainingForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Value must be null or a boxed int for the cast. For example, 0 gives green, while 3
            // or null gives black.
            if (value != null && (int)value == 0)
            {
                // The "as" cast yields null if the resource under this key is not a
                // SolidColorBrush.
                return Application.Current.Resources["ColorCalendarGreen"] as SolidColorBrush;
            }
            else
            {
                return ColorUtils.ColorBlack;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // One-way only: converting back always yields null.
            return null;
        }
    }

}
