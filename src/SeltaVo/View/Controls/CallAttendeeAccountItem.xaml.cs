/*
 * Attendee account row whose code-behind only loads its XAML and lets callers append a Grid
 * section to ASFAccountGrid.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
    public sealed partial class CallAttendeeAccountItem
    {
        /// <summary>
        /// Add ASF section
        /// </summary>
        /// <param name="section">ASF section</param>
        public void AddASFSection(Grid section)
        {
            this.ASFAccountGrid.Children.Add(section);
        }

        public CallAttendeeAccountItem()
        {
            InitializeComponent();
        }
    }
}
