/*
 * Attached properties that load images into Image elements. StoreImagePath loads immediately from
 * isolated storage or the shared default image. ScrollMessage and EndScrollImage together defer
 * loading until a matching scroll notification reports that scrolling has ended and the image is
 * in view. Each Image gets one lazily created ScrollMessageListener, stored in a private attached
 * property so both callbacks reach the same instance. ScrollMessage has to be applied before
 * EndScrollImage, because only SetMessage gives the listener its Image.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Delay;
using EvsaVia.Messaging;
using EvsaVia.Model;
using GalaSoft.MvvmLight.Messaging;
using NExtensions;

namespace EvsaVia.Helpers {
	public class ImageHelper {
		public static readonly DependencyProperty EndScrollImageProperty =
			DependencyProperty.RegisterAttached("EndScrollImage", typeof(object), typeof(ImageHelper),
				new PropertyMetadata(EndScrollImageChangedCallback));
		public static readonly DependencyProperty ScrollMessageProperty =
			DependencyProperty.RegisterAttached("ScrollMessage", typeof(string), typeof(ImageHelper),
				new PropertyMetadata(ScrollMessageChangedCallback));
		public static readonly DependencyProperty StoreImagePathProperty =
			DependencyProperty.RegisterAttached("StoreImagePath", typeof(string), typeof(ImageHelper),
				new PropertyMetadata(StoreImagePathChangedCallback));
		private static readonly DependencyProperty MessageListenerProperty =
			DependencyProperty.RegisterAttached("MessageListener", typeof(ScrollMessageListener), typeof(ImageHelper),
				null);
		/// <summary>
		/// Shared across all images and built lazily on the dispatcher; ResetDefaultBitmapImage
		/// clears it so the next use rebuilds it.
		/// </summary>
		private static BitmapImage defaultBitmapImage;
		/// <summary>
		/// Replaceable factory for the default image stream; it reads the Background.png resource
		/// unless reassigned.
		/// </summary>
		public static Func<Stream> GetDefaultImageStream { get; set; }

		static ImageHelper() {
			GetDefaultImageStream = () => Application.GetResourceStream(new Uri("Background.png", UriKind.Relative)).Stream;
		}

		public static object GetEndScrollImage(DependencyObject obj) {
			return obj.GetValue(EndScrollImageProperty);
		}

		public static string GetScrollMessage(DependencyObject obj) {
			return (string)obj.GetValue(ScrollMessageProperty);
		}

		public static string GetStoreImagePath(DependencyObject obj) {
			return (string)obj.GetValue(StoreImagePathProperty);
		}

		/// <summary>
		/// These properties assume the target is an Image; any other element fails the cast.
		/// </summary>
		private static void EndScrollImageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var messageListener = GetMessageListener(d);
			messageListener.SetEndScrollImage((Image) d, e.NewValue);
		}

		private static ScrollMessageListener GetMessageListener(DependencyObject obj) {
			var listener = (ScrollMessageListener)obj.GetValue(MessageListenerProperty);
			if (listener == null) {
				listener = new ScrollMessageListener();
				SetMessageListener(obj, listener);
			}
			return listener;
		}

		public static void ResetDefaultBitmapImage() {
			defaultBitmapImage = null;
		}

		private static void ScrollMessageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var messageListener = GetMessageListener(d);
			messageListener.SetMessage((Image)d, e.NewValue as string);
		}

		public static void SetEndScrollImage(DependencyObject obj, object value) {
			obj.SetValue(EndScrollImageProperty, value);
		}

		public static void SetScrollMessage(DependencyObject obj, string value) {
			obj.SetValue(ScrollMessageProperty, value);
		}

		public static void SetStoreImagePath(DependencyObject obj, string value) {
			obj.SetValue(StoreImagePathProperty, value);
		}

		private static void SetMessageListener(DependencyObject obj, ScrollMessageListener value) {
			obj.SetValue(MessageListenerProperty, value);
		}

		/// <summary>
		/// The source is cleared first so a stale picture is not shown while loading. Three cases
		/// follow: the default marker, an existing stored file, or no image.
		/// </summary>
		private static void StoreImagePathChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var path = e.NewValue as string;
			var image = (Image) d;
			image.Source = null;
			if (ItemSummary.DefaultFirstImage.Equals(path)) {
				var tile = Configuration.Instance.Tile;
				// A missing or relative tile uses the embedded stream, and an absolute tile loads
				// from its URI. Both branches share the same cache, so whichever runs first
				// decides the cached image.
				if (tile == null || !tile.IsAbsoluteUri) {
					d.Dispatcher.BeginInvoke(() =>
					{
						if (defaultBitmapImage == null) {
							var stream = GetDefaultImageStream();
							defaultBitmapImage = new BitmapImage();
							defaultBitmapImage.SetSource(stream);
						}
						image.Source = defaultBitmapImage;
					});
				}
				else {
					d.Dispatcher.BeginInvoke(() =>
					{
						if (defaultBitmapImage == null) {
							defaultBitmapImage = new BitmapImage(Configuration.Instance.Tile);
						}
						image.Source = defaultBitmapImage;
					});
				}
			}
			else if (!String.IsNullOrEmpty(path) && FeedManager.Store.FileExists(path)) {
				try {
					// The file is read fully on the calling thread, and only decoding is posted to
					// the dispatcher. A read error is swallowed, a zero-length file leaves no
					// image, and a decode error sets the source to null.
					var fs = FeedManager.Store.OpenFile(path, FileMode.Open, FileAccess.Read, FileShare.Read);
					var bytes = new byte[fs.Length];
					fs.Read(bytes, 0, bytes.Length);
					fs.Dispose();
					var ms = new MemoryStream(bytes);
					image.Dispatcher.BeginInvoke(() => {
						try {
							var img = new BitmapImage();
							if (ms.Length != 0)
							{
								img.SetSource(ms);
								image.Source = img;
							}
						}
						catch (Exception) {
							image.Source = null;
						}
					});
				}
				catch {}
			}
			else {
				image.Source = null;
			}
		}

		/// <summary>
		/// Per-Image state that ties scroll notifications to lazy loading: imageloaded makes each
		/// source load once until SetEndScrollImage resets it, and isScrolling holds loads back
		/// until scrolling ends.
		/// </summary>
		private class ScrollMessageListener {
			private static int cnt;
			private Image image;
			private bool imageloaded;
			private string imageSource;
			private Uri imageSourceUri;
			private bool isScrolling;
			private FrameworkElement msgSender;

			public ScrollMessageListener() {
				System.Threading.Interlocked.Increment(ref cnt);
			}

			public string Message { get; set; }

			/// <summary>
			/// Null does nothing. The default marker is applied synchronously and processing
			/// continues below. A Uri goes to LowProfileImageLoader. A string path is read on a
			/// worker thread and decoded on the dispatcher.
			/// </summary>
			public void ConvertSourceAsync(object value) {
				if (value == null) {
					return;
				}
				var src = value as string;
				if (ItemSummary.DefaultFirstImage.Equals(src)) {
					var tile = Configuration.Instance.Tile;
					if (tile == null || !tile.IsAbsoluteUri) {
						var stream = Application.GetResourceStream(new Uri("Background.png", UriKind.Relative)).Stream;
						var defImg = StreamToSource(stream);
						image.Source = defImg;
					}
					else {
						var defImg = new BitmapImage(tile);
						image.Source = defImg;
					}
				}
				if (value is Uri) {
					LowProfileImageLoader.SetUriSource(image, (Uri) value);
					return;
				}
				Action bitmapAction = () => {
					if (FeedManager.Store.FileExists(src)) {
						try {
							var fs = FeedManager.Store.OpenFile(src, FileMode.Open, FileAccess.Read, FileShare.Read);
							var bytes = new byte[fs.Length];
							fs.Read(bytes, 0, bytes.Length);
							fs.Dispose();
							var ms = new MemoryStream(bytes);
							image.Dispatcher.BeginInvoke(() => {
								var img = StreamToSource(ms);
								image.Source = img;
							});
						}
						catch {
						}
					}
				};
				NExtensions.ActionExtensions.QueueUserWorkItem(bitmapAction);
			}

			/// <summary>
			/// Copies the stream to memory and disposes the input. It returns null when decoding
			/// fails, so callers end up with no image.
			/// </summary>
			internal static BitmapImage StreamToSource(Stream stream) {
				var bytes = new byte[stream.Length];
				stream.Read(bytes, 0, bytes.Length);
				var ms = new MemoryStream(bytes);
				stream.Dispose();
				var bi = new BitmapImage();
				try {
					bi.SetSource(ms);
				}
				catch {
					return null;
				}
				return bi;
			}

			/// <summary>
			/// A new source makes the image loadable again; while scrolling, loading waits for
			/// EndScroll.
			/// </summary>
			internal void SetEndScrollImage(Image frameworkElement, object imageSource) {
				imageloaded = false;
				// Assumes SetMessage has already set image; the ScrollMessage binding has to be
				// applied before EndScrollImage.
				image.Source = null;
				this.imageSource = imageSource as string;
				imageSourceUri = imageSource as Uri;
				if (!isScrolling) {
					LoadImageIfInView();
				}
			}

			internal void SetMessage(Image image, string message) {
				this.image = image;
				Message = message;
				image.Loaded += image_Loaded;
				image.Unloaded += element_Unloaded;
			}

			/// <summary>
			/// A ScrollBar sender is replaced by its first ancestor. The image must lie under the
			/// sender, and its bounds (at least 1x1, so zero-size images can still intersect) are
			/// transformed into the target and intersected with the target's area. Any exception
			/// counts as not visible.
			/// </summary>
			private bool CheckInView() {
				var s = msgSender as ScrollBar;
				if (s != null) {
					msgSender = s.Ancestors().First();
				}
				FrameworkElement targetObj = msgSender ?? Application.Current.RootVisual as FrameworkElement;
				try {
					if (!image.Ancestors().Contains(msgSender)) {
						return false;
					}
					GeneralTransform gt = image.TransformToVisual(targetObj);
					Rect imgBounds =
						gt.TransformBounds(new Rect(0, 0, Math.Max(1, image.ActualWidth), Math.Max(1, image.ActualHeight)));
					Rect controlBounds = new Rect(0, 0, targetObj.ActualWidth, targetObj.ActualHeight);
					controlBounds.Intersect(imgBounds);
					return !controlBounds.IsEmpty;
				}
				catch {
					return false;
				}
			}

			/// <summary>
			/// Unregistering stops notifications while the element is off the tree; Loaded
			/// registers again.
			/// </summary>
			private void element_Unloaded(object sender, RoutedEventArgs e) {
				Messenger.Default.Unregister(this);
			}

			private void EndScroll() {
				isScrolling = false;
				LoadImageIfInView();
			}

			private void image_Loaded(object sender, RoutedEventArgs e) {
				// Only notifications whose text equals this listener's Message are handled. The
				// sender is kept for CheckInView, and the end of scrolling triggers a load
				// attempt.
				Messenger.Default.Register<ScrollNotification>(this, d => {
					if (d.Notification == Message) {
						msgSender = d.Sender as FrameworkElement;
						if (d.Scrolling) {
							StartScroll();
						}
						else { 
							EndScroll();
						}
					}
				});
				// Images already visible without any scrolling load here.
				LoadImageIfInView();
			}

			private void LoadImageIfInView() {
				if (!imageloaded && CheckInView()) {
					imageloaded = true;
					// A string source takes precedence over a Uri; the object cast lets the two
					// types combine.
					ConvertSourceAsync(imageSource ?? (object)imageSourceUri);
				}
			}

			private void StartScroll() {
				isScrolling = true;
			}
		}
	}
}
