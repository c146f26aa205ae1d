/*
 * Code-behind for a notes popup user control, which only loads its markup, together with a
 * converter that turns a line count into a height.
 */
using Tortenex.CrmDesktop.Views.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Controls.ConsentCapture
{
    public sealed partial class ConsentDCRNotesPopupCtrl : Microsoft.UI.Xaml.Controls.UserControl
    {
        public ConsentDCRNotesPopupCtrl()
        {
            this.InitializeComponent();
        }
    }

    public class NotesHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Calculates the height from the number of lines
            if (value is int multiplier)
            {
                // Each line adds 25, so a count of 3 gives 75 and a count of 0 gives 0.
                return multiplier * 25;
            }
            // Null and any non-int value fall back to the height of one line.
            return 25;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
