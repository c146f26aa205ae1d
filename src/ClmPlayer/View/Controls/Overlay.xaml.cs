/*
 * Code-behind for a XAML user control whose constructor only loads its markup.
 */
using Microsoft.UI.Xaml.Controls;

namespace ClmPlayer.View.Controls
{
    public partial class Overlay : UserControl
    {
        public Overlay()
        {
            InitializeComponent();
        }
    }
}
