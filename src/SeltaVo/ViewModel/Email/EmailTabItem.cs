using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Controls.TabCtrl;
using SeltaVo.View.Email;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Email Mediator's selected tab item.
    /// </summary>
    public class EmailTabItem : TortenexTabItem, IEmailMediatorClient
    {
        /// <summary>
        /// The account of this tab item.
        /// </summary>
        public AccountEmailInfo Account;

        /// <summary>
        /// If this tab is belongs to the email page, set this property. 
        /// </summary>
        public IEmailPageMediator EmailMediator;

        /// <summary>
        /// Initialise a new instance for <see cref="EmailTabItem"/>.
        /// </summary>
        public EmailTabItem()
        {
        }

        /// <summary>
        /// Set data to the tab item.
        /// </summary>
        /// <param name="title">The tab title.</param>
        /// <param name="ctrl">User control of the tab item.</param>
        /// <param name="icon">Image icon.</param>
        /// <param name="isDeletable">Whether the tab item can be deleted.</param>
        /// <param name="parentControl">Tab control of the tab item.</param>
        public void SetData(string title, UserControl ctrl, ImageIconSource icon, bool isDeletable = true, TortenexTabCtrl parentControl = null)
        {
            Title = title;
            ItemCtrl = ctrl;
            IsDeletable = isDeletable;
            Icon = icon;

            // A null parentControl keeps the current parent instead of clearing it, so SetData can
            // be called again without losing it.
            if (parentControl != null)
            {
                _parentControl = parentControl;
            }
        }

        /// <summary>
        /// Notifies the email mediator of the selected template when becoming active.
        /// </summary>
        public override void BecomeActive()
        {
            // The base activation runs first, so the mediator is notified only after the tab is
            // active.
            base.BecomeActive();
            if (EmailMediator != null)
            {
                // Tabs that do not carry a template id report an empty id, which tells the
                // mediator that no template is selected.
                if (this is IContainEmailTemplateId)
                {
                    EmailMediator.NotifySelectedTemplateChanged(
                        this,
                        ((IContainEmailTemplateId)this).EmailTemplateId);
                }
                else
                {
                    EmailMediator.NotifySelectedTemplateChanged(this, string.Empty);
                }
            }
        }

        /// <inheritdoc cref="IEmailMediatorClient.RecipientChanged"/>
        public virtual void RecipientChanged(IEnumerable<AccountEmailInfo> accounts, AccountEmailInfo selected)
        {
        }

        /// <inheritdoc cref="IEmailMediatorClient.AlertOccurs"/>
        public virtual void AlertOccurs(IEnumerable<EmailPageAlert> alerts)
        {
        }

        /// <inheritdoc cref="IEmailMediatorClient.EmailTemplateListChanged"/>
        public virtual void EmailTemplateListChanged(string templateId, bool add)
        {
        }

        /// <inheritdoc cref="IEmailMediatorClient.SelectedTemplateChanged"/>
        public virtual void SelectedTemplateChanged(string templateId)
        {
        }

        /// <inheritdoc cref="IEmailMediatorClient.EmailEdited"/>
        public virtual void EmailEdited(string emailId, bool isDiscarded)
        {
        }
    }
}
