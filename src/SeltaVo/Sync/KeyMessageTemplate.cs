/*
 * Holds the media file details of one key message: size, CRC, CDN path, server GUID and whether
 * the CRC differs.
 */
namespace SeltaVo.Sync
{
    public class KeyMessageTemplate
    {
        public string MediaFileName { get; set; }
        public decimal? MediaFileSize { get; set; }
        public string ProductId { get; set; }
        public string Id { get; set; }
        public string MediaFileCRC { get; set; }
        public string CDNPath { get; set; }

        public string VaultGuid { get; set; }

        public string CDNAuth { get; set; }

        public bool DifferentCRC { get; set; }

        /// <summary>
        /// Arguments come in a different order from the properties. CDNAuth is not set here, and
        /// DifferentCRC defaults to false.
        /// </summary>
        public KeyMessageTemplate(string id,string productId, decimal? mediaFileSize, string mediaFileName, string mediaFileCRC,
            string mediaCDNPath, string mediaVaultGUID, bool diffCRC = false)
        {
            Id = id;
            MediaFileName = mediaFileName;
            MediaFileSize = mediaFileSize;
            ProductId = productId;
            MediaFileCRC = mediaFileCRC;
            CDNPath = mediaCDNPath;
            VaultGuid = mediaVaultGUID;
            DifferentCRC = diffCRC;
        }
    }
}
