/*
 * Declares asynchronous creation and update of an object, named by a string, from a field
 * dictionary with a set of attachment fields. Each call returns a bool paired with a string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;

namespace Tortenex.CrmDesktop.ValroNor
{
    public interface IVodDatabaseService
    {
        Task<Tuple<bool, string>> CreateNewObject(string SObjectName, Dictionary<string, object> data, HashSet<string> attachmentFields);

        Task<Tuple<bool, string>> UpdateObject(string SObjectName, string objectId, Dictionary<string, object> data, HashSet<string> attachmentFields);
    }
}
