/*
 * Code-behind for a consent type edit control, plus a converter that drops the top border of the
 * first item in a consent source's new opt-out or opt-in list. The bound value supplies the item
 * and, through its ConsentSource, the owning source. A bool converter parameter picks which of the
 * two lists is searched.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.ViewModel.ConsentCapture;

namespace SeltaVo.View.Controls.ConsentCapture
{
    public sealed partial class ConsentTypeEditControl : Microsoft.UI.Xaml.Controls.UserControl
    {
        public ConsentTypeEditControl()
        {
            this.InitializeComponent();
        }
    }
    public class ConsentSummaryItemBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null ||
                !(value is IMCConsentState))
            {
                return new Thickness(0, 1, 0, 0);
            }
            // Only a boxed bool parameter is accepted; any other type, including a string, gives
            // the default top border of 1.
            if (parameter == null ||
                !(parameter is bool))
            {
                return new Thickness(0, 1, 0, 0);
            }

            IMCConsentState consentState = (IMCConsentState)value;
            VMConsentSource consentSource = consentState.ConsentSource;
            System.Collections.ObjectModel.ObservableCollection<IMCConsentState> consentList = null;
            // true selects NewOptOuts and false selects NewOptIns.
            if ((bool)parameter)
            {
                consentList = consentSource.NewOptOuts;
            }
            else
            {
                consentList = consentSource.NewOptIns;
            }
            // The comparison is by reference: for a list [a, b], a gets no border and b gets a top
            // border of 1, so borders fall only between items.
            if (consentList.Count > 0 && consentList[0] == consentState)
            {
                return new Thickness(0);
            }
            else
            {
                return new Thickness(0, 1, 0, 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
