using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using PInvoke;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace SeltaVo.Service
{
    /// <summary>
    /// Helper class to handle image conversion operations.
    /// </summary>
    public class ImageConversionHelper
    {
        /// <summary>
        /// Converts a raw BGRA8 pixel buffer to a PNG base64 string.
        /// </summary>
        /// <param name="bgra8Buffer">The raw BGRA8 pixel bytes.</param>
        /// <param name="pixelWidth">The image width in pixels.</param>
        /// <param name="pixelHeight">The image height in pixels.</param>
        /// <returns>Base64 string of the PNG image or null if conversion fails.</returns>
        public static async Task<string> ConvertRawBmpToPngBase64(IBuffer bgra8Buffer, uint pixelWidth, uint pixelHeight)
        {
            // Stays null on any failure, since every exception below is swallowed.
            string result = null;

            try
            {
                using var memStreamPng = new InMemoryRandomAccessStream();

                //  Create PNG encoder on that memory stream
                var encPng = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, memStreamPng);

                //  Set pixel data from raw BMP bytes (BGRA8, straight alpha)
                int dpi = User32.GetDpiForWindow(App.WindowHandle);
                byte[] bufferArray = bgra8Buffer.ToArray();
                // The buffer must hold exactly pixelWidth * pixelHeight * 4 bytes, e.g. 100 x 50
                // gives 20000; a mismatch throws and yields null.
                encPng.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, pixelWidth, pixelHeight, dpi, dpi, bufferArray);
                await encPng.FlushAsync();

                //  Read encoded PNG back into a byte[]
                memStreamPng.Seek(0);
                var pngArray = new byte[memStreamPng.Size];
                var pngBuffer = pngArray.AsBuffer();
                await memStreamPng.ReadAsync(pngBuffer, (uint)memStreamPng.Size, InputStreamOptions.None);
                result = System.Convert.ToBase64String(pngArray);
                pngArray = null;
            }
            catch
            {
            }

            return result;
        }
    }
}
