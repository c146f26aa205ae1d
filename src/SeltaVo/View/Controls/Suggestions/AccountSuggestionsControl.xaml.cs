/*
 * A user control whose EnableVerticalScroll dependency property turns vertical scrolling of its
 * listView on or off. Changing the property runs a callback that writes the ScrollViewer attached
 * properties onto listView. When the control loads, ViewUtils also enables vertical snap points on
 * the same list.
 */
using SeltaVo.View.EM;
using SeltaVo.View.Utility;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Suggestions
{
    public sealed partial class AccountSuggestionsControl : UserControl
    {
        public bool EnableVerticalScroll
        {
            get => (bool)GetValue(EnableVerticalScrollProperty);
            set => SetValue(EnableVerticalScrollProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value changes, so a control left at the default false
        /// never runs it, and listView keeps whatever scroll settings its markup gives it.
        /// </summary>
        public static readonly DependencyProperty EnableVerticalScrollProperty =
            DependencyProperty.Register(
                nameof(EnableVerticalScroll),
                typeof(bool),
                typeof(AccountSuggestionsControl),
                new PropertyMetadata(
                    default(bool),
                    (d, a) => ((AccountSuggestionsControl)d).UpdateOnEnableVerticalScroll()
                )
            );

        /// <summary>
        /// Mode and scrollbar visibility switch as a pair. A disabled list neither scrolls nor
        /// shows a bar, and an enabled one shows its bar only when content overflows.
        /// </summary>
        private void UpdateOnEnableVerticalScroll()
        {
            if (EnableVerticalScroll)
            {
                listView.SetValue(ScrollViewer.VerticalScrollModeProperty, ScrollMode.Auto);
                listView.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            }
            else
            {
                listView.SetValue(ScrollViewer.VerticalScrollModeProperty, ScrollMode.Disabled);
                listView.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            }
        }

        public AccountSuggestionsControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Snap points are configured on Loaded, when listView is already part of the live visual
        /// tree, rather than in the constructor.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewUtils.EnableScrollViewerVerticalSnapPoints(listView);
        }
    }
}
