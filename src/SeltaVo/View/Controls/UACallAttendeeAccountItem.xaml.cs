/*
 * A user control for one attendee account that raises a data-less event when its checkbox is
 * clicked, and lets callers append grid sections to its account grid.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
	public sealed partial class UACallAttendeeAccountItem : UserControl
	{
	    public event System.EventHandler<System.EventArgs> UAAttendeeMassCheckboxClickedEvent;

        public UACallAttendeeAccountItem()
		{
			this.InitializeComponent();
		}

        private void Checkbox_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is raised when no handler is subscribed, and the args are empty, so
            // subscribers must use the sender to tell which item was clicked.
            if (this.UAAttendeeMassCheckboxClickedEvent != null)
            {
                UAAttendeeMassCheckboxClickedEvent(this, System.EventArgs.Empty);
            }
        }

        public void AddASFSection(Grid section)
        {
            UniqueASFAccountGrid.Children.Add(section);
        }
	}
}
