// Windows Phone platform stand-in (the host): colours and brushes, bitmaps decoded and encoded as
// JPEG with SkiaSharp, and the pictures library, which saves pictures into a folder.
using System;
using System.IO;
using SkiaSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource
    {
        internal SKBitmap Bitmap { get; set; }

        public int PixelWidth
        {
            get { return Bitmap.Width; }
        }

        public int PixelHeight
        {
            get { return Bitmap.Height; }
        }
    }

    public class BitmapImage : BitmapSource
    {
        /// <summary>
        /// Decodes the picture; a stream that holds no picture SkiaSharp can read throws.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            var bitmap = SKBitmap.Decode(streamSource);
            if (bitmap == null)
                throw new NotSupportedException("The stream does not hold a picture.");
            Bitmap = bitmap;
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            Bitmap = source.Bitmap.Copy();
        }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var resized = bitmap.Bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear)))
            using (var image = SKImage.FromBitmap(resized))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                data.SaveTo(targetStream);
            }
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class Picture
    {
    }

    /// <summary>
    /// The phone's pictures library: each saved picture becomes a file of Folder, under a new name
    /// when that name is taken.
    /// </summary>
    public class MediaLibrary
    {
        static MediaLibrary()
        {
            Folder = Path.Combine(Path.GetTempPath(), "EvsaVia Pictures");
        }

        public static string Folder { get; set; }

        public Picture SavePicture(string name, Stream source)
        {
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, name);
            for (var i = 1; File.Exists(path); i++)
                path = Path.Combine(Folder, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
            using (var file = File.Create(path))
                source.CopyTo(file);
            return new Picture();
        }
    }
}
