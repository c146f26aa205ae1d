/*
 * Declares async downloads of content files, of attachments by id and of known image attachments,
 * plus deletion of the downloaded images. Where useBTable is offered, it defaults to false.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.Model;

namespace SeltaVo.Sync.Vault
{
    public interface IContentDownloader
    {
        /// <summary>
        /// Takes a sync id and a cancellation token, and returns a success flag.
        /// </summary>
        Task<bool> DownloadContentFile(SObject contentObject, CancellationToken token, string syncId);

        Task DownloadAttachmentFilesFromIds(List<string> attachmentIds, bool useBTable = false);

        Task DownloadAttachmentKnownTortenexImages();

        void DeleteDownloadedKnownTortenexImages(bool useBTable = false);
    }
}
