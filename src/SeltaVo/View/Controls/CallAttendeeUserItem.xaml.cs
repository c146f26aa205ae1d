/*
 * Attendee user row whose code-behind only loads its XAML and lets callers append a Grid section
 * to ASFUserGrid.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
    public sealed partial class CallAttendeeUserItem
    {
        /// <summary>
        /// Add ASF section
        /// </summary>
        /// <param name="section">ASF section</param>
        public void AddASFSection(Grid section)
        {
            this.ASFUserGrid.Children.Add(section);
        }

        public CallAttendeeUserItem()
        {
            InitializeComponent();
        }
    }
}
