using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI.Core;
using static SeltaVo.Settings.MessageCatalogConstants;
using static SeltaVo.Settings.MessageManager;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// User control showing a message when a search returns no records
    /// </summary>
    public sealed partial class NoSearchResultControl : UserControl
    {
        /// <summary>
        /// Dependency property for the displayed message.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(NoSearchResultControl),
                new PropertyMetadata(null, (d, e) => ((NoSearchResultControl)d).UpdateControlText()));

        /// <summary>
        /// Property to return/set the displayed message
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// A null Text shows an empty message rather than the catalog default set in the
        /// constructor.
        /// </summary>
        private void UpdateControlText()
        {
            if (Text != null)
            {
                tbNoSearchResult.Text = Text;
            }
            else
            {
                tbNoSearchResult.Text = string.Empty;
            }
        }

        public NoSearchResultControl()
        {
            this.InitializeComponent();
            // The default text from the catalog stays until Text is set; the callback only runs
            // when Text changes, so setting null first has no effect.
            tbNoSearchResult.Text = getMessageCatalogWithDefault(MSG_TABLET_NO_RECORDS, MSG_CAT_TABLET, "No records to display");
        }
    }
}
