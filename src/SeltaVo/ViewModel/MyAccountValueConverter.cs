/*
 * Turns an AccountDetail bound to a list cell into the display text for one column. The binding
 * parameter holds the column index as text, which is looked up in a static header definition
 * shared by all converter instances and replaceable through HeaderData. Any other input, or an
 * unknown column, yields null.
 */
using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.ViewModel.MyAccounts;

namespace SeltaVo.ViewModel
{
    public class MyAccountValueConverter : IValueConverter
    {
        private static DataListViewHeader _headerData = new DataListViewHeader();

        public static DataListViewHeader HeaderData
        {
            get
            {
                return _headerData;
            }
            set
            {
                _headerData = value;
            }
        }

        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            if (obj is AccountDetail data)
            {
                // A null parameter throws on ToString, and a non-numeric one makes int.Parse
                // throw.
                int columnIndex = int.Parse(parameter.ToString());
                if (_headerData.GetHeaderColumnByIndex(columnIndex) is HeaderColumn column)
                    return column.GetValueString(data);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
