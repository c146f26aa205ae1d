/*
 * A user control for one attendee user whose only behavior is appending caller-built grid sections
 * to its user grid.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
	public sealed partial class UACallAttendeeUserItem : UserControl
	{
		public UACallAttendeeUserItem()
		{
			this.InitializeComponent();
		}

        public void AddASFSection(Grid section)
        {
            UniqueASFUserGrid.Children.Add(section);
        }
	}
}
