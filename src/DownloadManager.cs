/*
 * Keeps a news reader's local data current by refreshing configured RSS feeds and Twitter
 * timelines on timers and downloading post attachments in the background. `Start` hands over the
 * stores. It queues posts that still need parsing or downloads, then arms both timers. Each feed
 * tick merges new posts into their stores, saves them on a worker thread and queues their
 * attachments into the shared `downloadList`. A single `AttachmentDownloadLoop` drains that list
 * in priority order, newest post first. `StartTimer`, `StopTimer` and network changes swap the
 * shared `CancellationTokenSource` and arm or disarm the timers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net;
using EvsaVia.Model;
using System.Xml.Linq;
using NExtensions;
using System.IO;
using GalaSoft.MvvmLight.Messaging;
using EvsaVia.Messaging;
using EvsaVia.Composition;
using EvsaVia.Core;
using Microsoft.Phone.Reactive;
using NExtensions.ViewModel;
using System.Windows;

namespace EvsaVia
{
	/// <summary>
	/// Exported so it can be composed; every timer, loop and tweet callback here shares the same
	/// instance fields, so concurrent access is held together by the `downloadList` lock and the
	/// `isInLoop`, `IsRefreshingFeed` and `isRefreshingTweets` guards.
	/// </summary>
	[Export]
	public class DownloadManager : NotifyingObject
	{
		Queue<Tuple<Item, Attachment>> attachments = new Queue<Tuple<Item, Attachment>>();

		public Queue<Tuple<Item, Attachment>> Attachments
		{
			get { return attachments; }
			set
			{
				if (attachments != value)
				{
					attachments = value;
					this.RaisePropertyChanged(n => n.Attachments);
				}
			}
		}

		/// <summary>
		/// The loop sets this to the post and attachment it is about to download, once per
		/// attachment.
		/// </summary>
		public Tuple<Item, Attachment> CurrentDownloadingItem
		{
			get { return currentDownloadingItem; }
			set
			{
				if (currentDownloadingItem != value)
				{
					currentDownloadingItem = value;
					this.RaisePropertyChanged(n => n.CurrentDownloadingItem);
				}
			}
		}

		/// <summary>
		/// Set true on each pass of the download loop and false in the loop's `finally`, so it
		/// stays true while any queued post is being worked on.
		/// </summary>
		public bool IsDownloadingFiles
		{
			get { return isDownloadingFiles; }
			set
			{
				if (isDownloadingFiles != value)
				{
					isDownloadingFiles = value;
					this.RaisePropertyChanged(n => n.IsDownloadingFiles);
				}
			}
		}

		/// <summary>
		/// Also the re-entry guard for `LoadNewFeeds`: a timer tick that finds it true does
		/// nothing.
		/// </summary>
		public bool IsRefreshingFeed
		{
			get { return isRefreshingFeed; }
			set
			{
				if (isRefreshingFeed != value)
				{
					isRefreshingFeed = value;
					this.RaisePropertyChanged(n => n.IsRefreshingFeed);
				}
			}
		}

		/// <summary>
		/// Mirrors `downloadList.Count`; it is updated under the list's lock whenever posts are
		/// queued or removed.
		/// </summary>
		public int RemainingDownloads
		{
			get { return remainingDownloads; }
			set
			{
				if (remainingDownloads != value)
				{
					remainingDownloads = value;
					this.RaisePropertyChanged(n => n.RemainingDownloads);
				}
			}
		}

		public void ClearQueue()
		{
			downloadList.Clear();
		}

		/// <summary>
		/// Resetting every `LastCheck` to the year-one default forces a full refresh. `StartTimer`
		/// then computes a diff of about two thousand years, so the waiting time is negative and
		/// the timer fires at once. `LoadNewFeeds` no longer skips any store as recently checked.
		/// The tweet timer keeps its schedule until `StartTweetsTimer` runs again; the reset only
		/// makes that call fire immediately.
		/// </summary>
		public void Refresh()
		{
			if (rssStore == null)
				return;
			rssStore.LastCheck = default(DateTime);
			rssStore.RaiseLastCheckChanged();
			foreach (var store in rssStore.ItemStores)
			{
				store.LastCheck = default(DateTime);
			}
			if (tweetStore != null)
				tweetStore.LastCheck = default(DateTime);
			RefreshTimerState();
		}

		/// <summary>
		/// Read afresh by the download loop on each check, so replacing it in `StartTimer` affects
		/// a loop that is already running.
		/// </summary>
		CancellationTokenSource cancelSource = new CancellationTokenSource();
		/// <summary>
		/// Created disarmed (due time -1) and armed only by `StartTimer`.
		/// </summary>
		Timer checkTimer;

		Tuple<Item, Attachment> currentDownloadingItem;
		Tuple<HttpWebRequest, Attachment> downloadingAttachment;
		Tuple<Item, ItemSummary> downloadingItem;

		/// <summary>
		/// Posts still waiting to be parsed or to have attachments downloaded; the list itself is
		/// the lock object.
		/// </summary>
		List<ItemSummary> downloadList;
		bool isDownloadingFiles;
		/// <summary>
		/// Ensures at most one download loop is scheduled; cleared by `Stop` and by the loop's
		/// `finally`.
		/// </summary>
		bool isInLoop;
		bool isRefreshingFeed;
		bool isRefreshingTweets;

		RssStore rssStore;
		int remainingDownloads;
		Timer tweetsCheckTimer;
		TweetStore tweetStore;

		/// <summary>
		/// Both timers start disarmed. The tweet callback runs the user and tag loaders back to
		/// back, and because each is `async void` it returns at its first await. The tag load
		/// therefore starts before the user load has finished. Imports must be satisfied here
		/// because the loop reads `Prioritizer`.
		/// </summary>
		public DownloadManager()
		{
			NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
			checkTimer = new Timer(LoadNewFeeds, null, -1, -1);
			tweetsCheckTimer = new Timer(o =>
			{
				LoadNewTweets(o);
				LoadNewTweetsFromTag(o);
			}, null, -1, -1);
			downloadList = new List<ItemSummary>();
			IoC.SatisfyImports(this);
		}

		[Import]
		public Prioritizer Prioritizer { get; set; }

		/// <summary>
		/// Schedules the first tick for what remains of the interval since the last check. Example:
		/// with a 30‑minute interval and a last check 10 minutes ago, the diff is 10, so the timer
		/// waits 20 minutes and then fires every 30. A `LastCheck` in the future is clamped to
		/// zero, giving a full wait. An interval of `TimeSpan.MaxValue` disarms the feed timer. A
		/// new cancellation source is created so that a previous `StopTimer` does not cancel the
		/// restarted loop.
		/// </summary>
		public void StartTimer()
		{
			if (rssStore != null)
			{
				if (ApplicationViewModel.Instance.Settings.RefreshInterval < TimeSpan.MaxValue)
				{
					var diff = (DateTime.UtcNow - rssStore.LastCheck.ToUniversalTime());
					if (diff.TotalSeconds < 0)
						diff = TimeSpan.Zero;
					var waitingTime = ApplicationViewModel.Instance.Settings.RefreshInterval - diff;
					if (waitingTime.TotalSeconds < 0)
						checkTimer.Change(TimeSpan.Zero, ApplicationViewModel.Instance.Settings.RefreshInterval);
					else
						checkTimer.Change(waitingTime, ApplicationViewModel.Instance.Settings.RefreshInterval);
				}
				else
				{
					checkTimer.Change(-1, -1);
				}
				cancelSource = new CancellationTokenSource();
				StartLoop();
			}
		}

		public void StartTweets(TweetStore tweetStore)
		{
			this.tweetStore = tweetStore;
			StartTweetsTimer();
		}

		/// <summary>
		/// `tweetStore.LastCheck` is used as UTC directly, matching `DateTime.UtcNow` written by
		/// the tweet loaders; the same due-time arithmetic as `StartTimer` applies with
		/// `TwitterRefresh` as the period.
		/// </summary>
		public void StartTweetsTimer()
		{
			if (tweetStore != null)
			{
				var diff = (DateTime.UtcNow - tweetStore.LastCheck);
				if (diff.TotalSeconds < 0)
					diff = TimeSpan.Zero;
				var waitingTime = Configuration.Instance.TwitterRefresh - diff;
				if (waitingTime.TotalSeconds < 0)
					tweetsCheckTimer.Change(TimeSpan.Zero, Configuration.Instance.TwitterRefresh);
				else
					tweetsCheckTimer.Change(waitingTime, Configuration.Instance.TwitterRefresh);
			}
		}

		/// <summary>
		/// Disarms both timers and cancels the current source; the download loop exits at its next
		/// cancellation check and leaves its current post queued.
		/// </summary>
		public void StopTimer()
		{
			checkTimer.Change(-1, -1);
			tweetsCheckTimer.Change(-1, -1);
			if (cancelSource != null)
				cancelSource.Cancel();
		}

		/// <summary>
		/// The query is lazy and reads `downloadList` through `Contains`. `ToArray` runs it before
		/// `EnqueueAttachmentDownloads` adds to that same list, so the list is never modified while
		/// being enumerated. Posts already queued are skipped; posts with pending downloads or not
		/// yet parsed are queued.
		/// </summary>
		internal void Start(RssStore rssStore, TweetStore tweetStore = null)
		{
			this.rssStore = rssStore;
			var allNonDownloadedItems =
				from item in
					rssStore
						.ItemStores
						.SelectMany(store => store.Items, (store, i) => new { store, i })
						.Where(a => a.i.RemainingDownloads > 0 || (!a.i.Parsed))
						.Where(a => !downloadList.Contains(a.i))
				select item.i;
			EnqueueAttachmentDownloads(allNonDownloadedItems.ToArray());

			StartTimer();
			if (tweetStore != null)
				StartTweets(tweetStore);
		}

		/// <summary>
		/// Unlike `StopTimer`, it also clears `isInLoop`, so a later `StartLoop` may schedule a new
		/// loop even before the running one reaches its `finally`.
		/// </summary>
		internal void Stop()
		{
			isInLoop = false;
			if (cancelSource != null)
				cancelSource.Cancel();
			checkTimer.Change(-1, -1);
			tweetsCheckTimer.Change(-1, -1);
		}

		/// <summary>
		/// Repeatedly picks one queued post, reads and if needed parses it, and downloads its
		/// pending attachments one at a time. The post is removed when done. Selection order is as
		/// follows. If `Prioritizer.RssName` names an existing store, the newest queued post of
		/// that store is taken, or the newest overall if it has none. Otherwise, if
		/// `Prioritizer.Category` matches a queued post case-insensitively, the newest such post is
		/// taken. Otherwise the newest post overall is taken. Example: with A from feed X at 10:00
		/// and B from feed Y at 11:00 and `RssName` X, A goes first.
		/// </summary>
		private async void AttachmentDownloadLoop()
		{
			try
			{
				try
				{
					downloadingItem = null;
					while (!cancelSource.IsCancellationRequested && rssStore != null && downloadList.Count > 0)
					{
						IsDownloadingFiles = true;
						ItemSummary priorityItem = null;
						lock (downloadList)
						{
							if (!string.IsNullOrEmpty(Prioritizer.RssName) &&
								ApplicationViewModel.Instance.RssStore.ItemStores.Any(a => a.Name == Prioritizer.RssName))
							{
								var store = ApplicationViewModel.Instance.RssStore.ItemStores.First(a => a.Name == Prioritizer.RssName);
								if (store != null &&
									store.Items.Any(a => downloadList.Contains(a)))
									priorityItem =
										downloadList.OrderByDescending(a => a.PubDate).First(a => store.Items.Contains(a));
								else
									priorityItem = downloadList.OrderByDescending(a => a.PubDate).First();
							}
							else if (!string.IsNullOrEmpty(Prioritizer.Category) &&
								downloadList.Any(a => a.Categories != null && a.Categories.Contains(Prioritizer.Category, StringComparer.OrdinalIgnoreCase)))
							{
								priorityItem =
									downloadList.OrderByDescending(a => a.PubDate)
											.First(
												a =>
												a.Categories != null &&
												a.Categories.Contains(Prioritizer.Category, StringComparer.OrdinalIgnoreCase));
							}
							else
							{
								priorityItem =
									downloadList.OrderByDescending(a => a.PubDate).First();
							}
						}

						// Item1 is the full post read for the summary in Item2; attachments come
						// from Item1, while `Parsed` and `RemainingDownloads` live on Item2.
						downloadingItem = Tuple.Create(await FeedManager.ReadItemAsync(priorityItem),
							priorityItem);

						if (!downloadingItem.Item2.Parsed)
							FeedManager.ParseOffline(downloadingItem.Item1, downloadingItem.Item2, rssStore);

						Attachment firstAttachment = downloadingItem.Item1.Attachments.FirstOrDefault(a => a.State == AttachmentDownloadState.ToDownload);
						while (firstAttachment != null && cancelSource != null && !cancelSource.IsCancellationRequested)
						{
							CurrentDownloadingItem = Tuple.Create(downloadingItem.Item1, firstAttachment);
							// StartTimer may replace the source during the download; an attachment
							// cancelled by the old one stays to download and is tried again unless
							// the current source is cancelled too.
							var attachmentCancelSource = cancelSource;
							Exception e =
								await
								AttachmentDownloader.DownloadAttachmentAsync(downloadingItem.Item2, downloadingItem.Item1,
																			 firstAttachment,
																			 attachmentCancelSource.Token);
							if (e != null)
							{
								if (!attachmentCancelSource.IsCancellationRequested)
								{
									firstAttachment.State = AttachmentDownloadState.Error;
									rssStore.IsDirty = true;
								}
								else if (cancelSource.IsCancellationRequested)
									return;
							}
							else
							{
								firstAttachment.State = AttachmentDownloadState.Downloaded;
							}
							// Recounted after every attachment. Example: three attachments with
							// one downloaded and one failed leaves 1.
							priorityItem.RemainingDownloads =
								downloadingItem.Item1.Attachments.Where(a => a.State == AttachmentDownloadState.ToDownload).Count();
							rssStore.IsDirty = true;
							downloadingAttachment = null;

							// On cancellation the method returns without removing the post from
							// `downloadList`, so a later loop resumes its remaining attachments.
							if (cancelSource != null && !cancelSource.IsCancellationRequested)
							{
								try
								{
									firstAttachment = downloadingItem.Item1.Attachments.FirstOrDefault(a => a.State == AttachmentDownloadState.ToDownload);
								}
								catch (Exception) // Silverlight enumeration super safe bug
								{
									firstAttachment = null;
								}
							}
							else
								return;
						}

						// A cancelled post stays queued; otherwise it is removed even if some
						// attachments ended in `Error`.
						lock (downloadList)
						{
							if (cancelSource != null && !cancelSource.IsCancellationRequested)
								downloadList.Remove(priorityItem);
							RemainingDownloads = downloadList.Count;
						}
						downloadingItem = null;
						rssStore.IsDirty = true;
					}
				}
				catch (Exception ex)
				{
					ApplicationViewModel.Instance.Stats.ErrorTriggered(ex.ToString());
				}
			}
			finally
			{
				downloadingItem = null;
				IsDownloadingFiles = false;
				isInLoop = false;
			}
		}

		/// <summary>
		/// Does no duplicate check; callers filter out posts already queued or finished.
		/// `StartLoop` is called outside the lock.
		/// </summary>
		private void EnqueueAttachmentDownloads(IEnumerable<ItemSummary> newDownloads)
		{
			lock (downloadList)
			{
				foreach (var item in newDownloads)
				{
					downloadList.Add(item);
				}
				RemainingDownloads = downloadList.Count;
			}
			StartLoop();
		}

		private void EnqueueAttachmentDownloads(ItemSummary item)
		{
			lock (downloadList)
			{
				downloadList.Add(item);
				RemainingDownloads = downloadList.Count;
			}
			StartLoop();
		}

		/// <summary>
		/// Feed timer callback. For each configured feed not checked within the refresh interval,
		/// it fetches the feed, tags the posts with the feed name, and creates the store if
		/// missing. It then merges and ages out posts, notifies listeners, saves and queues the new
		/// posts off-thread, and stamps the store. Afterwards it drops stores no longer configured,
		/// purges saved posts not kept, and stamps the whole `RssStore`.
		/// </summary>
		private async void LoadNewFeeds(object state)
		{
			// Only the tick that started the refresh ends it; a skipped tick leaves it running.
			var refreshing = false;
			try
			{
				if (!IsRefreshingFeed && Configuration.Instance.RssFeeds != null)
				{
					if (ApplicationViewModel.Instance.IsOnline)
					{
						IsRefreshingFeed = refreshing = true;
						foreach (var rssFeed in Configuration.Instance.RssFeeds)
						{
							var store = rssStore.ItemStores.FirstOrDefault(a => a.Name == rssFeed.Name);
							if (store != null && store.LastCheck > DateTime.Now.Subtract(ApplicationViewModel.Instance.
																  Settings.RefreshInterval))
								//No need to fetch the feed twice within the refresh interval
								continue;

							var newFeeds = await FeedManager.LoadFeedFromUriAsync(rssFeed.FeedUri);
							if (newFeeds != null)
							{
								newFeeds.Foreach(a => a.Item2.RssFeedName = rssFeed.Name);

								if (store == null)
								{
									store = new ItemStore()
									{
										Name = rssFeed.Name
									};
									// Inserts the new store after every store whose configured
									// feed ranks lower. Example: feeds A, B and C have ranks 1, 2
									// and 3, and only A and C have stores. Adding B counts one
									// lower-ranked store, so B is inserted at index 1, between A
									// and C.
									var index =
										(from feed in Configuration.Instance.RssFeeds
										 join iStore in rssStore.ItemStores
											 on feed.Name equals iStore.Name
										 where feed.Rank < rssFeed.Rank
										 select feed).Count();

									rssStore.ItemStores.Insert(index, store);
								}

								var newRssItems = FeedManager.GetNewFeeds(newFeeds, store);
								var actualItems = newRssItems.Select(a => a.Item2).ToArray();


								var maxAge = GetMaxAge();

								store.Items.LockCollectionChanged();
								try
								{
									// Old and new posts are sorted newest first, and `TakeWhile`
									// stops at the first post older than the cutoff. That post and
									// everything after it are dropped.
									var newItems = (from a in store.Items.Concat(actualItems).OrderByDescending(a => a.PubDate)
													    .TakeWhile(a => a.PubDate >= maxAge)
													select a).ToArray();

									store.Items.Clear();
									store.Items.AddRange(newItems);
									Messenger.Default.Send(new ItemsRefreshedNotification()
									{
										NewItems = actualItems
									});
								}
								finally
								{
									// The unlock is posted to the UI dispatcher instead of running
									// here, unlike `RemoveOldItems`, which unlocks directly.
									new Action(store.Items.UnlockCollectionChanged).BeginInvokeOnUIDispatcher();
								}

								// Saving runs on a worker thread; XElement is cleared only after
								// the item is saved, releasing the parsed XML kept for that save. The
								// downloads are queued once the posts are saved, so the download loop
								// reads the saved posts instead of racing their first save.
								new Action(() =>
								{
									foreach (var t in newRssItems)
									{
										FeedManager.SaveItem(t.Item1);
										t.Item2.XElement = null;
										rssStore.IsDirty = true;
									}
									EnqueueAttachmentDownloads(newRssItems.Select(a => a.Item2).Where(a => !a.Parsed || a.RemainingDownloads > 0));
								}).QueueUserWorkItem();

								// Set with local time to match the `DateTime.Now` comparison in
								// the skip test above.
								store.LastCheck = DateTime.Now;
							}
						}
						// `ToArray` collects the stores before any are removed, so the store
						// collection is not changed while it is being enumerated.
						var storesToDelete =
							(from store in ApplicationViewModel.Instance.RssStore.ItemStores
							 where
								 !Configuration.Instance.RssFeeds.Select(feed => feed.Name).Contains(store.Name)
							 select store).ToArray();

						foreach (var storeToDelete in storesToDelete)
						{
							ApplicationViewModel.Instance.RssStore.ItemStores.Remove(storeToDelete);
						}

						// The ids are taken now, on this thread; the worker then deletes every
						// saved post whose id is not among them.
						new Action<Guid[]>(FeedManager.DeletePostsButIds).QueueUserWorkItem(
							ApplicationViewModel.Instance.RssStore.ItemStores.SelectMany(a => a.Items).Select(a => a.Id).ToArray());

						ApplicationViewModel.Instance.RssStore.LastCheck = DateTime.Now;
						ApplicationViewModel.Instance.RssStore.RaiseLastCheckChanged();
						Messenger.Default.Send(new ItemsRefreshedNotification());
					}
				}
			}
			finally
			{
				if (refreshing)
					IsRefreshingFeed = false;
			}
		}

		/// <summary>
		/// Fetches tweets newer than the highest id seen in the last 24 hours and merges them into
		/// the user's collection. `isRefreshingTweets` is set before the await so that overlapping
		/// ticks skip the fetch.
		/// </summary>
		private async void LoadNewTweets(object o)
		{
			if (!string.IsNullOrEmpty(Configuration.Instance.TwitterUserName))
			{
				if (ApplicationViewModel.Instance.IsOnline)
				{
					TweetCollection collection = null;
					if (!isRefreshingTweets)
					{
						isRefreshingTweets = true;

						if (!tweetStore.TweetCollections.Select(a => a.Name).Contains(Configuration.Instance.TwitterUserName))
						{
							tweetStore.TweetCollections.Add(new TweetCollection()
							{
								Name = Configuration.Instance.TwitterUserName
							});
						}
						collection =
							tweetStore.TweetCollections.First(a => a.Name == Configuration.Instance.TwitterUserName);

						var lastTweetId = string.Empty;
						if (collection.Tweets.Count > 0)
							lastTweetId =
								collection.Tweets.Where(a => (DateTime.UtcNow - a.PublicationDate.ToUniversalTime()) < TimeSpan.FromHours(24)).Max(a => a.Id);

						var newTweets = await
								TweetsManager.GetTweetsAsync(
									Configuration.Instance.TwitterUserName, lastTweetId);

						try
						{
							Tweet[] tweetsToAdd = null;
							// A fetched tweet replaces a stored one with the same id and inherits
							// its read flag. The union is then cut to the last 24 hours, newest
							// first.
							if (newTweets.Any() && collection != null && collection.Tweets.Any())
							{
								foreach (var item in newTweets)
								{
									var previousElement =
										collection.Tweets.FirstOrDefault(a => a.Id == item.Id);
									item.IsRead = previousElement != null && previousElement.IsRead;
									if (previousElement != null)
										collection.Tweets.Remove(previousElement);
								}
							}

							tweetsToAdd =
								newTweets.Concat(collection.Tweets).Where(
									a => (DateTime.UtcNow - a.PublicationDate.ToUniversalTime()) < TimeSpan.FromHours(24)).OrderByDescending(
										a => a.PublicationDate)
										.ToArray();

							// The collection is cleared here but refilled on the dispatcher, so it
							// is briefly empty; the notification is only sent when something
							// remains.
							collection.Tweets.Clear();
							Scheduler.Dispatcher.Schedule(() =>
							{
								collection.Tweets.AddRange(tweetsToAdd);
								if (tweetsToAdd.Length > 0)
									Messenger.Default.Send(new TweetsRefreshedNotification()
														   	{
																NewItems = tweetsToAdd
														   	});
							});

							tweetStore.LastCheck = DateTime.UtcNow;

						}
						finally
						{
							isRefreshingTweets = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same merge as `LoadNewTweets` for each tag in `TwitterTags`. Each collection's
		/// `IsRefreshing` flag skips a tag still being fetched. Results are added directly, without
		/// dispatching or a notification.
		/// </summary>
		private async void LoadNewTweetsFromTag(object o)
		{
			if (!string.IsNullOrEmpty(Configuration.Instance.TwitterTag))
			{
				if (ApplicationViewModel.Instance.IsOnline)
				{
					TweetCollection collection = null;
					var tagsToLoad = Configuration.Instance.TwitterTags;
					foreach (var tagToLoad in tagsToLoad)
					{
						if (!tweetStore.TweetCollections.Select(a => a.Name).Contains(tagToLoad))
						{
							tweetStore.TweetCollections.Add(new TweetCollection()
							{
								Name = tagToLoad
							});
						}
					}

					foreach (var hashtag in tagsToLoad)
					{
						collection =
							tweetStore.TweetCollections.First(a => a.Name == hashtag);

						var lastTweetId = string.Empty;
						if (collection.Tweets.Count > 0)
							lastTweetId =
								collection.Tweets.Where(a => (DateTime.UtcNow - a.PublicationDate.ToUniversalTime()) < TimeSpan.FromHours(24)).Max(a => a.Id);

						if (collection.IsRefreshing)
							continue;
						collection.IsRefreshing = true;
						var newTweets = await
								TweetsManager.GetTweetsFromTagAsync(
									hashtag, lastTweetId);
						try
						{
							if (newTweets.Any() && collection != null && collection.Tweets.Any())
							{
								foreach (var item in newTweets)
								{
									var previousElement =
										collection.Tweets.FirstOrDefault(a => a.Id == item.Id);
									item.IsRead = previousElement != null && previousElement.IsRead;
									if (previousElement != null)
										collection.Tweets.Remove(previousElement);
								}
							}

							var tweetsToAdd =
								newTweets.Concat(collection.Tweets).Where(
									a => (DateTime.UtcNow - a.PublicationDate.ToUniversalTime()) < TimeSpan.FromHours(24)).OrderByDescending(
										a => a.PublicationDate)
										.ToArray();

							collection.Tweets.Clear();
							collection.Tweets.AddRange(tweetsToAdd);

							tweetStore.LastCheck = DateTime.UtcNow;
						}
						finally
						{
							collection.IsRefreshing = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Any address change re-evaluates connectivity, starting or stopping the timers and the
		/// download loop.
		/// </summary>
		private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
		{
			RefreshTimerState();
		}

		private void RefreshTimerState()
		{
			if (ApplicationViewModel.Instance.IsOnline)
				StartTimer();
			else
				StopTimer();
		}

		/// <summary>
		/// Schedules the loop on the thread pool with no delay, only when online and when no loop
		/// is flagged as running.
		/// </summary>
		private void StartLoop()
		{
			if (ApplicationViewModel.Instance.IsOnline)
				if (!isInLoop)
				{
					isInLoop = true;
					Scheduler.ThreadPool.Schedule(AttachmentDownloadLoop, TimeSpan.Zero);
				}
		}

		/// <summary>
		/// Applies the same age cutoff as `LoadNewFeeds` to every store, then purges saved posts
		/// that are no longer in any store.
		/// </summary>
		internal void RemoveOldItems()
		{
			if (rssStore == null)
				return;
			var maxAge = GetMaxAge();

			foreach (var store in rssStore.ItemStores)
			{
				store.Items.LockCollectionChanged();
				try
				{
					var sortedItems = store.Items.OrderByDescending(a => a.PubDate);
					var newItems = (from a in sortedItems
									 .TakeWhile(a => a.PubDate >= maxAge)
									select a).ToArray();
					store.Items.Clear();
					store.Items.AddRange(newItems);
				}
				finally
				{
					store.Items.UnlockCollectionChanged();
				}
			}
			new Action<Guid[]>(FeedManager.DeletePostsButIds).QueueUserWorkItem(
				rssStore.ItemStores.SelectMany(a => a.Items).Select(a => a.Id).ToArray());
		}

		/// <summary>
		/// Returns the oldest `PubDate` to keep, in UTC. `Always` gives `DateTime.MinValue`, so
		/// nothing is dropped. `Month1` steps back one calendar month rather than a fixed number of
		/// days. A `KeepDuration` value not listed leaves the cutoff at now, so only posts dated
		/// now or later survive.
		/// </summary>
		private static DateTime GetMaxAge()
		{
			var maxAge = DateTime.Now.ToUniversalTime();
			switch (ApplicationViewModel.Instance.Settings.KeepDuration)
			{
				case KeepDuration.Always:
					maxAge = DateTime.MinValue;
					break;
				case KeepDuration.Days3:
					maxAge = maxAge.AddDays(-3);
					break;
				case KeepDuration.Days7:
					maxAge = maxAge.AddDays(-7);
					break;
				case KeepDuration.Weeks2:
					maxAge = maxAge.AddDays(-14);
					break;
				case KeepDuration.Month1:
					maxAge = maxAge.AddMonths(-1);
					break;
			}
			return maxAge;
		}
	}
}
