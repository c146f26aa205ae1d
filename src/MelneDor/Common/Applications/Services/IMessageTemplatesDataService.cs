/*
 * Exposes an enable flag together with the valid message templates and the valid languages as
 * lists.
 */
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultObject;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services
{
    public interface IMessageTemplatesDataService
    {
        bool IsEnabled { get; }

        IList<message_template__v> ValidMessageTemplates { get; }

        IList<PicklistEntry> ValidLanguages { get; }
    }
}
