/*
 * Tests how key messages map to content folders named by a lowercase hex SHA-256 hash, so that key
 * messages sharing one CDN file and checksum share a folder.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.ViewModels.Sync;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    public class KeyMessageFolderNamingTests
    {
        private static string Sha256(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        [Fact]
        public void KeyMessagesWithTheSameCdnFileShareOneFolderAndLegacyOnesGetTheirOwn()
        {
            IKeyMessageFolderNaming naming = new KeyMessageFolderNaming(new LogWrapper(), new GroupHash2FolderCache());

            // The hashed key is the CDN path and checksum joined by an underscore, and the
            // one-argument lookup takes that joined key directly.
            string shared = naming.LookupFolder("km-1", "cdn/brand/intro", "A1B2");
            Assert.Equal(Sha256("cdn/brand/intro_A1B2"), shared);
            Assert.Equal(shared, naming.LookupFolder("km-2", "cdn/brand/intro", "A1B2"));
            Assert.Equal(shared, naming.LookupFolder("cdn/brand/intro_A1B2"));
            Assert.NotEqual(shared, naming.LookupFolder("km-1", "cdn/brand/intro", "FFFF"));

            // With a null or empty CDN path, the hash covers a fixed prefix and the key-message
            // id, so each key message gets its own folder; a blank id gives an empty name.
            string legacy = naming.LookupFolder("km-1", null, "A1B2");
            Assert.Equal(Sha256("50B642A4-D850-4C7B-9F0B-AC4B1483CA96_km-1"), legacy);
            Assert.NotEqual(legacy, naming.LookupFolder("km-2", "", "A1B2"));
            Assert.Equal("", naming.LookupFolder(" ", "cdn/brand/intro", "A1B2"));
        }
    }
}
