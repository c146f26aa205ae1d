/*
 * Exposes read-only folder and file paths alongside a settable user identifier and base folder. An
 * observable emits the provider itself whenever the user data folder changes.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

using System;

public interface ICommonFolderPathProvider
{
    string VodFolder { get; }
    string VtransFolder { get; }
    string UserDataFolder { get; }
    string VTransUserFolder { get; }
    string ContentFolder { get; }
    string MediaFolder { get; }
    string HtmlReportsFolder { get; }
    string HtmlReportsFolderName { get; }
    string ProcessedFolder { get; }
    string SentToServerFolder { get; }
    string ActivityLogFile { get; }
    string UserIdentifier { get; set; }
    string BaseFolder { get; set; }
    IObservable<ICommonFolderPathProvider> UserDataFolderChangedObservable { get; }
}
