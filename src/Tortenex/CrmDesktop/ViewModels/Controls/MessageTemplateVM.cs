/*
 * Wraps one message template as a selectable item, or, for a null template, a No Message entry.
 * The [Reactive] properties get change notification woven in by ReactiveUI.Fody.
 */
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using MelneDor.Common.Applications.Models;
using SeltaVo.Settings;

namespace Tortenex.CrmDesktop.ViewModels.Controls
{
    public class MessageTemplateVM : ReactiveUI.ReactiveObject, IMessageTemplateVM
    {
        private IMessageService _messageService;

        [Reactive]
        public string Text { get; set; }

        [Reactive]
        public string LanguageId { get; set; }

        [Reactive]
        public bool IsNoMessage { get; set; }

        [Reactive] public message_template__v MessageTemplate_vod { get; set; }

        [Reactive]
        public bool IsSelected { get; set; }

        public MessageTemplateVM(message_template__v messageTemplate, IMessageService messageService)
        {
            MessageTemplate_vod = messageTemplate;
            _messageService = messageService;

            // A null template yields the catalog's No Message text, IsNoMessage set to true and a
            // null LanguageId.
            if (MessageTemplate_vod == null)
            {
                Text = _messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGELINK_NO_MESSAGE, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "No Message");
                IsNoMessage = true;
            }
            else
            {
                // Text and language are copied once here, so assigning MessageTemplate_vod later
                // does not update them.
                Text = MessageTemplate_vod.message_template_text__v;
                LanguageId = MessageTemplate_vod.language__v;
                IsNoMessage = false;
            }
        }
    }
}
