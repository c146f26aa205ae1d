/*
 * Declares an async download of HTML reports for attachment ids, optionally against B tables.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeltaVo.Sync.Vault
{
    public interface IHTMLReportDownloader
    {
        Task DownloadHTMLReportsFromIds(List<string> attachmentIds, bool useBTable = false);
    }
}
