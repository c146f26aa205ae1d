/*
 * Supplies web content from memory: every URI requested through this resolver gets the current
 * Content string, encoded as UTF-8.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
using Windows.Web;

namespace SeltaVo.View.Controls
{
    internal class CKEditorContentStreamResolver : IUriToStreamResolver
    {
        public string Content { get; set; }

        public IAsyncOperation<IInputStream> UriToStreamAsync(Uri uri)
        {
            return GetContentAsync(uri).AsAsyncOperation();
        }

        private async Task<IInputStream> GetContentAsync(Uri uri)
        {
            var buffer = CryptographicBuffer.ConvertStringToBinary(Content, BinaryStringEncoding.Utf8);
            var stream = new InMemoryRandomAccessStream();
            await stream.WriteAsync(buffer);
            // Reading starts at position 0, because the write left the stream positioned at its
            // end.
            return stream.GetInputStreamAt(0);
        }
    }
}
