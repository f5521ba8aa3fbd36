// Replacement for the ImageTools library (not available): the decoders' header checks, which tell a
// GIF, JPEG or PNG file by its signature.
using System.Linq;

namespace ImageTools.IO
{
    /// <summary>
    /// Only the signature check is kept here: unlike ImageTools, nothing in these decoders can
    /// decode an image.
    /// </summary>
    public interface IImageDecoder
    {
        int HeaderSize { get; }
        bool IsSupportedFileFormat(byte[] header);
    }

    public abstract class SignatureDecoder : IImageDecoder
    {
        readonly byte[][] signatures;

        protected SignatureDecoder(params byte[][] signatures)
        {
            this.signatures = signatures;
        }

        public int HeaderSize
        {
            get { return signatures.Max(a => a.Length); }
        }

        public bool IsSupportedFileFormat(byte[] header)
        {
            return header != null && signatures.Any(s => header.Length >= s.Length && header.Take(s.Length).SequenceEqual(s));
        }
    }
}

namespace ImageTools.IO.Gif
{
    public class GifDecoder : SignatureDecoder
    {
        public GifDecoder() : base(System.Text.Encoding.ASCII.GetBytes("GIF87a"), System.Text.Encoding.ASCII.GetBytes("GIF89a"))
        {
        }
    }
}

namespace ImageTools.IO.Jpeg
{
    public class JpegDecoder : SignatureDecoder
    {
        public JpegDecoder() : base(new byte[] { 0xFF, 0xD8, 0xFF })
        {
        }
    }
}

namespace ImageTools.IO.Png
{
    public class PngDecoder : SignatureDecoder
    {
        public PngDecoder() : base(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A })
        {
        }
    }
}
