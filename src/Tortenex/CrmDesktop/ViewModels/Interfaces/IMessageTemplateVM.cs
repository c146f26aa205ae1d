/*
 * Exposes one selectable message template for the view: the template model, its optional text, its
 * language id, a no-message flag and a settable selection state.
 */
using MelneDor.Common.Applications.Models;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    public interface IMessageTemplateVM
    {
        message_template__v MessageTemplate_vod { get; }
        string? Text { get; }
        string LanguageId { get; }
        bool IsNoMessage { get; }
        bool IsSelected { get; set; }
    }
}
