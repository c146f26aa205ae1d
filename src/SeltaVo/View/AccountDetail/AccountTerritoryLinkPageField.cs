/*
 * Renders an account's territory as a clickable link, or as a plain styled text box when no
 * territory text is found. When the control is created, it asks RepoAccounts for the link text of
 * the current MAccount, and that call also fills `_vmTerritoryLink` by ref. A click on the link
 * opens a popup with a TerritoryLinkFlyout whose DataContext is that same view model, so the popup
 * shows data from the latest lookup. The constructor binds the field one way to the model's
 * territory__v.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Controls.AccountDetail;
using SeltaVo.View.Metadata;
using Application = Microsoft.UI.Xaml.Application;
using Colors = Microsoft.UI.Colors;
using Tortenex.CrmDesktop.Common.Features;
using VAccountTerrLinkViewModel = SeltaVo.ViewModel.Account.AccountDetail.VMTerritoryLink;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.View.AccountDetail
{
    public class AccountTerritoryLinkPageField : TortenexPageField
    {
        /// <summary>
        /// This is set only when the data context holds an MAccount, so otherwise the text from an
        /// earlier call is kept.
        /// </summary>
        private string _territoryLinkText = string.Empty;
        /// <summary>
        /// Filled by ref in CreateControlInstance and reused as the popup's DataContext, which
        /// links the lookup to the click handler.
        /// </summary>
        private VAccountTerrLinkViewModel _vmTerritoryLink  = new VAccountTerrLinkViewModel();

        public AccountTerritoryLinkPageField(DescribeFieldConfig descr) : base(descr)
        {
            // OneWay: the field follows Model.territory__v but never writes back to it.
            PageFieldBinding = new Binding
            {
                Path = new PropertyPath("Model.territory__v"),
                Mode = BindingMode.OneWay
            };
        }

        internal override FrameworkElement CreateControlInstance()
        {
            var outerBorder = new Border();

            var vm = GetDataContext();
            // The type pattern also covers a null view model or a null model, and in either case
            // no repository lookup is made.
            if (vm?.Model is MAccount account)
            {
                _territoryLinkText = RepoAccounts.GetTerritoryLinkTextAndUserInfo(account.id, ref _vmTerritoryLink);
            }

            // Null or empty text skips the link and falls through to the TextBox.
            if (!string.IsNullOrEmpty(_territoryLinkText))
            {
                var txtTerrLink = new TextBlock
                {
                    Text = _territoryLinkText,
                    Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.Primitive_Content)
                };

                // Zero padding and left alignment keep the link text in line with ordinary field
                // values.
                var buttonFlyout = new HyperlinkButton()
                {
                    Padding = new Thickness(0),
                    VerticalAlignment = VerticalAlignment.Stretch,
                    VerticalContentAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Content = txtTerrLink
                };

                buttonFlyout.Click += TerrLinkOnClick;
                outerBorder.Child = buttonFlyout;

                return outerBorder;
            }

            return new TextBox() { Style = Application.Current.Resources["TortenexValueTextBoxStyle"] as Style };
        }

        private void TerrLinkOnClick(object sender, RoutedEventArgs e)
        {
            // Each click creates a new popup, and because light dismiss is off, a click outside it
            // does not close it.
            var flyoutPopup = new Popup()
            {
                IsLightDismissEnabled = false,
                DataContext = _vmTerritoryLink,
                XamlRoot = App.XamlRoot,
                Child = new TerritoryLinkFlyout()
            };
            flyoutPopup.IsOpen = true;
        }

    }
}
