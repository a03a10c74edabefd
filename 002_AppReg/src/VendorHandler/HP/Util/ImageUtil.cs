/*
 * Loads an image file and stretches it to exactly the given width and height, without keeping the
 * aspect ratio, then returns the result as PNG bytes.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace VendorHandler.HP.Util
{
    public static class ImageUtil
    {
        /// <summary>
        /// Obraz z pliku przeskalowany do podanego rozmiaru, jako PNG.
        /// </summary>
        public static byte[] ResizeImage(string path, int width, int height)
        {
            using (var image = Image.FromFile(path))
            using (var resized = new Bitmap(image, width, height))
            using (var stream = new MemoryStream())
            {
                resized.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
