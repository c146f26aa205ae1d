/*
 * Reads message-template data: whether any exists, the current user, and the record type ids for
 * universal, manual-assign and content templates. It also returns the template and
 * template-content lists and the language picklist entries.
 */
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultObject;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services
{
    public interface IMessageTemplatesDataBaseService
    {
        bool DoesDataExist { get; }

        user__sys CurrentUser { get; }

        string MessageTemplateUniversalRecordTypeId { get; }

        string MessageTemplateManualAssignRecordTypeId { get; }

        string MessageTemplateContentRecordTypeId { get; }

        IList<message_template_content__v> GetMessageTemplateContents();
        IList<message_template__v> GetMessageTemplates();

        IList<PicklistEntry> Languages { get; }
    }
}
