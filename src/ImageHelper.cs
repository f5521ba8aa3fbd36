using System.IO;
using ImageTools.IO;
using ImageTools.IO.Gif;
using ImageTools.IO.Jpeg;
using ImageTools.IO.Png;
namespace EvsaVia
{
    public static class ImageHelper
    {
        /// <summary>
        /// Rewinds before and after reading the header so several decoders can probe the same
        /// stream. A stream shorter than HeaderSize leaves zeros at the end of data.
        /// </summary>
        public static bool CheckDecoder(this Stream stream, IImageDecoder decoder)
        {
            stream.Position = 0;
            var data = new byte[decoder.HeaderSize];
            stream.Read(data, 0, decoder.HeaderSize);
            stream.Position = 0;
            return decoder.IsSupportedFileFormat(data);
        }

        /// <summary>
        /// Needs a seekable stream and always leaves its position at 0.
        /// </summary>
        public static bool CheckIsJpegOrPng(this Stream stream)
        {
            // gets the decoder of the stream  
            stream.Position = 0;
            IImageDecoder decoder = stream.GetDecoder();
            stream.Position = 0;
            return decoder is JpegDecoder || decoder is PngDecoder;
        }

        /// <summary>
        /// Tries GIF, then JPEG, then PNG, and returns the first match. Returns null when none
        /// recognise the header.
        /// </summary>
        public static IImageDecoder GetDecoder(this Stream stream)
        {
            // check if the stream is a Gif 
            IImageDecoder decoder = new GifDecoder();
            if (stream.CheckDecoder(decoder))
                return decoder;

            // check if the stream is a Jpeg  
            decoder = new JpegDecoder();
            if (stream.CheckDecoder(decoder))
                return decoder;

            // check if the stream is a Png 
            decoder = new PngDecoder();
            if (stream.CheckDecoder(decoder))
                return decoder;

            // the stream is not one of the supported encoders 
            return null;
        }
    }


}
