using Microsoft.UI.Xaml;

namespace ResourceFactory.Common
{
    /// <summary>
    /// Resource dictionary of the sunrise bar's combo box style.
    /// </summary>
    public partial class SunriseComboBoxStyle : ResourceDictionary
    {
        public SunriseComboBoxStyle()
        {
            InitializeComponent();
        }
    }
}
