/*
 * Shows a list of text items as buttons inside a TortenexFlyout that opens to the right of a
 * target control. GetMenuFlyout creates the flyout and this content together. The content builds
 * its buttons when it loads, and a click records the chosen position in SelectedItem and closes
 * the flyout. SelectedItem stays -1 when nothing was chosen, which lets a caller reading it after
 * the flyout closes tell a choice from a dismissal.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class MenuFlyout : UserControl
    {
        public FrameworkElement PlacementTarget { get; private set; }

        public List<TortenexMenuFlyoutItem> ListMenuItems => listMenu;

        /// <summary>
        /// MaxWidth of 270 matches the button width, so each button fills the flyout.
        /// </summary>
        public static TortenexFlyout GetMenuFlyout(FrameworkElement parentControl, List<TortenexMenuFlyoutItem> listMenu)
        {
            TortenexFlyout flyout = new TortenexFlyout()
            {
                MaxWidth = 270,
                Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right
            };

            MenuFlyout content = new MenuFlyout(flyout, listMenu)
            {
                PlacementTarget = parentControl
            };

            flyout.Content = content;
            flyout.PlacementTarget = parentControl;
            return flyout;
        }

        private TortenexFlyout parentFlyout;
        private List<TortenexMenuFlyoutItem> listMenu;
        /// <summary>
        /// Holds -1 until a button is clicked, then that button's index.
        /// </summary>
        public int SelectedItem = -1;
        public MenuFlyout(TortenexFlyout parentFlyout, List<TortenexMenuFlyoutItem> listMenu)
        {
            SelectedItem = -1;
            this.parentFlyout = parentFlyout;
            this.listMenu = listMenu;
            InitializeComponent();
        }

        /// <summary>
        /// Null entries are skipped and use up no index, so each Tag counts only the shown items.
        /// For [A, null, B], B gets Tag 1 rather than its list position 2.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (listMenu != null)
            {
                int nIndex = 0;
                foreach(TortenexMenuFlyoutItem item in listMenu)
                {
                    if (item != null)
                    {
                        Button btn = new Button()
                        {
                            Width = 270,
                            Height = 44,
                            Padding = new Thickness(16, 0, 16, 0),
                            Style = Application.Current.Resources["SunriseContentButtonStyle"] as Style,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            Content = new TextBlock()
                            {
                                Text = item.Text,
                                Style = Tortenex.CrmDesktop.Common.Features.ResourceLookup.GetTypographyStyle(Tortenex.CrmDesktop.Common.Features.TypographyThemeResourceKey.SFProTextMedium16)
                            },
                            Tag = nIndex
                        };
                        btn.Click += btn_Click;
                        mainPanel.Children.Add(btn);

                        nIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// parentFlyout is set to null after the first click, so later clicks fail the check and
        /// SelectedItem keeps the first choice.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is Button && parentFlyout != null)
            {
                Button btn = sender as Button;
                SelectedItem = (int)btn.Tag;
                parentFlyout.IsOpen = false;
                parentFlyout = null;
            }
        }
    }

    /// <summary>
    /// A menu entry holds only its display text. Its position in the list is what SelectedItem
    /// reports.
    /// </summary>
    public class TortenexMenuFlyoutItem
    {
        public string Text { get; set; }
        public TortenexMenuFlyoutItem(string text)
        {
            Text = text;
        }
    }
}
