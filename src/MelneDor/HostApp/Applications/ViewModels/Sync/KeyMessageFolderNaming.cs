using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Features;

namespace MelneDor.HostApp.Applications.ViewModels.Sync
{
    public class KeyMessageFolderNaming : IKeyMessageFolderNaming
    {
        private ILogWrapper _logger;
        private IGroupHash2FolderCache _groupHash2FolderNameCache;

        public KeyMessageFolderNaming(ILogWrapper logger, IGroupHash2FolderCache groupHash2FolderNameCache)
        {
            _logger = logger;
            _groupHash2FolderNameCache = groupHash2FolderNameCache;
        }

        /// <summary>
        /// Two key messages share a folder only when both have the same non-blank CDN path and the
        /// same non-blank checksum, compared ignoring case; a null on either side means not shared.
        /// </summary>
        static bool IsShared(LogicalKeyMessage kmt1, LogicalKeyMessage kmt2)
        {
            if (kmt1 != null && kmt2 != null &&
                !string.IsNullOrWhiteSpace(kmt1.CdnPath) &&
                kmt1.CdnPath.Equals(kmt2.CdnPath, StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(kmt1.MediaFileCrc) &&
                kmt1.MediaFileCrc.Equals(kmt2.MediaFileCrc, StringComparison.OrdinalIgnoreCase)) return true;

            return false;
        }
		
		/// <summary>
		/// Returns an empty key when kmId is blank, which callers treat as "no shared folder". With
		/// a CDN path the key is path_crc, e.g. "a/b_1F2E"; a blank crc still yields "a/b_".
		/// </summary>
		public static string GetHashKey(string kmId, string kmCDNPath, string kmCRC)
		{
			if (kmId.IsSomething())
			{
				if (kmCDNPath.IsSomething())
				{
					return $"{kmCDNPath}_{kmCRC}";
				}
				else
				{
					// Without a CDN path the key falls back to a fixed prefix plus the id, so each
					// legacy message gets its own folder.
					return $"{"50B642A4-D850-4C7B-9F0B-AC4B1483CA96"}_{kmId}";	// CLM Legacy
				}
			}
			return "";
		}
		
		/// <summary>
		/// An empty list is never shared; otherwise every entry must match kmtNew, including kmtNew
		/// itself.
		/// </summary>
		public static bool isSharedCdn(LogicalKeyMessage kmtNew, List<LogicalKeyMessage> kmts)
		{
            if (kmts.Count > 0 && kmts.TrueForAll(kmt => IsShared(kmtNew, kmt)))
			{
				return true;
			}			
			return false;
		}		
		
		public static bool isValidGroup(List<LogicalKeyMessage> kmts)
		{            
			if (kmts != null && kmts.Count > 0)
			{
				// every media file has a 1-1 relation except for the shared CDN folders
				// in that case they can have 2 KMs _or_ N KMs IF they are from Shared Media Repo
				// Shared Media Cases 1 + 2
				if (kmts.Count() == 1) return true;
				// A group of several messages is valid only if all match the first one's path and
				// checksum.
				if (kmts.Count() > 1 && isSharedCdn(kmts[0], kmts)) return true;
			}

            return false;
		}

        public string LookupFolder(List<LogicalKeyMessage> kmts)
		{
			string result = string.Empty;

			// every media file has a 1-1 relation except for the shared CDN folders
			// in that case they can have 2 KMs _or_ N KMs IF they are from Shared Media Repo
			// Shared Media Cases 1 + 2
			if (isValidGroup(kmts))
			{
				var kmt = kmts[0];
				// Only the first entry is hashed; for a valid group all entries give the same key.
				result = LookupFolder(kmt.KeyMessageId, kmt.CdnPath, kmt.MediaFileCrc);
			}

			return result;
		}

        public void ClearFolderCache()
        {
            _groupHash2FolderNameCache.Clear();
        }

		/// <summary>
		/// Returns empty on a blank key or on any failure, which is logged, never thrown.
		/// </summary>
		public string LookupFolder(string kmId, string kmCDNPath, string kmCRC)
		{
			string result = string.Empty;
            try
            {
			    string hashStringKey = GetHashKey(kmId, kmCDNPath, kmCRC);
			    if (!string.IsNullOrWhiteSpace(hashStringKey))
			    {
				    // see if already converted, hit the cache first
				    if (!_groupHash2FolderNameCache.TryGetValue(hashStringKey, out result))
				    {
					    // one way convert, Store hash value is a group hash, hashed value is the output string
					    result = sha256_hash(hashStringKey);
					    // Cache miss only; the hash is deterministic, so a concurrent duplicate
					    // add stores the same value.
					    _groupHash2FolderNameCache.Add(hashStringKey, result);
				    }
			    }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
			return result;			
		}
		
		// Function to return SHA256 hash from string
		public static string sha256_hash(string value)
		{
			StringBuilder Sb = new StringBuilder();

			using (var hash = SHA256.Create())
			{
				Encoding enc = Encoding.UTF8;
				Byte[] result = hash.ComputeHash(enc.GetBytes(value));

				foreach (Byte b in result)
					Sb.Append(b.ToString("x2"));
			}

			return Sb.ToString();
		}

        /// <summary>
        /// Hashes the stored group hash directly, without the cache; blank input gives empty.
        /// </summary>
        string IKeyMessageFolderNaming.LookupFolder(string groupHash)
        {
            string result = string.Empty;
            try
            {	
				if (!string.IsNullOrWhiteSpace(groupHash))
				{		
					// one way convert. Store hash value is a group hash, hashed value is the output string.
					result = sha256_hash(groupHash);
				}
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return result;
        }
    }
}
