using System;
using System.Collections.Generic;
using SeltaVo.Utils;
using SeltaVo.View.Converter;
using SeltaVo.View.Email;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.View.Controls.Email
{
    /// <summary>
    /// Email tab that hosts a ViewTemplate and passes recipient changes on to it.
    /// </summary>
    public class ViewTemplateEmailTab : EmailTabItem
    {
        ViewTemplate ctrl;

        public ViewTemplateEmailTab(AccountEmailInfo selectedAccount, string templateId, IEmailPageMediator mediator)
        {
            // Mediator and account are set before the control is built, because the ViewTemplate
            // constructor reads the account through this tab.
            this.EmailMediator = mediator;
            this.Account = selectedAccount;
            ctrl = new ViewTemplate(this, templateId);
            String header = templateId;
            var icon = SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/Mail_Template.svg");
            var svgSource = new Microsoft.UI.Xaml.Controls.ImageIconSource()
            {
                ImageSource = icon
            };
            // The template id is also the tab header, shown with the mail template icon.
            SetData(header, ctrl, svgSource, true);
        }

        public override void RecipientChanged(IEnumerable<AccountEmailInfo> accounts, AccountEmailInfo selected)
        {
            // The account is always stored, but the visible control is refreshed only while this
            // tab is active; otherwise its Loaded handler picks up the stored account later.
            this.Account = selected;
            if (IsActiveTab)
                ctrl.UpdateUI(Account);
        }
    }
}
