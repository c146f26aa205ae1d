using Microsoft.UI.Xaml;

namespace ResourceFactory.Resources.Common
{
    /// <summary>
    /// Resource dictionary of the card styles.
    /// </summary>
    public partial class CardResources : ResourceDictionary
    {
        public CardResources()
        {
            InitializeComponent();
        }
    }
}
