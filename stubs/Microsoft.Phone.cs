// Stands in for the Windows Phone platform: JPEG decoding and encoding (PictureDecoder, WriteableBitmap, SaveJpeg), done by SkiaSharp.
using System.IO;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            return new WriteableBitmap(SKBitmap.Decode(source));
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap
    {
        internal WriteableBitmap(SKBitmap bitmap)
        {
            Bitmap = bitmap;
        }

        internal SKBitmap Bitmap { get; private set; }

        public int PixelWidth
        {
            get { return Bitmap.Width; }
        }

        public int PixelHeight
        {
            get { return Bitmap.Height; }
        }
    }

    public static class Extensions
    {
        /// <summary>Writes the bitmap as JPEG at that size. Orientation is not used, as on the phone.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            SKBitmap picture = bitmap.Bitmap;
            if (targetWidth != picture.Width || targetHeight != picture.Height)
            {
                picture = picture.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear));
            }
            picture.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
        }
    }
}
