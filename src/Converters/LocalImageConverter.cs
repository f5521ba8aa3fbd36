/*
 * Maps a file name or Uri to an image, returned as a Stream, an ImageSource or an ImageBrush
 * depending on targetType. The default first-image name is served from the configured tile when it
 * is an absolute URI, and otherwise from the embedded Background.png. Other names are read from
 * the feed store, with a fallback path under the bound Item's store folder. The static helpers
 * copy a stream into memory, dispose it and decode a BitmapImage, which a brush can then wrap; the
 * parameter "None" turns off stretching.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvsaVia.Model;

namespace EvsaVia.Converters
{
    public class LocalImageConverter : FrameworkElement, IValueConverter
    {
        /// <summary>
        /// A dependency property so that Item can be bound in XAML; the class derives from
        /// FrameworkElement to host it.
        /// </summary>
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item",
                typeof(Item),
                typeof(LocalImageConverter),
                new PropertyMetadata(
                    (d, e) => ((LocalImageConverter)d).OnItemChanged((Item)e.OldValue, (Item)e.NewValue)
                    )
                );


        public Item Item
        {
            get { return (Item)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fileName = value as string;
            // A Uri is used through its string form.
            if (value is Uri)
                fileName = System.Convert.ToString(value);

            // Values that are neither a string nor a Uri give null.
            if (fileName == null)
                return null;

            if (fileName == ItemSummary.DefaultFirstImage)
            {
                // An absolute tile URI is loaded by BitmapImage from that address, while a null or
                // relative tile falls back to the embedded resource.
                if (Configuration.Instance.Tile != null && Configuration.Instance.Tile.IsAbsoluteUri)
                {
                    // récupération via net donc on prend l'image
                    var tile = new BitmapImage(Configuration.Instance.Tile);

                    // vérification du targetType, doit hériter de ImageSource
                    if (typeof(ImageSource).IsAssignableFrom(targetType))
                        return tile;

                    // Unlike ImageSourceToBrush, this brush ignores the parameter and always uses
                    // UniformToFill.
                    ImageBrush brush = new ImageBrush();
                    brush.ImageSource = tile;
                    brush.Stretch = Stretch.UniformToFill;
                    return brush;
                }
                else
                {
                    // image embedded, récupération à partir de la resource
                    var content = Application.GetResourceStream(new Uri("Background.png", UriKind.Relative)).Stream;

                    // The resource stream is returned open, so the caller owns it.
                    if (targetType == typeof(Stream))
                        return content;

                    // StreamToSource disposes the resource stream after copying it.
                    var bitmap = StreamToSource(parameter, content);

                    if (typeof(ImageSource).IsAssignableFrom(targetType))
                        return bitmap;

                    var brush = ImageSourceToBrush(parameter, bitmap);
                    return brush;
                }
            }
            else
            {
                // The name is tried as a store path first, and is prefixed with the item's folder
                // only when that file is missing and an Item is set.
                if (Item != null && !FeedManager.Store.FileExists(fileName))
                    fileName = FeedManager.GetStoreFullPath(Item) + '/' + fileName;

                if (FeedManager.Store.FileExists(fileName))
                {
                    // Failures while opening the file or building the brush are swallowed, and the
                    // method falls through to return null.
                    try
                    {
                        var stream = FeedManager.Store.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                        if (targetType == typeof(Stream))
                            return stream;

                        var bitmap = StreamToSource(parameter, stream);

                        if (typeof(ImageSource).IsAssignableFrom(targetType))
                            return bitmap;

                        var brush = ImageSourceToBrush(parameter, bitmap);
                        return brush;
                    }
                    catch
                    {
                    }
                }
            }

            // Also reached when no file exists under either path.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Only the exact string "None" disables stretching; any other value, including null, gives
        /// UniformToFill.
        /// </summary>
        internal static ImageBrush ImageSourceToBrush(object parameter, ImageSource bitmap)
        {
            var brush = new ImageBrush();
            brush.AlignmentX = AlignmentX.Center;
            brush.AlignmentY = AlignmentY.Center;
            if ("None".Equals(parameter))
                brush.Stretch = Stretch.None;
            else
                brush.Stretch = Stretch.UniformToFill;
            brush.ImageSource = bitmap;
            return brush;
        }

        /// <summary>
        /// Decodes and wraps in one call, the same sequence as the end of Convert.
        /// </summary>
        internal static ImageBrush StreamToBrush(object parameter, Stream stream)
        {
            var bitmap = StreamToSource(parameter, stream);
            return ImageSourceToBrush(parameter, bitmap);
        }

        /// <summary>
        /// Reads the whole stream into a buffer sized by Length and disposes the original, so the
        /// image decodes from an in-memory copy.
        /// </summary>
        internal static BitmapImage StreamToSource(object parameter, Stream stream)
        {
            // récupération du resources stream content en tant que tableau de byte
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            // dispisition du stream
            var tempMemoryStream = new MemoryStream(buffer);
            stream.Dispose();

            // impossible de charger l'image si la taille est de zéro
            if (buffer.Length == 0)
                return null;
            
            // création de l'image et chargement depuis le stream
            var bitmap = new BitmapImage();
            // Data that cannot be decoded gives null instead of an exception.
            try
            {
                bitmap.SetSource(tempMemoryStream);
            }
            catch
            {
                // impossible de charger l'image
                return null;
            }

            return bitmap;
        }

        /// <summary>
        /// Has no body, so a change of Item affects only later Convert calls.
        /// </summary>
        void OnItemChanged(Item oldValue, Item newValue)
        {
        }
    }
}
