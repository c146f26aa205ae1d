/*
 * A tab item that hosts the SearchEmailTemplate control on the email page. Its constructor creates
 * the control with this tab as owner, then hands the localized header, the control and a mail icon
 * to SetData. It re-raises the control's entry-count changes with the tab as sender. The public
 * methods pass template and recipient changes straight through to the control. RenderDisplayTab
 * builds a 44x44 blue tile with an icon once and reuses it on later calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using MelneDor.Common.Applications.Services;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Converter;
using SeltaVo.View.Email;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.View.Controls.Email
{
    public class SearchTemplateEmailTab : EmailTabItem
    {
        /// <summary>
        /// Created in the constructor; every delegating member calls into it.
        /// </summary>
        private SearchEmailTemplate ctrl;
        /// <summary>
        /// Raised with this tab as sender each time the hosted control reports a new template
        /// count.
        /// </summary>
        public event EventHandler<int> EntryCountChanged;

        /// <summary>
        /// Localized text from the message catalog, falling back to "Email Templates".
        /// </summary>
        public string Header => MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_TEMPLATES_V,
            MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V,
            def: "Email Templates");

        /// <summary>
        /// Built on the first RenderDisplayTab call and reused afterwards.
        /// </summary>
        private Grid? _displayTab;

        public SearchTemplateEmailTab(IEmailPageMediator mediator, Func<IEnumerable<string>> getTemplateIdsInTabControl, string selectedTemplate, List<string> preSelectedProducts, List<ShortLinkResult> clmPresentationShortLinks, ApprovedEmailEntryModule entryPointModule)
        {
            // Marks the tab as one that shows a count.
            IsCountTabItem = true;
            EmailMediator = mediator;
            ctrl = new SearchEmailTemplate(this, getTemplateIdsInTabControl, selectedTemplate, preSelectedProducts, clmPresentationShortLinks, entryPointModule);
            SvgImageSource emailTabIconImageSource = SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/Mail.svg");
            ImageIconSource tabIconSource = new()
            {
                ImageSource = emailTabIconImageSource
            };
            SetData(Header, ctrl, tabIconSource, false, null);

            // From here on, count changes from the control are forwarded through
            // OnCtrlEntryCountChanged.
            ctrl.EntryCountChanged += OnCtrlEntryCountChanged;
        }

        private void OnCtrlEntryCountChanged(object sender, int count)
        {
            EntryCountChanged?.Invoke(this, count);
        }

        /// <summary>
        /// A zero-thickness border with a transparent brush leaves this tab with no visible border.
        /// </summary>
        public override Thickness TabBorderThickness => new Thickness(0, 0, 0, 0);

        public override Brush TabBorderBrush => new SolidColorBrush(Colors.Transparent);

        public void UnselectTemplate(string templateId)
        {
            ctrl.UnselectTemplate(templateId);
        }

        public void AssignAccounts(IEnumerable<AccountEmailInfo> accounts)
        {
            ctrl.AssignAccounts(accounts);
        }

        public override void RenderDisplayTab(StackPanel stackPanelContainer)
        {
            // The tile and its icon are created only on the first call.
            if (_displayTab == null)
            {
                Image displayTabIcon = new Image
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Width = 28,
                    Height = 28,
                    Source = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-create-blue.svg"))
                };
                _displayTab = new Grid
                {
                    Height = 44,
                    Width = 44,
                    Background = Application.Current.Resources["HeaderBlue"] as Brush
                };
                _displayTab.Children.Add(displayTabIcon);
            }
            // Later calls add the same cached grid again.
            stackPanelContainer.Children.Add(_displayTab);
        }

        /// <summary>
        /// Only the account list is forwarded, and only when the control exists.
        /// </summary>
        public override void RecipientChanged(IEnumerable<AccountEmailInfo> accounts, AccountEmailInfo selected)
        {
            if (ctrl != null)
            {
                ctrl.RecipientChanged(accounts);
            }
        }
    }
}
