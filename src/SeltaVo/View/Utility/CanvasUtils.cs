/*
 * Decodes a Base64 string into image bytes and adds them to the given grid as a BitmapImage inside
 * a Viewbox that stretches it to fill. A null or empty string adds nothing, and text that isn't
 * valid Base64 makes Convert.FromBase64String throw a FormatException.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace SeltaVo.View.Utility
{
    public class CanvasUtils
    {
        public static async Task StringToStrokesOnCanvas(string strokes, Microsoft.UI.Xaml.Controls.Grid grid)
        {
            if (!String.IsNullOrEmpty(strokes))
            {
                byte[] data = Convert.FromBase64String(strokes);
               
                using (InMemoryRandomAccessStream inMemoryRandomAccessStream = new InMemoryRandomAccessStream())
                {
                    await inMemoryRandomAccessStream.WriteAsync(data.AsBuffer());
                    await inMemoryRandomAccessStream.FlushAsync();
                    // The stream is rewound after writing so the bitmap reads the bytes from the
                    // start.
                    inMemoryRandomAccessStream.Seek(0);
                    
                    Microsoft.UI.Xaml.Controls.Viewbox viewbox = new()
                    {
                        Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill
                    };
                    
                    BitmapImage bmp = new BitmapImage();
                    Microsoft.UI.Xaml.Controls.Image img = new Microsoft.UI.Xaml.Controls.Image();
                    // The bitmap is loaded while the stream is still inside the using block.
                    await bmp.SetSourceAsync(inMemoryRandomAccessStream);
                    img.Source = bmp;
                    viewbox.Child = img;
                    grid.Children.Add(viewbox);
                }
            }
        }
    }
}
