/*
 * Loads RSS 2.0 and Atom feeds from application resources, the web or a cached feed.rss in
 * isolated storage, and turns each entry into an Item and ItemSummary pair. Parsing runs from
 * ParseStream or ParseStreamAsync through ParseChannel or ParseAtomFeed to ParseItem or
 * ParseAtomItem, then to CreateItem or CreateItemFromAtom, which record thumbnails, enclosures and
 * videos as Attachments under items/{Id}/attachments. ReplaceAttachments rewrites an item's HTML
 * so images and embedded videos point at those attachments. Items and the item and RSS store
 * indexes are saved with protobuf-net in the one shared IsolatedStorageFile, guarded by separate
 * lock objects. ReadItem caches loaded items through weak references and can rebuild an item from
 * its summary's XML until ParseOffline saves it and clears that XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using EvsaVia.ErrorMessaging;
using EvsaVia.Model;
using GalaSoft.MvvmLight.Messaging;
using ImageTools;
using ImageTools.IO;
using ImageTools.IO.Gif;
using ImageTools.IO.Jpeg;
using ImageTools.IO.Png;
using NExtensions;
using ProtoBuf;
using ProtoBuf.Meta;

namespace EvsaVia
{
	public static class FeedManager
	{
		/// <summary>
		/// Matches name='value' or name="value" pairs; ReplaceImage runs it over a single img tag
		/// to read its width, title and alt.
		/// </summary>
		private static readonly Regex regExAttributes = new Regex(@"(?<name>\w+)=('(?<value>[^']*)'|""(?<value>[^""]*)"")", RegexOptions.IgnorePatternWhitespace | RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// Captures a whole img tag as "link", and its src attribute as "src" with the bare URL in
		/// "srcvalue", in either quote style; the lazy tail stops at the tag's first '&gt;'.
		/// </summary>
		private static readonly Regex regExImg = new Regex("(?<link><img((?<src>src=\"(?<srcvalue>[^\"]*)\"?|src='(?<srcvalue>[^']*)')|[^>])*?>)", RegexOptions.IgnorePatternWhitespace | RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// Serializes access to feed.rss, so the sync and async loaders never read it at the same
		/// time.
		/// </summary>
		internal static object lockStore = new object();
		/// <summary>
		/// The one user store for the application; every read, write and delete in this class goes
		/// through it.
		/// </summary>
		internal static IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

		/// <summary>
		/// Pairs of a time zone abbreviation and its numeric offset, which ParseDate swaps in by
		/// plain text replacement in array order before parsing.
		/// </summary>
		private static readonly string[][] timezones = new string[][]{
			new string[]{"AKST","-0900"},
			new string[]{"AST","-0400"},
			new string[]{"CST","-0600"},
			new string[]{"EST","-0500"},
			new string[]{"HST","-1000"},
			new string[]{"MST","-0700"},
			new string[]{"PST","-0800"},
			new string[]{"AKDT","-0800"},
			new string[]{"ADT","-0300"},
			new string[]{"CDT","-0500"},
			new string[]{"EDT","-0400"},
			new string[]{"PDT","-0700"},
			new string[]{"MDT","-0600"},
			new string[]{"AST","-0400"},
			new string[]{"CST","-0600"},
			new string[]{"EST","-0500"},
			new string[]{"MST","-0700"},
			new string[]{"PST","-0800"},
			new string[]{"NST","-0330"},
			new string[]{"YST","-0800"},
			new string[]{"ADT","-0300"},
			new string[]{"CDT","-0500"},
			new string[]{"EDT","-0400"},
			new string[]{"MDT","-0600"},
			new string[]{"NDT","-0230"},
			new string[]{"PDT","-0700"}
		};

		#region Regexes

		/// <summary>
		/// In these video patterns the id group stops at a quote, '&amp;' or '?', so an embed of
		/// youtube.com/embed/abc123?rel=0 yields the id "abc123" while "link" holds the host and
		/// path.
		/// </summary>
		private static Regex altDailyMotionVideo = new Regex(@"<iframe.*?(?<link>dailymotion.com/embed/video/(?<id>[^'""&?]*)).*?</iframe>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private static Regex altRegexYoutubeVideo = new Regex(@"<iframe.*?(?<link>youtube.com/embed/(?<id>[^'""&?]*)).*?</iframe>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

		private static string[] attachmentExtensions = new string[] { ".txt" };

		/// <summary>
		/// Matches any character that is not a word character, '%' or '#'; GetValidFilename removes
		/// every match.
		/// </summary>
		private static Regex invalidFileChars = new Regex(@"[^\w0-9_%#]", RegexOptions.IgnoreCase);
		/// <summary>
		/// Guards the itemstore and rssstore files, so a delete, read or save of either never
		/// overlaps another.
		/// </summary>
		private static object lockSaveItemStore = new object();
		/// <summary>
		/// Held while stale post folders are purged, so the two delete methods never walk the items
		/// folder together.
		/// </summary>
		private static object deletionLock = new object();

		private static Regex regexDailyMotionVideo = new Regex(@"<object.*?(?<link>dailymotion.com/swf/video/(?<id>[^'""&?]*)).*?</object>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// These three patterns remove whole script, iframe and object blocks; ReplaceAttachments
		/// runs them only after the video embeds have been rewritten.
		/// </summary>
		private static Regex regexScript = new Regex(@"<script[^>]*>.*?</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private static Regex regexIFrames = new Regex(@"<iframe[^>]*>.*?</iframe>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private static Regex regexObjects = new Regex(@"<object[^>]*>.*?</object>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

		/// <summary>
		/// The greedy ".*" before "link" backtracks to the last player URL before the closing
		/// iframe.
		/// </summary>
		private static Regex regexVimeoVideo = new Regex(@"<iframe.*(?<link>player\.vimeo\.com/video/(?<id>[^'""&?]*)).*?</iframe>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private static Regex regexYoutubeVideo = new Regex(@"<object.*?(?<link>youtube.com/v/(?<id>[^'""&?]*)).*?</object>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

		#endregion Regexes

		#region Props

		/// <summary>
		/// Exposes the shared store so other code uses the same storage instance as this class.
		/// </summary>
		public static IsolatedStorageFile Store { get { return store; } }

		#endregion Props

		#region SaveToIsoStore

		/// <summary>
		/// Uses the same lock as ReadRssStore and SaveRssStore, so the file can't vanish halfway
		/// through one of them.
		/// </summary>
		public static void DeleteRssStore()
		{
			lock (lockSaveItemStore)
			{
				if (store.FileExists(rssStoreFileName))
					store.DeleteFile(rssStoreFileName);
			}
		}

		/// <summary>
		/// A missing file is not an error; the method then does nothing.
		/// </summary>
		public static void DeleteItemStore()
		{
			lock (lockSaveItemStore)
			{
				if (store.FileExists("itemstore"))
					store.DeleteFile("itemstore");
			}
		}

		#endregion SaveToIsoStore

		#region DeletePosts

		/// <summary>
		/// Deletes the folder of every stored post whose name is not among the given ids, so only
		/// the current posts keep their files.
		/// </summary>
		public static void DeletePostsButIds(Guid[] currentPostIds)
		{
			lock (deletionLock)
			{
				if (store.DirectoryExists(itemsFolderName))
				{
					// Guid.ToString gives the hyphenated lowercase form, which is how SaveItem and
					// GetStoreFullPath name the folders; the comparison below also ignores case.
					var ids = currentPostIds.Select(a => a.ToString()).ToArray();
					var oldIds = store.GetDirectoryNames(itemsFolderName + "/");

					// A folder whose name is not a Guid never matches and so is always deleted
					// here.
					var deleteIds = oldIds.Where(d => !ids.Contains(d, StringComparer.OrdinalIgnoreCase)).ToArray();
					foreach (var item in deleteIds)
					{
						RecursiveDelete(itemsFolderName + "/", item);
					}
				}
			}
		}

		/// <summary>
		/// The inverse of DeletePostsButIds: only folders named after the given ids are removed,
		/// and ids with no folder are ignored.
		/// </summary>
		public static void DeletePostsByIds(Guid[] currentPostIds)
		{
			lock (deletionLock)
			{
				if (store.DirectoryExists(itemsFolderName))
				{
					var ids = currentPostIds.Select(a => a.ToString()).ToArray();
					var oldIds = store.GetDirectoryNames(itemsFolderName + "/");

					var deleteIds = oldIds.Where(d => ids.Contains(d, StringComparer.OrdinalIgnoreCase)).ToArray();
					foreach (var item in deleteIds)
					{
						RecursiveDelete(itemsFolderName + "/", item);
					}
				}
			}
		}

		#endregion DeletePosts

		#region Path

		/// <summary>
		/// Gives items/{id}/html as a store-relative path; the items folder is created as a side
		/// effect, the id folder is not.
		/// </summary>
		public static string GetHtmlPath(string id)
		{
			return GetStoreFullPath(Path.Combine(id, "html"));
		}

		/// <summary>
		/// Keeps only the parsed pairs whose summary Guid, the feed's own identifier, is not yet in
		/// the item store; for example, stored {a, b} and incoming {b, c} give {c}.
		/// </summary>
		public static Tuple<Item, ItemSummary>[] GetNewFeeds(Tuple<Item, ItemSummary>[] items, ItemStore itemStore)
		{
			// A null input gives an empty array rather than null, so callers can enumerate the
			// result directly.
			if (items == null)
				return new Tuple<Item, ItemSummary>[0];
			else
				return items.Where(_ => !itemStore.Items.Any(i => i.Guid == _.Item2.Guid)).ToArray();
		}

		/// <summary>
		/// Creates the top-level items folder on first use, so every caller can build paths beneath
		/// it without checking.
		/// </summary>
		public static string GetStoreFullPath(string filename)
		{
			if (!store.DirectoryExists(itemsFolderName))
				store.CreateDirectory(itemsFolderName);

			return Path.Combine(itemsFolderName, filename);
		}

		/// <summary>
		/// Both overloads key the folder by the local Id that ParseItem or ParseAtomItem assigned,
		/// not by the feed's Guid string.
		/// </summary>
		public static string GetStoreFullPath(Item item)
		{
			return GetStoreFullPath(item.Id.ToString());
		}

		public static string GetStoreFullPath(ItemSummary item)
		{
			return GetStoreFullPath(item.Id.ToString());
		}

		#endregion Path

		#region Read from store

		/// <returns><b>null</b> if "feed.rss" doesn't exist</returns>
		public static async Task<Tuple<Item, ItemSummary>[]> LoadFeedFromLocalStorageAsync()
		{
			// The task is started inside the lock but awaited outside it, because C# forbids await
			// inside a lock block.
			Task<Tuple<Item, ItemSummary>[]> task = null;
			lock (lockStore)
			{
				if (store.FileExists("feed.rss"))
				{
					// The whole file is copied into memory first, so the file handle and lock are
					// released while parsing goes on in the background.
					using (var stream = store.OpenFile("feed.rss", FileMode.Open))
					{
						var buffer = new byte[stream.Length];
						stream.Read(buffer, 0, buffer.Length);
						task = ParseStreamAsync(new MemoryStream(buffer));
					}
				}
			}
			// A null result means there is no cached feed, which MergeFeeds treats as nothing to
			// merge.
			if (task == null)
				return null;
			return await task;
		}

		/// <summary>
		/// Reads and parses feed.rss on a work item queued with QueueUserWorkItem, and hands the
		/// result to callback through BeginInvokeOnUIDispatcher.
		/// </summary>
		public static void LoadFeedFromLocalStorage(Action<Tuple<Item, ItemSummary>[]> callback)
		{
			Action a = delegate
			{
				// The lock is held for the whole parse, so a long feed blocks the async loader
				// until it finishes.
				lock (lockStore)
				{
					if (store.FileExists("feed.rss"))
					{
						using (var stream = store.OpenFile("feed.rss", FileMode.Open))
						{
							try
							{
								ParseStream(callback, stream);
							}
							catch
							{
								// A missing file and a parse error both reach the callback as
								// null, so the callback cannot tell them apart.
								callback.BeginInvokeOnUIDispatcher(null);
							}
						}
					}
					else
						callback.BeginInvokeOnUIDispatcher(null);
				}
			};
			// Returns at once; the callback runs later.
			a.QueueUserWorkItem();
		}

		/// <summary>
		/// Relative URIs are read from the application's packaged resources and absolute ones are
		/// downloaded; either failure is reported through an ErrorNotification and gives null.
		/// </summary>
		public static async Task<Tuple<Item, ItemSummary>[]> LoadFeedFromUriAsync(Uri source)
		{
			if (source == null)
				return null;

			Stream stream = null;
			// A relative URI is treated as a resource path within the application package.
			if (!source.IsAbsoluteUri)
			{
				var resource = Application.GetResourceStream(source);
				stream = resource.Stream;
			}
			else
			{
				try
				{
					// Only the opening of the response is guarded here; reading and parsing are
					// guarded by the try below.
					stream = await new WebClient().OpenReadTaskAsync(source);
				}
				catch
				{
					// Sent through the default MVVM Light messenger to whichever listener handles
					// ErrorNotification, with the failing URI as its parameter.
					var notification = new ErrorNotification { ErrorParam = source, ErrorType = ErrorType.UrlError };
					Messenger.Default.Send<ErrorNotification>(notification);
					return null;
				}
			}

			// The using block disposes the resource or network stream once parsing ends, whether
			// it succeeds or fails.
			try
			{
				using (stream)
					return await FeedManager.ParseStreamAsync(stream);
			}
			catch
			{
				// A stream that is not well-formed XML, or any exception from the parsers, is
				// reported as a parsing error rather than a URL error.
				var notification = new ErrorNotification { ErrorParam = source, ErrorType = ErrorType.ParsingError };
				Messenger.Default.Send<ErrorNotification>(notification);
				return null;
			}
		}

		/// <summary>
		/// Callback-based twin of LoadFeedFromUriAsync: the callback gets items with a null
		/// exception on success, or null items with the exception on failure.
		/// </summary>
		public static void LoadFeedFromUri(Uri source, Action<Tuple<Item, ItemSummary>[], Exception> callback)
		{
			// A null source returns without ever invoking the callback.
			if (source == null)
				return;

			Action a = delegate
			{
				if (!source.IsAbsoluteUri)
				{
					var resource = Application.GetResourceStream(source);
					try
					{
						// A successful result goes through ParseStream's BeginInvokeOnUIDispatcher
						// call, while the error path below invokes the callback directly on the
						// worker thread.
						ParseStream(items => callback(items, null), resource.Stream);
					}
					catch (Exception ex)
					{
						callback(null, ex);
						return;
					}
				}
				else
				{
					// An absolute URI uses HttpWebRequest with the Begin/End pattern, so the
					// response is parsed on the request's completion thread.
					var req = HttpWebRequest.CreateHttp(source);
					req.BeginGetResponse(delegate(IAsyncResult iasyncresult)
					{
						try
						{
							using (var response = req.EndGetResponse(iasyncresult))
								ParseStream(items => callback(items, null), response.GetResponseStream());
						}
						catch (Exception ex)
						{
							// Network and parse failures both land here and reach the callback on
							// the completion thread.
							callback(null, ex);
							return;
						}
					}, null);
				}
			};
			a.QueueUserWorkItem();
		}

		#endregion Read from store

		#region Merge

		/// <summary>
		/// Keeps every entry of items1 in order and appends the items2 entries whose Item1.Guid is
		/// not in items1; for example, {a, b} and {b, c} give {a, b, c}, with b taken from items1.
		/// </summary>
		public static Tuple<Item, ItemSummary>[] MergeFeeds(Tuple<Item, ItemSummary>[] items1, Tuple<Item, ItemSummary>[] items2)
		{
			if (items2 == null)
				return items1;

			if (items1 == null)
				return items2;

			// Each candidate is checked against all of items1, so the cost grows with the product
			// of the two lengths.
			return items1.Concat(items2.Where(i => !items1.Any(a => a.Item1.Guid == i.Item1.Guid))).ToArray();
		}

		/// <summary>
		/// Remote entries are passed first, so where a Guid appears in both feeds the remote copy
		/// wins and local-only entries are appended.
		/// </summary>
		public static void MergeFeeds(Tuple<Item, ItemSummary>[] remoteFeed, Action<Tuple<Item, ItemSummary>[]> callback)
		{
			FeedManager.LoadFeedFromLocalStorage(localFeed => callback(FeedManager.MergeFeeds(remoteFeed, localFeed)));
		}

		/// <summary>
		/// A missing cache gives a null local feed, and MergeFeeds then returns remoteFeed
		/// unchanged.
		/// </summary>
		public static async Task<Tuple<Item, ItemSummary>[]> MergeFeedsAsync(Tuple<Item, ItemSummary>[] remoteFeed)
		{
			var localFeed = await LoadFeedFromLocalStorageAsync();
			return FeedManager.MergeFeeds(remoteFeed, localFeed);
		}

		#endregion Merge

		/// <summary>
		/// OpenOrCreate means an attachment that was never downloaded opens as a new empty file
		/// instead of throwing.
		/// </summary>
		public static Stream OpenStream(Attachment attachment)
		{
			return store.OpenFile(attachment.IsolatedStoragePath, FileMode.OpenOrCreate);
		}

		/// <summary>
		/// Rewrites the item's HTML for offline display, saves it, and drops the summary's raw XML.
		/// </summary>
		public static void ParseOffline(Item item, ItemSummary summary, RssStore store)
		{
			summary.Parsed = true;
			store.IsDirty = true;

			// Only one of the two is rewritten: Content when present, otherwise Description.
			if (item.Content != null)
				item.OfflineContent = ReplaceAttachments(item, item.Content);
			else if (item.Description != null)
				item.OfflineDescription = ReplaceAttachments(item, item.Description);

			// The item is saved before the XML is cleared below, because afterwards ReadItem can
			// only load it from the saved rss file.
			SaveItem(item);
			summary.XElement = null; //save space
			store.IsDirty = true;
		}

		#region Parse

		/// <summary>
		/// Runs the same RSS-or-Atom detection as ParseStream on a background task; XML errors
		/// surface as exceptions to the awaiting caller.
		/// </summary>
		public static async Task<Tuple<Item, ItemSummary>[]> ParseStreamAsync(Stream stream)
		{
			return await TaskEx.Run(delegate
			{
				Tuple<Item, ItemSummary>[] items = null;
				var xDocument = XDocument.Load(stream);
				// An RSS document has an rss root with a channel child; any other root without a
				// channel leaves items null.
				var rssChannel = xDocument.Root.Element("channel");
				if (rssChannel != null)
				{
					items = ParseChannel(rssChannel);
				}
				// The Atom check runs after the RSS one, so a feed root in the Atom namespace
				// replaces any RSS result; if neither matches, the result is null.
				var atomRoot = xDocument.Element(XName.Get("feed", atomNamespace));
				if (atomRoot != null)
				{
					items = ParseAtomFeed(atomRoot);
				}
				return items;
			});
		}

		/// <summary>
		/// Synchronous parse whose result, possibly null, is delivered through
		/// BeginInvokeOnUIDispatcher; exceptions propagate to the caller rather than to the
		/// callback.
		/// </summary>
		public static void ParseStream(Action<Tuple<Item, ItemSummary>[]> callback, Stream stream)
		{
			Tuple<Item, ItemSummary>[] items = null;
			var xDocument = XDocument.Load(stream);
			var rssChannel = xDocument.Root.Element("channel");
			if (rssChannel != null)
			{
				items = ParseChannel(rssChannel);
			}
			var atomRoot = xDocument.Element(XName.Get("feed", atomNamespace));
			if (atomRoot != null)
			{
				items = ParseAtomFeed(atomRoot);
			}
			// A null callback parses the stream and discards the result.
			if (callback != null)
			{
				callback.BeginInvokeOnUIDispatcher(items);
			}
		}

		#endregion Parse

		/// <summary>
		/// Returns the full Item for a summary: first from the weak cache, then from the saved rss
		/// file, and otherwise rebuilt from the summary's XML and saved.
		/// </summary>
		public static Item ReadItem(ItemSummary item)
		{
			var fullpath = GetStoreFullPath(Path.Combine(item.Id.ToString(), "rss"));

			Item content = null;
			lock (tempElements)
			{
				tempElements.RemoveAll(a => a.Item2.Target == null);//remove dead elements from WeakReference
				var temp = tempElements.FirstOrDefault(a => fullpath == a.Item1);
				if (temp != null)
					content = temp.Item2.Target as Item;
				// A cached entry whose Target is still alive gives callers the same Item instance
				// as earlier readers.
				if (content != null)
					return content;

				if (temp != null)
					tempElements.Remove(temp);
			}

			// With no saved file, the item is rebuilt from summary.XElement, which ParseOffline
			// clears once it has saved the item.
			if (!store.FileExists(fullpath))
			{
				switch (item.Format)
				{
					case ItemFormat.Rss:
						content = CreateItem(item);
						break;

					case ItemFormat.Atom:
						content = CreateItemFromAtom(item);
						break;

					default:
						throw new NotSupportedException();
				}
				// Saving here means the next read after the cache entry dies deserializes the file
				// instead of reparsing the XML.
				SaveItem(content);
			}
			else
			{
				using (var fs = store.OpenFile(fullpath, FileMode.Open))
				{
					// Each call builds a fresh protobuf-net runtime model, the same kind SaveItem
					// uses to write the file.
					var serializer = TypeModel.Create();
					content = serializer.Deserialize(fs, null, typeof(Item)) as Item;
				}
			}

			// The item is held only weakly, so the garbage collector can reclaim it once no caller
			// keeps a reference.
			lock (tempElements)
				tempElements.Add(Tuple.Create(fullpath, new WeakReference(content)));
			return content;
		}

		/// <summary>
		/// Runs the blocking ReadItem on a background task, so its file access and XML parsing stay
		/// off the calling thread.
		/// </summary>
		public static async Task<Item> ReadItemAsync(ItemSummary item)
		{
			return await TaskEx.Run(() => ReadItem(item));
		}

		/// <summary>
		/// Despite the name it runs synchronously, invoking the callback on the caller's thread
		/// while the store lock is held; a missing file yields a new empty ItemStore.
		/// </summary>
		public static void ReadItemStoreAsync(Action<ItemStore, Exception> callback)
		{
			lock (lockSaveItemStore)
			{
				if (store.FileExists("itemstore"))
				{
					using (var fs = store.OpenFile("itemstore", FileMode.Open))
					{
						try
						{
							var serializer = TypeModel.Create();
							callback((ItemStore)serializer.Deserialize(fs, null, typeof(ItemStore)), null);
						}
						catch (Exception ex)
						{
							callback(null, ex);
						};
					}
				}
				else
				{
					callback(new ItemStore(), null);
				}
			}
		}

		/// <summary>
		/// Same pattern as ReadItemStoreAsync for the RSS store: deserialized store or exception to
		/// the callback, and a new RssStore when no file exists.
		/// </summary>
		public static void ReadRssStore(Action<RssStore, Exception> callback)
		{
			lock (lockSaveItemStore)
			{
				if (store.FileExists(rssStoreFileName))
				{
					using (var fs = store.OpenFile(rssStoreFileName, FileMode.Open))
					{
						try
						{
							var serializer = TypeModel.Create();
							callback((RssStore)serializer.Deserialize(fs, null, typeof(RssStore)), null);
						}
						catch (Exception ex)
						{
							callback(null, ex);
						};
					}
				}
				else
				{
					callback(new RssStore(), null);
				}
			}
		}

		/// <summary>
		/// Runs synchronously; a deserialization error is swallowed and falls through to a new
		/// RssStore, so callers never see an exception from reading.
		/// </summary>
		public static async Task<RssStore> ReadRssStoreAsync()
		{
			lock (lockSaveItemStore)
			{
				if (store.FileExists(rssStoreFileName))
				{
					using (var fs = store.OpenFile(rssStoreFileName, FileMode.Open))
					{
						try
						{
							var serializer = TypeModel.Create();
							return (RssStore)serializer.Deserialize(fs, null, typeof(RssStore));
						}
						catch
						{
						};
					}
				}
			}
			// Reached when the file is missing or could not be deserialized.
			return new RssStore();
		}

		/// <summary>
		/// Locks on the item's own lockObject, so concurrent saves of one item serialize while
		/// different items save in parallel.
		/// </summary>
		public static void SaveItem(Item item)
		{
			lock (item.lockObject)
			{
				var folder = GetStoreFullPath(item.Id.ToString());
				if (!store.DirectoryExists(folder))
					store.CreateDirectory(folder);
				// OpenOrCreate keeps old bytes; truncating to Position afterwards cuts a longer
				// previous version, so a 120-byte old file rewritten with 80 bytes ends at 80.
				using (var fs = store.OpenFile(Path.Combine(folder, "rss"), FileMode.OpenOrCreate))
				{
					var serializer = TypeModel.Create();
					serializer.Serialize(fs, item);
					// see http://stackoverflow.com/questions/4230790/problems-encountered-when-reading-a-serialized-xml-isolatedstoragefilestream
					fs.SetLength(fs.Position);
				}
			}
		}

		/// <summary>
		/// Deleting first means OpenOrCreate always starts from an empty file, so no bytes from a
		/// longer old store remain.
		/// </summary>
		public static void SaveItemStore(ItemStore itemStore)
		{
			lock (lockSaveItemStore)
			{
				// Runs under lockSaveItemStore, so ReadItemStoreAsync never sees a half-written
				// file.
				if (store.FileExists("itemstore"))
					store.DeleteFile("itemstore");
				using (var fs = store.OpenFile("itemstore", FileMode.OpenOrCreate))
				{
					var serializer = TypeModel.Create();
					serializer.Serialize(fs, itemStore);
					// see http://stackoverflow.com/questions/4230790/problems-encountered-when-reading-a-serialized-xml-isolatedstoragefilestream
					fs.SetLength(fs.Length);
				}
			}
		}

		/// <summary>
		/// Same delete-then-write sequence as SaveItemStore, applied to the rssstore file.
		/// </summary>
		public static void SaveRssStore(RssStore rssStore)
		{
			lock (lockSaveItemStore)
			{
				if (store.FileExists(rssStoreFileName))
					store.DeleteFile(rssStoreFileName);
				using (var fs = store.OpenFile(rssStoreFileName, FileMode.OpenOrCreate))
				{
					var serializer = TypeModel.Create();
					serializer.Serialize(fs, rssStore);
					// see http://stackoverflow.com/questions/4230790/problems-encountered-when-reading-a-serialized-xml-isolatedstoragefilestream
					fs.SetLength(fs.Length);
				}
			}
		}

		/// <summary>
		/// Saves on a queued work item; the callback gets null on success or the serialization
		/// exception, and errors from deleting or opening the file are not passed to it.
		/// </summary>
		public static void SaveItemStoreAsync(ItemStore itemStore, Action<Exception> callback)
		{
			Action a = delegate
			{
				lock (lockSaveItemStore)
				{
					if (store.FileExists("itemstore"))
						store.DeleteFile("itemstore");
					using (var fs = store.OpenFile("itemstore", FileMode.OpenOrCreate))
					{
						try
						{
							var serializer = TypeModel.Create();
							serializer.Serialize(fs, itemStore);
							// see http://stackoverflow.com/questions/4230790/problems-encountered-when-reading-a-serialized-xml-isolatedstoragefilestream
							fs.SetLength(fs.Length);
							// Invoked on the worker thread while the store lock is still held.
							callback(null);
						}
						catch (Exception ex)
						{
							callback(ex);
						}
					}
				}
			};
			a.QueueUserWorkItem();
		}

		/// <summary>
		/// Turns HTML into plain text: existing newlines are dropped, br and closing p tags become
		/// newlines, all other tags go, and entities are decoded; "&lt;p&gt;A &amp;gt;
		/// B&lt;/p&gt;&lt;br/&gt;C" becomes "A &gt; B\n\nC".
		/// </summary>
		public static string StripHtml(string html)
		{
			// Source newlines are removed first, so only the line breaks derived from markup
			// survive.
			html = html.Replace("\n", string.Empty);
			// Whitespace after each break is absorbed, so indentation that follows a tag doesn't
			// start the next line.
			html = Regex.Replace(html, "(\\<br\\s*/?\\>|\\</p\\>)\\s*", "\n", RegexOptions.Singleline);
			// Only leading whitespace is trimmed; trailing newlines stay.
			html = Regex.Replace(html, "\\<[^\\>]*\\>", string.Empty, RegexOptions.Singleline).TrimStart();

			//this is needed > as &gt; in titles
			html = System.Net.HttpUtility.HtmlDecode(html);

			return html;
		}

		#region Internal parse

		/// <summary>
		/// Each Atom entry element becomes one Item and ItemSummary pair; ToArray forces the lazy
		/// query so every entry is parsed exactly once.
		/// </summary>
		internal static Tuple<Item, ItemSummary>[] ParseAtomFeed(XElement xElement)
		{
			return ParseAtomItems(xElement.Elements(XName.Get("entry", atomNamespace))).ToArray();
		}

		/// <summary>
		/// Atom counterpart of ParseItem, reading id, title, author name, category terms and
		/// published date from the Atom namespace.
		/// </summary>
		internal static Tuple<Item, ItemSummary> ParseAtomItem(XElement node)
		{
			var summary = new ItemSummary();

			#region common with rss

			summary.Guid = (string)node.Element(XName.Get("id", atomNamespace));
			// A new local Id on every parse, so parsing the same entry twice gives two Ids sharing
			// one Guid; duplicates are matched on Guid.
			summary.Id = Guid.NewGuid();
			summary.Title = StripHtml((string)node.Element(XName.Get("title", atomNamespace)));
			var author = node.Element(XName.Get("author", atomNamespace));
			if (author != null)
				summary.Author = (string)author.Element(XName.Get("name", atomNamespace));
			summary.Categories = node.Elements(XName.Get("category", atomNamespace)).Select(a => StripHtml((string)a.Attribute("term"))).ToArray();
			// Prefers published and falls back to updated.
			summary.PubDate = ParseDate((string)node.Element(XName.Get("published", atomNamespace)) ?? (string)node.Element(XName.Get("updated", atomNamespace)));

			#endregion common with rss

			// The raw entry XML is kept so ReadItem can rebuild the item later through
			// CreateItemFromAtom.
			summary.XElement = node.ToString();
			summary.Format = ItemFormat.Atom;

			var item = CreateItemFromAtom(summary, node);

			return Tuple.Create(item, summary);
		}

		/// <summary>
		/// Builds the Atom Item: alternate link, summary and content, comment feed link, a 25-word
		/// plain-text summary, the largest media thumbnail and image enclosures as attachments.
		/// </summary>
		private static Item CreateItemFromAtom(ItemSummary summary, XElement node = null)
		{
			// When called from ReadItem no node is given, so the entry is reparsed from the XML
			// stored on the summary.
			if (node == null)
				node = XElement.Parse(summary.XElement);

			var linkNodes = node.Elements(XName.Get("link", atomNamespace));

			var item = new Item();
			item.Guid = summary.Guid;
			item.Id = summary.Id;

			// Only a link whose rel is exactly "alternate" counts; a link without rel is ignored.
			var link = linkNodes.FirstOrDefault(a => (string)a.Attribute("rel") == "alternate");
			if (link != null)
				item.Link = (string)link.Attribute("href");
			item.Description = (string)node.Element(XName.Get("summary", atomNamespace));
			item.Content = (string)node.Element(XName.Get("content", atomNamespace));

			// The comment feed is the replies link whose type is the Atom content type.
			link = linkNodes.FirstOrDefault(a => (string)a.Attribute("rel") == "replies" && (string)a.Attribute("type") == "application/atom+xml");
			if (link != null)
				item.CommentApiRss = (string)link.Attribute("href");

			// Description wins over Content; with neither, the summary is empty.
			summary.Summary = StripHtml(item.Description ?? item.Content ?? string.Empty).Replace("\n", " ");
			var sumwords = summary.Summary.Split(new[] { ' ', '\u00A0', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			// Concatenating null adds nothing, so "..." appears only when there are more than 25
			// words; 30 words give the first 25 followed by "...".
			summary.Summary = string.Join(" ", sumwords.Take(25).ToArray()) + (sumwords.Length > 25 ? "..." : null);

			Uri uri = null;

			// Thumbnails are ordered by width times height, largest first; a thumbnail missing
			// either size gives a null area and sorts after every sized one.
			var thumbnail = node.Elements(XName.Get("thumbnail", "http://search.yahoo.com/mrss/"))
				.OrderByDescending(t => (int?)t.Attribute("width") * (int?)t.Attribute("height"))
				.Select(t => new Attachment
				{
					Link = (string)t.Attribute("url"),
					Type = AttachmentType.EnclosureImage,
					State = AttachmentDownloadState.ToDownload,
				}).FirstOrDefault();

			if (thumbnail != null)
			{
				// Attachment files are numbered by their position in the list, so the first
				// thumbnail is stored as att0 in the item's attachments folder.
				thumbnail.IsolatedStoragePath = Path.Combine(GetAttachmentsPath(item), "att" + item.Attachments.Count);
				item.Attachments.Add(thumbnail);
			}

			// Accepts enclosure links whose type starts with "image" in any case and whose url
			// attribute is an absolute URI, with duplicate URLs dropped.
			var otherAttachments = linkNodes.Where(a => (string)a.Attribute("rel") == "enclosure")
				.Select(e => new { e, type = (string)e.Attribute("type") })
				.Where(a => !string.IsNullOrEmpty(a.type) && a.type.StartsWith("image", StringComparison.OrdinalIgnoreCase))
				.Select(a => new { a, url = (string)a.e.Attribute("url") })
				.Where(a => Uri.TryCreate(a.url, UriKind.Absolute, out uri))
				.Select(a => a.url)
				.Distinct();

			foreach (var otherAttachment in otherAttachments.Select(url => new Attachment
			{
				Link = url,
				Type = AttachmentType.EnclosureImage,
				State = AttachmentDownloadState.ToDownload,
			}))
			{
				otherAttachment.IsolatedStoragePath = Path.Combine(GetAttachmentsPath(item), "att" + item.Attachments.Count);
				item.Attachments.Add(otherAttachment);
			}

			return item;
		}

		/// <summary>
		/// Builds the RSS Item from link, description, content:encoded, comments and the wfw
		/// comment fields, plus a 25-word summary and media attachments.
		/// </summary>
		private static Item CreateItem(ItemSummary summary, XElement node = null)
		{
			if (node == null)
				node = XElement.Parse(summary.XElement);

			var item = new Item();
			item.Guid = summary.Guid;
			item.Id = summary.Id;
			item.Link = (string)node.Element("link");
			item.Description = (string)node.Element("description");
			item.Comments = (string)node.Element("comments");
			item.Content = (string)node.Element(XName.Get("encoded", contentNamespace));
			item.CommentApiRss = (string)node.Element(XName.Get("commentRss", wfwNamespace));
			item.CommentApiPostUri = (string)node.Element(XName.Get("comment", wfwNamespace));

			summary.Summary = StripHtml(item.Description ?? item.Content ?? string.Empty).Replace("\n", " ");
			var sumwords = summary.Summary.Split(new[] { ' ', '\u00A0', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			summary.Summary = string.Join(" ", sumwords.Take(25).ToArray()) + (sumwords.Length > 25 ? "..." : null);
			#region attachments

			Uri uri = null;
			// Same largest-first thumbnail choice as the Atom path, from media:thumbnail elements.
			var thumbnail = node.Elements(XName.Get("thumbnail", "http://search.yahoo.com/mrss/"))
				.OrderByDescending(t => (int?)t.Attribute("width") * (int?)t.Attribute("height"))
				.Select(t => new Attachment
				{
					Link = (string)t.Attribute("url"),
					Type = AttachmentType.EnclosureImage,
					State = AttachmentDownloadState.ToDownload,
				}).FirstOrDefault();

			if (thumbnail != null)
			{
				thumbnail.IsolatedStoragePath = Path.Combine(GetAttachmentsPath(item), "att" + item.Attachments.Count);
				item.Attachments.Add(thumbnail);
			}

			// Gathers enclosure elements, media:content elements and the media:content inside
			// media:group, in that order, which sets the attachment numbering.
			var media = node.Elements("enclosure")
				.Concat(node.Elements(XName.Get("content", "http://search.yahoo.com/mrss/")))
				.Concat(node.Elements(XName.Get("group", "http://search.yahoo.com/mrss/")).SelectMany(n => n.Elements(XName.Get("content", "http://search.yahoo.com/mrss/")), (n, m) => m));

			// TryCreate writes the shared uri variable, which the next Select reads; this works
			// because LINQ passes each element through the whole chain before the next one starts.
			var videos = media.Select(e => new { e, type = (string)e.Attribute("type") })
				.Where(a => !string.IsNullOrEmpty(a.type) && a.type.StartsWith("video"))
				.Select(a => new { a, url = (string)a.e.Attribute("url") })
				.Where(a => Uri.TryCreate(a.url, UriKind.Absolute, out uri))
				.Select(a => new { a, ext = Path.GetExtension(uri.LocalPath) })
				.Where(v => new string[] { ".wmv", ".mp4", ".avi" }.Contains(v.ext))
				.Select(v => v.a.url)
				.Distinct();

			// Videos are added as link attachments in the Link state, not queued for download, and
			// their extensions are compared exactly, so case matters.
			foreach (var videoAttachment in videos.Select(url => new Attachment
			{
				Link = url,
				Type = AttachmentType.VideoLink,
				State = AttachmentDownloadState.Link
			}))
			{
				videoAttachment.IsolatedStoragePath = Path.Combine(GetAttachmentsPath(item), "att" + item.Attachments.Count);
				item.Attachments.Add(videoAttachment);
			}

			// The same media list is enumerated again here, so image attachments are numbered
			// after any video attachments.
			var otherAttachments = media.Select(e => new { e, type = (string)e.Attribute("type") })
				.Where(a => !string.IsNullOrEmpty(a.type) && a.type.StartsWith("image", StringComparison.OrdinalIgnoreCase))
				.Select(a => new { a, url = (string)a.e.Attribute("url") })
				.Where(a => Uri.TryCreate(a.url, UriKind.Absolute, out uri))
				.Select(a => a.url)
				.Distinct();

			foreach (var otherAttachment in otherAttachments.Select(url => new Attachment
			{
				Link = url,
				Type = AttachmentType.EnclosureImage,
				State = AttachmentDownloadState.ToDownload,
			}))
			{
				otherAttachment.IsolatedStoragePath = Path.Combine(GetAttachmentsPath(item), "att" + item.Attachments.Count);
				item.Attachments.Add(otherAttachment);
			}

			#endregion attachments

			return item;
		}

		/// <summary>
		/// Lazy query; nothing is parsed until the caller enumerates it.
		/// </summary>
		internal static IEnumerable<Tuple<Item, ItemSummary>> ParseAtomItems(IEnumerable<XElement> nodes)
		{
			return from node in nodes
				   select ParseAtomItem(node);
		}

		/// <summary>
		/// Each item child of channel becomes one pair, in document order.
		/// </summary>
		internal static Tuple<Item, ItemSummary>[] ParseChannel(XElement xElement)
		{
			return ParseItems(xElement.Elements("item")).ToArray();
		}

		/// <summary>
		/// Replaces every zone abbreviation with its offset and parses with US English rules; "Mon,
		/// 02 Jan 2006 15:04:05 PST" becomes "... -0800", which DateTime.Parse converts to local
		/// time.
		/// </summary>
		internal static DateTime ParseDate(string date)
		{
			// Replacement is case-sensitive and matches anywhere in the string, not only as a
			// whole token.
			foreach (var timezone in timezones)
			{
				date = date.Replace(timezone[0], timezone[1]);
			}
			return DateTime.Parse(date, new CultureInfo("en-us"));
		}

		/// <summary>
		/// Reads the RSS item's guid, title, author, categories and date into a new summary, then
		/// builds the full Item from the same node.
		/// </summary>
		internal static Tuple<Item, ItemSummary> ParseItem(XElement node)
		{
			var summary = new ItemSummary();

			#region common with atom

			summary.Guid = (string)node.Element("guid");
			summary.Id = Guid.NewGuid();
			summary.Title = StripHtml((string)node.Element("title"));
			// Falls back to the Dublin Core creator element when there is no author element.
			summary.Author = (string)node.Element("author") ?? (string)node.Element(XName.Get("creator", "http://purl.org/dc/elements/1.1/"));
			summary.Categories = node.Elements("category").Select(a => StripHtml((string)a)).ToArray();
			// An item without pubDate is dated at the moment of parsing, so it sorts as brand new.
			var pdateString = (string)node.Element("pubDate");
			if (pdateString != null)
				summary.PubDate = ParseDate(pdateString);
			else
				summary.PubDate = DateTime.Now;

			#endregion common with atom

			// Kept so ReadItem can rebuild the item through CreateItem until ParseOffline clears
			// it.
			summary.XElement = node.ToString();
			summary.Format = ItemFormat.Rss;

			var item = CreateItem(summary, node);

			return Tuple.Create(item, summary);
		}

		/// <summary>
		/// Lazy counterpart of ParseAtomItems for RSS item elements.
		/// </summary>
		internal static IEnumerable<Tuple<Item, ItemSummary>> ParseItems(IEnumerable<XElement> nodes)
		{
			return from node in nodes
				   select ParseItem(node);
		}

		/// <summary>
		/// Rewrites item HTML for offline use: img sources become tmpsrc paths to attachments,
		/// YouTube and Dailymotion embeds become clickable thumbnails, and every other object,
		/// iframe and script block is removed.
		/// </summary>
		internal static string ReplaceAttachments(Item item, string data)
		{
			// img Tags
			var res = regExImg.Replace(data, match => ReplaceImage(match, item));

			//youtube video iframe
			res = regexYoutubeVideo.Replace(res, match => ReplaceYoutube(match, item));
			// The embed-style patterns run after the object-style ones, and both must run before
			// the generic removals below, or the embeds would be stripped before becoming
			// thumbnails.
			res = altRegexYoutubeVideo.Replace(res, match => ReplaceYoutube(match, item));

			//dailymotion video iframe
			res = altDailyMotionVideo.Replace(res, match => ReplaceDailymotion(match, item));
			// The generated thumbnail markup contains no iframe or object, so the removals below
			// leave it intact.
			res = regexDailyMotionVideo.Replace(res, match => ReplaceDailymotion(match, item));

			//clear all object tags
			res = regexObjects.Replace(res, string.Empty);

			// Scripts are removed last; script blocks inside removed objects or iframes are
			// already gone by then.
			res = regexIFrames.Replace(res, string.Empty);
			res = regexScript.Replace(res, string.Empty);

			return res;
		}

		/// <summary>
		/// Gives the closing marker that pairs with ReplaceLink's opening one.
		/// </summary>
		internal static string ReplaceEndLink(Match match, Item item)
		{
			return "[/link]";
		}

		/// <summary>
		/// Uses the match's node and closingNode groups to keep li, ul, br and p without their
		/// attributes, keep anchors verbatim and drop every other tag; "&lt;P class='x'&gt;" gives
		/// "&lt;p&gt;" and "&lt;span&gt;" gives "".
		/// </summary>
		internal static string ReplaceHtmlNode(Match match)
		{
			var node = match.Groups["node"].Value.ToLower();
			var isClosingNode = match.Groups["closingNode"].Success;
			var handleTemplate = isClosingNode ? "</{0}>" : "<{0}>";
			// The tag name is lowercased above, so these cases match in any case.
			switch (node)
			{
				case "li":
				case "ul":
				case "br":
				case "p":
					return string.Format(handleTemplate, node);

				case "a":
					return match.Value;

				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Rewrites one img tag to point at a local attachment, reusing an existing attachment with
		/// the same URL or registering a new one.
		/// </summary>
		internal static string ReplaceImage(Match match, Item item)
		{
			var srcValueGroup = match.Groups["srcvalue"];
			var src = match.Groups["src"];
			// An img without a src attribute is returned unchanged.
			if (!src.Success)
				return match.Value;

			// Attribute names are compared exactly below, so "width" matches but "WIDTH" does not.
			var attributes = from Match a in regExAttributes.Matches(match.Value)
							 select new
							 {
								 k = a.Groups["name"].Value,
								 v = a.Groups["value"].Value,
							 };

			// Only the first width attribute counts.
			var width = attributes.Where(a => a.k == "width").Select(a => a.v).FirstOrDefault();
			if ("1" == width)//tracker images, user don't like that
				return string.Empty;

			Attachment existingAttachment = null;

			// Locks the item so two rewrites of the same item can't both miss a URL and add it
			// twice.
			lock (item)
			{
				var srcValue = srcValueGroup.Value;
				for (var i = 0; i < item.Attachments.Count; i++)
				{
					var att = item.Attachments[i];
					if (StringComparer.OrdinalIgnoreCase.Compare(att.Link, srcValue) == 0)
					{
						existingAttachment = att;
						break;
					}
				}
				// A new attachment takes the next index as its file name and uses title, or else
				// alt, as its alternate text.
				if (existingAttachment == null)
				{
					existingAttachment = new Attachment
					{
						Link = srcValue,
						Type = AttachmentType.Image,
						IsolatedStoragePath = Path.Combine(GetAttachmentsPath(item), "att" + item.Attachments.Count),
						State = AttachmentDownloadState.ToDownload,
						Alt = attributes.Where(a => a.k == "title").Select(a => a.v).FirstOrDefault() ?? attributes.Where(a => a.k == "alt").Select(a => a.v).FirstOrDefault()
					};
					item.Attachments.Add(existingAttachment);
				}
			}

			// Only the src attribute is replaced; for "<img alt='x' src=\"a.png\">" the src group
			// starts 13 characters into the match, so everything before it is kept.
			var result = new StringBuilder(match.Value);
			// src.Index counts from the start of the whole input, so subtracting match.Index gives
			// its offset within this tag.
			var srcRelativeStart = src.Index - match.Index;
			result.Remove(srcRelativeStart, src.Length);
			result.Insert(srcRelativeStart, "tmpsrc='" + existingAttachment.HtmlPath + "'");
			return result.ToString();
		}

		/// <summary>
		/// Turns an anchor match into an opening [link="..."] marker built from its hrefvalue
		/// group.
		/// </summary>
		internal static string ReplaceLink(Match match, Item item)
		{
			return "[link=\"" + match.Groups["hrefvalue"] + "\"]";
		}

		/// <summary>
		/// Builds a clickable block with the thumbnail at full width and a play button centred over
		/// it.
		/// </summary>
		private static string GenerateVideoUrl(string name, string id, string thumbnail)
		{
			// A click calls window.external.notify with "link|/name/id", which a hosting
			// WebBrowser control receives through its ScriptNotify event.
			return "<div style='position: relative ; width: 500px ;' onclick='window.external.notify(\"link|/" + name + "/" + id + "\")'>"
					 + "<img noclick='1' tmpsrc='" + thumbnail + "' width='100%' />"
					 + "<img noclick='1' tmpsrc='/Assets/ShadowedPlayButton.png' style='position: absolute; top: 50%; left: 50%;margin-left:-57px;margin-top:-57px;width:114px;height:114px;'/></div>";
		}

		/// <summary>
		/// Returns items/{Id}/attachments, creating it when missing, so attachment paths can be
		/// written at once.
		/// </summary>
		private static string GetAttachmentsPath(Item item)
		{
			var path = Path.Combine(GetStoreFullPath(item), attachmentsFolder);
			if (!store.DirectoryExists(path))
				store.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// Same folder as the Item overload, since both key on the Id.
		/// </summary>
		private static string GetAttachmentsPath(ItemSummary item)
		{
			var path = Path.Combine(GetStoreFullPath(item), attachmentsFolder);
			if (!store.DirectoryExists(path))
				store.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// Strips every character matched by invalidFileChars; "a b/c.txt" becomes "abctxt".
		/// </summary>
		private static string GetValidFilename(string data)
		{
			return invalidFileChars.Replace(data, string.Empty);
		}

		/// <summary>
		/// XML namespaces used to look up Atom elements, content:encoded and the wfw comment
		/// elements.
		/// </summary>
		internal const string atomNamespace = "http://www.w3.org/2005/Atom";
		internal const string contentNamespace = "http://purl.org/rss/1.0/modules/content/";
		internal const string wfwNamespace = "http://wellformedweb.org/CommentAPI/";

		/// <summary>
		/// Name of the per-item subfolder that holds attachment files.
		/// </summary>
		private const string attachmentsFolder = "attachments";
		private const string attributesRegex = @"(?<name>\w+)=('(?<value>[^'])*'|""(?<value>[^""]*)"")";
		private const string endhrefAttribRegex = @"</a>";
		/// <summary>
		/// Captures each quoted href value of an anchor tag in "hrefvalue"; ReplaceLink reads that
		/// group.
		/// </summary>
		private const string hrefAttribRegex = "<a\\s+((href=(?<quote>'|\")(?<hrefvalue>[^'\"]+)('|\"))+|[^>])*>";
		private const string itemsFolderName = "items";
		/// <summary>
		/// The same pattern text as regExImg, kept as a string.
		/// </summary>
		private const string srcAttribRegex = "(?<link><img((?<src>src=\"(?<srcvalue>[^\"]*)\"?|src='(?<srcvalue>[^']*)')|[^>])*?>)";
		private const string rssStoreFileName = "rssstore";

		/// <summary>
		/// Store-relative rss path paired with a weak reference to the Item last loaded from it;
		/// every access is guarded by locking the list itself.
		/// </summary>
		private static List<Tuple<string, WeakReference>> tempElements = new List<Tuple<string, WeakReference>>();

		/// <summary>
		/// Deletes root+folder depth first: subfolders, then files, then the folder itself; every
		/// delete error is swallowed, so a file that can't be removed leaves its folder in place.
		/// </summary>
		private static void RecursiveDelete(string root, string folder)
		{
			// root must end with '/', so RecursiveDelete("items/", "abc") works in "items/abc/"
			// and recurses into "items/abc/attachments/".
			var currentRoot = root + folder + "/";
			if (!store.DirectoryExists(currentRoot))
				return;

			var innerDirectoryNames = store.GetDirectoryNames(currentRoot);
			var filenames = store.GetFileNames(currentRoot);

			// Child folders are emptied first, because the store can't delete a folder that still
			// has contents.
			foreach (var item in innerDirectoryNames)
			{
				RecursiveDelete(currentRoot, item);
			}

			foreach (var item in filenames)
			{
				try
				{
					store.DeleteFile(currentRoot + item);
				}
				catch { }
			}

			// Deleted last, after its contents.
			try
			{
				store.DeleteDirectory(root + folder);
			}
			catch { }
		}

		/// <summary>
		/// Replaces a Dailymotion embed with thumbnail markup, registering the video's thumbnail
		/// image as an attachment to download once per item.
		/// </summary>
		private static string ReplaceDailymotion(Match match, Item item)
		{
			var link = match.Groups["link"];
			if (!link.Success)
				return match.Value;

			Attachment existingAttachment = null;

			// The thumbnail URL is built from the video id, so the same video embedded twice
			// reuses one attachment.
			var src = string.Format("http://www.dailymotion.com/thumbnail/video/{0}", match.Groups["id"].Value);
			lock (item)
			{
				for (var i = 0; i < item.Attachments.Count; i++)
				{
					var att = item.Attachments[i];
					if (StringComparer.OrdinalIgnoreCase.Compare(att.Link, src) == 0)
					{
						existingAttachment = att;
						break;
					}
				}
				if (existingAttachment == null)
				{
					existingAttachment = new Attachment
					{
						Link = src,
						Type = AttachmentType.Youtube,
						IsolatedStoragePath = Path.Combine(GetAttachmentsPath(item), "att" + item.Attachments.Count),
						State = AttachmentDownloadState.ToDownload,
						VideoId = match.Groups["id"].Value
					};
					item.Attachments.Add(existingAttachment);
				}
			}

			// The markup's tmpsrc points at the attachment's local path, not at the remote
			// thumbnail.
			return GenerateVideoUrl("dailymotion", match.Groups["id"].Value, existingAttachment.HtmlPath);
		}

		/// <summary>
		/// Rewrites a Vimeo embed into a self-closing vimeo element with thumb and id attributes,
		/// after finding or adding the matching attachment.
		/// </summary>
		private static string ReplaceVimeo(Match match, Item item)
		{
			var link = match.Groups["link"];
			if (!link.Success)
				return match.Value;

			Attachment existingAttachment = null;

			var src = link.Value;
			lock (item)
			{
				for (var i = 0; i < item.Attachments.Count; i++)
				{
					var att = item.Attachments[i];
					if (StringComparer.OrdinalIgnoreCase.Compare(att.Link, src) == 0)
					{
						existingAttachment = att;
						break;
					}
				}
				if (existingAttachment == null)
				{
					existingAttachment = new Attachment
					{
						Link = string.Format("http://www.dailymotion.com/thumbnail/video/{0}", match.Groups["id"].Value),
						Type = AttachmentType.Youtube,
						IsolatedStoragePath = Path.Combine(GetAttachmentsPath(item), "att" + item.Attachments.Count),
						State = AttachmentDownloadState.ToDownload,
						VideoId = match.Groups["id"].Value
					};
					item.Attachments.Add(existingAttachment);
				}
			}

			// The output has the form <vimeo  thumb="path" id="123" />, built from the
			// attachment's HtmlPath and the id group.
			var ret = new StringBuilder("<vimeo ");
			ret.Append(" thumb=\"");
			ret.Append(existingAttachment.HtmlPath + "\"");
			ret.Append(" id=\"" + match.Groups["id"].Value + '"');
			ret.Append(" />");
			return ret.ToString();
		}

		/// <summary>
		/// Replaces a YouTube object or iframe embed with thumbnail markup, adding the video's
		/// preview image as an attachment unless one with that URL exists.
		/// </summary>
		private static string ReplaceYoutube(Match match, Item item)
		{
			var link = match.Groups["link"];
			if (!link.Success)
				return match.Value;

			Attachment existingAttachment = null;

			// The thumbnail URL is built from the id group, so both embed styles of one video
			// share one attachment.
			var src = string.Format("http://img.youtube.com/vi/{0}/0.jpg", match.Groups["id"].Value);
			lock (item)
			{
				for (var i = 0; i < item.Attachments.Count; i++)
				{
					var att = item.Attachments[i];
					if (StringComparer.OrdinalIgnoreCase.Compare(att.Link, src) == 0)
					{
						existingAttachment = att;
						break;
					}
				}
				if (existingAttachment == null)
				{
					existingAttachment = new Attachment
					{
						Link = src,
						Type = AttachmentType.Youtube,
						IsolatedStoragePath = Path.Combine(GetAttachmentsPath(item), "att" + item.Attachments.Count),
						State = AttachmentDownloadState.ToDownload,
						VideoId = match.Groups["id"].Value
					};
					item.Attachments.Add(existingAttachment);
				}
			}

			// The id passed here ends up in the "link|/youtube/id" notification that the click
			// raises.
			return GenerateVideoUrl("youtube", match.Groups["id"].Value, existingAttachment.HtmlPath);
		}

		#endregion Internal parse
	}
}
