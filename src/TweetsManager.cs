/*
 * Fetches tweets from Twitter's user-timeline XML and Atom search feeds, turns them into Tweet
 * objects, and keeps a TweetStore in the application's isolated storage using protobuf-net. Each
 * fetch comes in two forms: an async void one that reports through success and error callbacks,
 * and a Task-returning one that lets exceptions reach the awaiting caller. Both forms build the
 * URI from a user name or an escaped tag, add since_id when a last id is given, download the text
 * and then parse it. Reads fall back to an empty TweetStore when no file exists, and saves rewrite
 * the file under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using EvsaVia.Model;
using NExtensions;
using ProtoBuf.Meta;
using DownloadStringCompletedEventArgs = NExtensions.Net.DownloadStringCompletedEventArgs;
using WebClientEx = NExtensions.Net.WebClientEx;
using System.Threading.Tasks;
using System.IO;

namespace EvsaVia
{
	public static class TweetsManager
	{
		const string tweetStoreName = "tweetstore";

		/// <summary>
		/// One storage handle, obtained at type initialisation, is shared by every read, save and
		/// delete below.
		/// </summary>
		static IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

		const string twitterBaseUri = "http://api.twitter.com/1/statuses/user_timeline.xml?screen_name={0}&trim_user=t";

		const string twitterPagedBaseUri = "http://api.twitter.com/1/statuses/user_timeline.xml?screen_name={0}&since_id={1}&trim_user=t";

		const string twitterPagedSearchUri = "http://search.twitter.com/search.atom?q={0}&since_id={1}";

		/// <summary>
		/// The first search page is capped at 20 results; the paged form carries no rpp, so the
		/// server's default applies.
		/// </summary>
		const string twitterSearchUri = "http://search.twitter.com/search.atom?q={0}&rpp=20";

		public static void DeleteTweetStore()
		{
			if (store.FileExists(tweetStoreName)) {
				store.DeleteFile(tweetStoreName);
			}
		}

		/// <summary>
		/// The caller cannot await this method. Download and parse failures go to errorCallback,
		/// and so do exceptions thrown by callback itself because it runs inside the try. A
		/// cancelled download calls neither callback, and with a null callback nothing is parsed.
		/// </summary>
		public static async void GetTweets(string userName, string lastId, Action<IEnumerable<Tweet>> callback, Action<Exception> errorCallback)
		{
			var webClient = new WebClientEx();

			string twitterUri = string.IsNullOrEmpty(lastId) ? string.Format(twitterBaseUri, userName) : string.Format(twitterPagedBaseUri, userName, lastId);

			DownloadStringCompletedEventArgs e = await  webClient.DownloadStringAsync(new Uri(twitterUri, UriKind.Absolute));

			if (e.Error != null) {
				if (errorCallback != null) {
					errorCallback(e.Error);
				}
			} else if (!e.Cancelled && callback != null) {
				try {
					// ToArray forces the lazy parser to run here, so malformed XML is caught by
					// this try rather than surfacing later while the callback enumerates.
					Tweet[] tweets = ParseTweets(e.Result).ToArray();
					callback(tweets);
				} catch (Exception ex) {
					if (errorCallback != null) {
						errorCallback(ex);
					}
				}
			}
		}

		/// <summary>
		/// Failures surface as exceptions from the returned task. Parsing runs on a worker thread,
		/// and ToArray completes it there.
		/// </summary>
		public static async Task<IEnumerable<Tweet>> GetTweetsAsync(string userName, string lastId)
		{
			var webClient = new WebClient();

			string twitterUri = string.IsNullOrEmpty(lastId) ? string.Format(twitterBaseUri, userName) : string.Format(twitterPagedBaseUri, userName, lastId);

			var responseString = await webClient.DownloadStringTaskAsync(new Uri(twitterUri, UriKind.Absolute));
			return await TaskEx.Run(() => ParseTweets(responseString).ToArray());
		}

		public static async Task<IEnumerable<Tweet>> GetTweetsFromTagAsync(string tag, string lastId)
		{
			var webClient = new WebClient();

			// Escaping keeps reserved characters out of the query string; for example "#wp7"
			// becomes "%23wp7".
			tag = Uri.EscapeDataString(tag);

			string twitterUri = string.IsNullOrEmpty(lastId) ? string.Format(twitterSearchUri, tag) : string.Format(twitterPagedSearchUri, tag, lastId);

			var responseString = await webClient.DownloadStringTaskAsync(new Uri(twitterUri, UriKind.Absolute));

			return await TaskEx.Run(() => ParseAtomTweets(responseString, true).ToArray());
		}

		public static async void GetTweetsFromTag(string tag, string lastId, Action<IEnumerable<Tweet>> callback, Action<Exception> errorCallback)
		{
			var webClient = new WebClientEx();

			tag = Uri.EscapeDataString(tag);
			
			string twitterUri = string.IsNullOrEmpty(lastId) ? string.Format(twitterSearchUri, tag) : string.Format(twitterPagedSearchUri, tag, lastId);

			DownloadStringCompletedEventArgs e = await  webClient.DownloadStringAsync(new Uri(twitterUri, UriKind.Absolute));

			if (e.Error != null) {
				if (errorCallback != null) {
					errorCallback(e.Error);
				}
			} else if (!e.Cancelled && callback != null) {
				try {
					Tweet[] tweets = ParseAtomTweets(e.Result, true).ToArray();
					callback(tweets);
				} catch (Exception ex) {
					if (errorCallback != null) {
						errorCallback(ex);
					}
				}
			}
		}

		/// <summary>
		/// A null callback means nothing is read. The callback runs while the file is still open. A
		/// missing file yields a fresh empty store, and a deserialisation failure yields (null,
		/// exception).
		/// </summary>
		public static void ReadTweetStore(Action<TweetStore, Exception> callback)
		{
			if (callback == null) {
				return;
			}

			if (store.FileExists(tweetStoreName)) {
				using (IsolatedStorageFileStream file = store.OpenFile(tweetStoreName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					TweetStore tweetStore;
					try {
						TypeModel ser = TypeModel.Create();
						tweetStore = (TweetStore) ser.Deserialize(file, null, typeof (TweetStore));
					} catch (Exception ex) {
						callback(null, ex);
						return;
					}
					callback(tweetStore, null);
				}
			} else {
				callback(new TweetStore(), null);
			}
		}

		/// <summary>
		/// Contains no await, so it completes synchronously. Unlike ReadTweetStore, it discards
		/// deserialisation errors and returns an empty store instead.
		/// </summary>
		public static async Task<TweetStore> ReadTweetStoreAsync()
		{
			if (store.FileExists(tweetStoreName)) {
				using (IsolatedStorageFileStream file = store.OpenFile(tweetStoreName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					try {
						TypeModel ser = TypeModel.Create();
						return (TweetStore) ser.Deserialize(file, null, typeof (TweetStore));
					} catch (Exception) {
						return new TweetStore();
					}
				}
			}
			return new TweetStore();
		}

		/// <summary>
		/// Only SaveTweetStore takes this lock, so concurrent saves are serialised but reads are
		/// not.
		/// </summary>
		internal static object lockStore = new object();

		public static void SaveTweetStore(TweetStore tweetStore)
		{
			lock (lockStore) {
				// Deleting first and then opening with Create means bytes from a longer previous
				// store cannot remain after the new data.
				if (store.FileExists(tweetStoreName)) {
					store.DeleteFile(tweetStoreName);
				}
				using (IsolatedStorageFileStream file = store.OpenFile(tweetStoreName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite)) {
					TypeModel ser = TypeModel.Create();
					ser.Serialize(file, tweetStore);
					file.SetLength(file.Length);
				}
			}
		}

		/// <summary>
		/// This is a lazy iterator, so nothing is parsed until the result is enumerated. A
		/// malformed document throws at that point.
		/// </summary>
		static IEnumerable<Tweet> ParseAtomTweets(string stringResult, bool parseUser = false)
		{
			string atomNamespace = "http://www.w3.org/2005/Atom";
			XDocument x = XDocument.Parse(stringResult);
			foreach (var element in x.Descendants(XName.Get("entry", atomNamespace))) {
				var tweet = new Tweet();

				tweet.Id = (string) element.Element(XName.Get("id", atomNamespace));

				if (parseUser) {
					string userName = (string) element.Element(XName.Get("author", atomNamespace)).Element(XName.Get("name", atomNamespace));
					// Keeps the text before the first space; for "bob (Bob Smith)" this gives
					// "bob". A name containing no space makes IndexOf return -1, and Substring
					// then throws.
					tweet.Author = userName.Substring(0, userName.IndexOf(' '));
					var imageHref = element.Elements(XName.Get("link", atomNamespace)).FirstOrDefault(a => a.Attribute("type").Value.StartsWith("image/", StringComparison.OrdinalIgnoreCase));
					Uri image;
					if (imageHref != null && Uri.TryCreate((string) imageHref.Attribute("href"), UriKind.Absolute, out image)) {
						tweet.Image = image;
					}
				}

				var publicationDate = element.Element(XName.Get("published", atomNamespace));
				if (publicationDate != null) {
					// Without AdjustToUniversal, Parse returns the value as local time. The
					// timeline parser below converts its result to UTC instead.
					tweet.PublicationDate = DateTime.Parse(publicationDate.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
				}

				tweet.Message = (string) element.Element(XName.Get("title", atomNamespace));

				yield return tweet;
			}
		}

		static IEnumerable<Tweet> ParseTweets(string stringResult, bool parseUser = false)
		{
			XDocument x = XDocument.Parse(stringResult);

			// Matches status elements at any depth and without a namespace, which suits the
			// timeline XML but not the Atom feed.
			foreach (var element in x.Descendants("status")) {
				var tweet = new Tweet();
				tweet.Id = (string) element.Element("id");
				if (parseUser) {
					var userElement = element.Element("user");
					tweet.Author = (string) userElement.Element("name");
					Uri profileImageUrl;
					if (Uri.TryCreate((string) userElement.Element("profile_image_url"), UriKind.Absolute, out profileImageUrl)) {
						tweet.Image = profileImageUrl;
					}
				}
				var publicationDateElement = element.Element("created_at");
				if (publicationDateElement != null) {
					// The exact format expects day name, month name, day, time, numeric offset and
					// then year. Any deviation throws a FormatException, and the parsed value is
					// normalised to UTC.
					tweet.PublicationDate = DateTime.ParseExact(publicationDateElement.Value, "ddd MMM dd HH:mm:ss zzz yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
				}
				tweet.Message = (string) element.Element("text");

				yield return tweet;
			}
		}
	}
}
