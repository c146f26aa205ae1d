/*
 * Keeps a list of Connection entries that can be serialized to a setting string. Entries are added
 * or replaced by host label and URL, and removed with a bool reporting the outcome.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Models;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Providers
{
    public interface IConnectionProvider : IProvider
    {
        IList<Connection> Connections { get; }
        string SerializeToSetting();
        Connection AddOrReplaceConnection(string hostLabel, string hostUrl);
        bool RemoveConnection(Connection connection);
    }
}
