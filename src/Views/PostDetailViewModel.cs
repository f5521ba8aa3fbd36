/*
 * Backs a post detail page that shows one post at a time out of a list filtered by category, feed
 * or action ("notread", "favorites" or anything else for all posts). Load stores the filter in
 * page state, then reads Items, finds the requested post and calls LoadSelectedIndex, which sets
 * the summary, awaits the full item from FeedManager, and then updates the index and the parsed
 * content. Most properties go through LoadState/SaveState, and the Items getter both rebuilds the
 * list and rewrites Title and ItemIds. After selection changes, commands are re-queried through
 * CommandManager.InvalidateRequerySuggested so Previous, Next and ShowComment stay in step. Taps
 * in the rendered post arrive as "kind|payload" strings and lead to an image menu, a video page or
 * the external browser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using EvsaVia.Messaging;
using EvsaVia.Model;
using NExtensions;
using NExtensions.Collections.ObjectModel;
using NExtensions.Controls.FlowDocument;
using NExtensions.Input;
using NExtensions.Phone;
using NExtensions.Phone.Controls;
using NExtensions.ViewModel;

namespace EvsaVia.Views
{
    public class PostDetailViewModel : PhoneViewModel
    {
        /// <summary>
        /// Matches one img tag and captures its src value in double or single quotes, taking other
        /// characters except '/' and '&gt;' one at a time; for &lt;img class="x" src='a.png'/&gt;
        /// the src group is "a.png".
        /// </summary>
        private static readonly Regex imageRegex = new Regex(@"<img\s(src=""(?<src>[^""]*)""|src='(?<src>[^']*)'|[^/>])+/?>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        /// <summary>
        /// Same shape as imageRegex for an a tag, capturing the href value that ImageClick offers
        /// as a browse target.
        /// </summary>
        private static readonly Regex linkRegex = new Regex(@"<a\s(href=""(?<href>[^""]*)""|href='(?<href>[^']*)'|[^/>])+/?>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);

        /// <summary>
        /// Link paths starting with one of these prefixes open the in-app video page instead of the
        /// browser; BrowserClick compares them with StartsWith.
        /// </summary>
        private static readonly string[] videopaths = new[] {"/dailymotion", "/youtube"};

        private string title = Resx.Instance.Title_AllPosts;
        /// <summary>
        /// While true, Content reads as empty; LoadSelectedIndex sets it only around one change
        /// notification so the view blanks the old post first.
        /// </summary>
        private bool contentChanging;
        private ITransition currentTransition;

        /// <summary>
        /// 1 after DoNext, -1 after DoPrevious, 0 until either runs; it changes even when the move
        /// itself is refused at a list end.
        /// </summary>
        private int navigateDirection = 0;

        /// <summary>
        /// Kept in a field for the view model's lifetime; it reaches the view model only through a
        /// weak reference.
        /// </summary>
        private WeakReadItemForwarder readItemForwarder;

        public PostDetailViewModel()
        {
            // Enabled only past the first post.
            this.Previous = new Command(delegate { this.DoPrevious(); }, delegate { return this.SelectedIndex > 0; });

            // Enabled only when a following post exists; with 5 items, index 4 disables it.
            // Evaluating this runs the full Items getter, query included.
            this.Next = new Command(delegate { this.DoNext(); },
                                    delegate { return this.Items != null && this.SelectedIndex < this.Items.Length - 1; });

            // Publishing requires the application to be online.
            this.Publish = new Command(delegate { this.DoPublish(); }, delegate { return ApplicationViewModel.Instance.IsOnline; });

            this.SwitchIsFavorite = new Command(delegate { this.DoSwitchIsFavorite(); });

            this.ShowImage = new Command<Image>(delegate(Image img) { this.DoShowImage(img); });

            this.SaveImage = new Command<Image>(delegate(Image img) { this.DoSaveImage(img); });

            this.PlayVideo = new Command<Attachment>(delegate(Attachment att) { this.DoPlayVideo(att); });

            this.SwitchItemRead = new Command(
                delegate
                    {
                        // Toggles read state on the summary, refreshes the unread count shown in
                        // the title, and flags the store as changed.
                        if (this.SelectedItemSummary != null)
                        {
                            this.SelectedItemSummary.IsRead = !this.SelectedItemSummary.IsRead;
                            this.RefreshUnread();

                            ApplicationViewModel.Instance.RssStore.IsDirty = true;
                        }
                    });

            this.readItemForwarder = new WeakReadItemForwarder(this);

            // Enabled only once the full item is loaded and it has a comment feed.
            this.ShowComment = new Command(delegate { this.DoShowComment(); },
                                         delegate { return (this.SelectedItem != null && this.SelectedItem.CommentApiRss != null); });
        }

        public string Content
        {
            // Prefers the offline full content and falls back to the offline description; empty
            // while content is switching or nothing is loaded.
            get
            {
                if (this.contentChanging)
                    return String.Empty;

                if (this.SelectedItem == null)
                    return String.Empty;

                return this.SelectedItem.OfflineContent ?? this.SelectedItem.OfflineDescription;
            }
        }

        public Uri HtmlSourceUri
        {
            get
            {
                // Null until an Id is stored; otherwise the loaded item's Id wins over the stored
                // Id, and backslashes become slashes so the path forms a relative Uri, e.g.
                // "a\b.html" becomes "a/b.html".
                if (String.IsNullOrEmpty(this.Id))
                    return null;

                return
                    new Uri(
                        FeedManager.GetHtmlPath(this.SelectedItem == null ? this.Id : this.SelectedItem.Id.ToString()).Replace(
                            '\\', '/'), UriKind.Relative);
            }
        }

        public String Id
        {
            // Stored in page state; change notification fires only when the value differs.
            get { return LoadState(() => Id); }

            set
            {
                if (Id != value)
                {
                    SaveState(() => Id, value);

                    RaisePropertyChanged(n => Id);
                }
            }
        }

        public Guid[] ItemIds
        {
            // Fixes the set of posts being paged through. Arrays compare by reference, so any new
            // array counts as a change.
            get { return LoadState(() => ItemIds); }

            set
            {
                if (ItemIds != value)
                {
                    SaveState(() => ItemIds, value);

                    RaisePropertyChanged(n => ItemIds);
                }
            }
        }

        public ItemSummary[] Items
        {
            get
            {

				// Null until Load has set the filter state.
				if (!this.isLoaded)
					return null;

                // Reading Items also sets Title: category first, then feed name, then the action's
                // count title or the all-posts label.
                if (!String.IsNullOrEmpty(this.category))
                    Title = this.category;
                else if (!String.IsNullOrEmpty(this.rssFeed))
                    Title = this.rssFeed;
                else
                    switch (this.action)
                    {

                        case "notread":
                            this.RefreshUnread();
                            break;

                        case "favorites":
                            this.RefreshFavorites();
                            break;

                        default:
                            Title = Resx.Instance.Main_Menu_All;
                            break;
                    }

                if (this.ItemIds != null)
                {
                    // With saved ids, every post in the store is sorted newest first and joined to
                    // the ids; the result keeps date order, and ids with no matching post drop
                    // out.
                    return ApplicationViewModel.Instance.RssStore.ItemStores.SelectMany(e => e.Items)
                        .OrderByDescending(e => e.PubDate).Join(this.ItemIds, i => i.Id, id => id, (i, id) => i).ToArray();
                }
                else
                {
                    IEnumerable<ItemSummary> items;
                    if(ApplicationViewModel.Instance.RssStore == null)
                    {
                        // An absent store yields an empty list rather than touching ItemStores.
                        items = Enumerable.Empty<ItemSummary>();
                    }
                    else if (!String.IsNullOrEmpty(this.category))
                    {
                        // Category match ignores case; posts with no categories are excluded.
                        items = ApplicationViewModel.Instance.RssStore.ItemStores.SelectMany(d => d.Items)
                            .OrderByDescending(d => d.PubDate).Where(
                                i =>
                                i.Categories != null &&
                                i.Categories.Contains(this.category, StringComparer.OrdinalIgnoreCase));
                    }
                    else if (!String.IsNullOrEmpty(this.rssFeed))
                        items = ApplicationViewModel.Instance.RssStore.ItemStores.First(d => d.Name == this.rssFeed).Items.Select(i => i);
                    else
                        items =
                            ApplicationViewModel.Instance.RssStore.ItemStores.SelectMany(d => d.Items).OrderByDescending(d => d.PubDate);

                    // Applies the action filter and sorts newest first in every case.
                    switch (this.action)
                    {
                        case "notread":
                            items = items.Where(i => i.IsRead == false).OrderByDescending(i => i.PubDate);
                            break;
                        case "favorites":
                            items = items.Where(i => i.IsFavorite).OrderByDescending(i => i.PubDate);
                            break;
                        default:
                            items = items.OrderByDescending(i => i.PubDate);
                            break;
                    }

                    // Materialized once here; the id list is then stored so later reads take the
                    // join path. So a post marked read in the "notread" view stays in the list
                    // while paging.
                    var ret = items.ToArray();
                    this.ItemIds = items.Select(d => d.Id).ToArray();

                    return ret;
                }

            }
        }

        public String MarkAsReadText
        {
            get
            {
                // The label offers the opposite of the current state; with no selection it offers
                // marking as read.
                if (this.SelectedItemSummary != null)
                {
                    if (!SelectedItemSummary.IsRead)
                        return Resx.Instance.Detail_MarkAsRead;

                    return Resx.Instance.Detail_MarkAsUnread;

                }

                return Resx.Instance.Detail_MarkAsRead;
            }
        }

        public int NavigateDirection
        {
            get { return this.navigateDirection; }
            set
            {
                if (navigateDirection != value)
                {
                    navigateDirection = value;
                    RaisePropertyChanged(n => NavigateDirection);
                }
            }
        }


        public Command Next { get; private set; }

        public int PivotItemSelectedIndex
        {
            // Persisted in page state so the pivot position survives.
            get { return LoadState(() => PivotItemSelectedIndex); }

            set
            {
                if (PivotItemSelectedIndex != value)
                {
                    SaveState(() => PivotItemSelectedIndex, value);
                    RaisePropertyChanged(n => PivotItemSelectedIndex);
                }
            }
        }

        public Command<Attachment> PlayVideo { get; private set; }

        public Command Previous { get; private set; }

        public Command Publish { get; private set; }

        public string rssFeed {
            // Persisted without change notification; Items and the refresh methods read it.
            get { return this.LoadState(() => this.rssFeed); }
            set { this.SaveState(() => this.rssFeed, value); }
        }

        public Command<Image> SaveImage { get; set; }

        public int SelectedIndex
        {
            // Changing it re-queries commands so Previous and Next update.
            get { return LoadState(() => SelectedIndex); }

            set
            {
                if (SelectedIndex != value)
                {
                    SaveState(() => SelectedIndex, value);
                    RaisePropertyChanged(n => SelectedIndex);
                    NExtensions.Input.CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public Item SelectedItem
        {
            // The full post read from FeedManager, as opposed to the list summary; re-queries
            // commands since ShowComment depends on it.
            get { return this.LoadState(() => this.SelectedItem); }

            set
            {
                if (this.SelectedItem != value)
                {
                    this.SaveState(() => this.SelectedItem, value);

                    this.RaisePropertyChanged(n => this.SelectedItem);
                    NExtensions.Input.CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public ItemSummary SelectedItemSummary
        {
            // The list entry currently shown; setting it schedules marking as read and updates the
            // toggle label.
            get { return this.LoadState(() => this.SelectedItemSummary); }
            set
            {
                if (this.SelectedItemSummary != value)
                {
                    SaveState(() => this.SelectedItemSummary, value);

                    /*
                     * This code is executed when binding WebBrowser to the SelectedItemSummary. 
                     * If it takes a while before having the url, we will mark as read before having 
                     * really read the content.
                     * With this weird code, the item will be marked as read after the XHTML has been 
                     * written.
                     */
                    System.Windows.Deployment.Current.Dispatcher.BeginInvoke(new Action(() => {
                        // Checked when the queued action runs, so an item already read is left
                        // alone and the count is not refreshed twice.
                        if(!value.IsRead)
                        {
                            value.IsRead = true;
                            this.RefreshUnread();
                            ApplicationViewModel.Instance.RssStore.IsDirty = true;
                        }
                    }));

                    RaisePropertyChanged(n => SelectedItemSummary);

                    // The label depends on the new summary's read state.
                    RaisePropertyChanged(n => MarkAsReadText);
                }
            }
        }

        public Command<Image> ShowImage { get; set; }

        public Command ShowPublishComment { get; private set; }

        public Command SwitchItemRead { get; private set; }

        public Command SwitchIsFavorite { get; private set; }

        public System.Windows.Input.ICommand ShowComment { get; private set; }

        public String Title
        {
            get { return LoadState(() => Title); }

            set
            {
                if (Title != value)
                {
                    SaveState(() => Title, value);
                    RaisePropertyChanged(n => Title);
                }
            }
        }

        public IEnumerable<Attachment> Videos
        {
            // Vimeo and Youtube attachments of the loaded post; SelectedItem must be set, and
            // LoadContent raises this only after it is.
            get { return this.SelectedItem.Attachments.Where(d => d.Type == AttachmentType.Vimeo || d.Type == AttachmentType.Youtube).ToArray(); }
        }
            
    /// <summary>
    /// The remaining filter values and the loaded flag are private page state without
    /// notifications.
    /// </summary>
    private string action
		{
			get { return LoadState(() => action); }
			set { SaveState(() => action, value); }
		}

        private string category
        {
            get { return LoadState(() => category); }
            set { SaveState(() => category, value); }
        }

        private string id
        {
            get { return LoadState(() => id); }
            set { SaveState(() => id, value); }
        }

        /// <summary>
        /// Gates Items; Load sets it before anything reads the list.
        /// </summary>
        private bool isLoaded
        {
            get { return this.LoadState(() => this.isLoaded); }
            set { this.SaveState(() => this.isLoaded, value); }
        }

        public void BrowserClick(string eventString)
        {
            // Splits at the first '|' only, so the payload may itself contain '|'. For
            // "link|/youtube/abc" the kind is "link", the payload "/youtube/abc", and it goes to
            // ShowVideoInternal; input without '|' or with an unknown kind is ignored.
            var actions = eventString.Split(new [] {'|'}, 2);
            if (actions.Length != 2)
                return;

            var action = actions[0];
            var link = actions[1];
            switch (action)
            {
                case "img":
                    this.ImageClick(link);
                    break;
                case "link":
                    if (videopaths.Any(d => link.StartsWith(d)))
                        this.ShowVideoInternal(link);
                    else
                        ApplicationViewModel.Instance.BrowseTo.Execute(link);
                    break;
            }
        }

        public void DoPublish()
        {
            // The post Id travels to the publish page in the query string.
            ApplicationViewModel.Instance.NavigationService.Navigate(new Uri("/Views/Publish/Publish.xaml?id=" + this.SelectedItem.Id, UriKind.Relative));
        }

        /// <summary>
        /// Takes an HTML fragment; without an img tag nothing happens. Builds a bottom menu: browse
        /// when an enclosing link has an href, view when the src matches an Image or Facebook
        /// attachment's HtmlPath ignoring case, and save in every case.
        /// </summary>
        public void ImageClick(string html)
        {
            Match match = imageRegex.Match(html);
            if (!match.Success)
                return;

            String src = match.Groups["src"].Value;
            String link = null;

            match = linkRegex.Match(html);
            if (match.Success)
                link = match.Groups["href"].Value;

            List<NotificationBoxCommand> commands = new List<NotificationBoxCommand>();
            if (!String.IsNullOrEmpty(link))
                commands.Add(new NotificationBoxCommand(Resx.Instance.BrowseTo, () => ApplicationViewModel.Instance.BrowseTo.Execute(link)));

            var media = this.SelectedItem.Attachments.Where(
                d => (d.Type == AttachmentType.Image || d.Type == AttachmentType.Facebook) && StringComparer.OrdinalIgnoreCase.Compare(d.HtmlPath, src) == 0).FirstOrDefault();

            if (media != null)
                commands.Add(new NotificationBoxCommand(Resx.Instance.PostDetail_ViewImage, () => this.DoShowImage(src)));

            commands.Add(new NotificationBoxCommand(Resx.Instance.PostDetail_SaveImage, () => this.DoSaveImage(src)));

            NotificationBox.Show(false,
                d => d.Style = (Style)Application.Current.Resources["bottomMenuNotification"],
                commands.ToArray());
        }

        /// <summary>
        /// Filter state and isLoaded must be set before LoadItems and Items, since Items returns
        /// null until then. ItemIds is not reset here, so a list already stored keeps being used.
        /// Ids compare as strings; with no match nothing is selected.
        /// </summary>
        internal void Load(String id, String category, String action, String rssFeed)
        {
           Id = id;
           this.category = category;
           this.action = action;
           this.rssFeed = rssFeed;
            this.isLoaded = true;

           LoadItems();

            // Each Items access reruns the getter and its query.
            for (int i = 0; i < Items.Length; i++)
                if (Items[i].Id.ToString() == Id)
                {
                    LoadSelectedIndex(i);
                    return;
                }
        }

        /// <summary>
        /// Stores the given list's ids first so Items takes the join path; the list still comes
        /// back in date order. The loop breaks instead of returning so the final re-query runs.
        /// </summary>
        internal void Load(ItemSummary item, ItemSummary[] items, string action, string category, string rssFeed)
        {
            Id = item.Id.ToString();
            this.category = category;
            this.action = action;
            this.rssFeed = rssFeed;
            this.isLoaded = true;
		    ItemIds = items.Select(d => d.Id).ToArray();

            LoadItems();

			for (int i = 0; i < Items.Length; i++)
				if (Items[i].Id == item.Id)
				{
					LoadSelectedIndex(i);
					break;
				}

            CommandManager.InvalidateRequerySuggested();
        }

        internal void RefreshFavorites()
        {
            // Only in the favorites view: counts favorites in the chosen feed or all feeds,
            // limited to the category when one is set, and writes it into the title, e.g. 3 gives
            // "(3)" in the favorites format.
            if (this.action == "favorites")
            {
                int favsCount = 0;
                var items = String.IsNullOrEmpty(this.rssFeed) 
                    ? ApplicationViewModel.Instance.RssStore.ItemStores.SelectMany(d => d.Items)
                    : ApplicationViewModel.Instance.RssStore.ItemStores.First(d => d.Name == this.rssFeed).Items;

                if (items != null && items.Count() > 0)
                    favsCount = items.Count(d => d.IsFavorite && (String.IsNullOrEmpty(this.category) || (d.Categories != null && d.Categories.Contains(this.category, StringComparer.OrdinalIgnoreCase))));

                Title = String.Format(Resx.Instance.Main_Menu_Favorites, "(" + favsCount + ")");
            }
        }

        internal void RefreshUnread()
        {
            // Mirror of RefreshFavorites for unread posts; called when read state changes so the
            // title count follows.
            if (this.action == "notread")
            {
                int notReadCount = 0;
                var items = String.IsNullOrEmpty(this.rssFeed)
                    ? ApplicationViewModel.Instance.RssStore.ItemStores.SelectMany(d => d.Items)
                    : ApplicationViewModel.Instance.RssStore.ItemStores.First(d => d.Name == this.rssFeed).Items;

                if (items != null && items.Count() > 0)
                    notReadCount = items.Count(d => d.IsRead == false && (String.IsNullOrEmpty(this.category) || (d.Categories != null && d.Categories.Contains(this.category, StringComparer.OrdinalIgnoreCase))));

                Title = String.Format(Resx.Instance.Main_Menu_NotRead, "(" + notReadCount + ")");
            }
        }

		private void DoNext()
        {
            // Direction is set before the bounds check so the view knows the intended way.
            NavigateDirection = 1;

            if (this.SelectedIndex >= this.Items.Length - 1)
                return;

            LoadSelectedIndex(this.SelectedIndex + 1);

            NExtensions.Input.CommandManager.InvalidateRequerySuggested();
        }

        private void DoPlayVideo(Attachment att)
        {
            // Vimeo attachments play through the media player launcher from their Link; Youtube
            // attachments open a browser URL built from VideoId.
            if (att.Type == AttachmentType.Vimeo) {
                MediaPlayerLauncher media=new MediaPlayerLauncher();
                media.Media = new Uri (att.Link);
                
                    
                media.Show();
            }

               

            if (att.Type == AttachmentType.Youtube) {
                ApplicationViewModel.Instance.BrowseTo.Execute("http://www.youtube.com/get_video_info?" + att.VideoId);
            
            }
        }

        private void DoPrevious()
        {
            // Mirror of DoNext, moving back one post.
            NavigateDirection = -1;

            if (this.SelectedIndex <= 0)
                return;

            LoadSelectedIndex(this.SelectedIndex - 1);

            NExtensions.Input.CommandManager.InvalidateRequerySuggested();
        }

        private void DoSaveImage(Image img)
        {
            // The image Source's text serves as the stored file path.
            DoSaveImage(img.Source.ToString());
        }
        
        private void DoSaveImage(String imageSrc)
        {
            // Opens the path in FeedManager's store, decodes it, re-encodes as a full-size JPEG at
            // quality 100 and adds it to the media library; any exception shows the not-saved
            // message.
            try
            {
                using (var fs = FeedManager.Store.OpenFile(imageSrc, FileMode.Open))
                {
                    var buffer = new MemoryStream();
                    var bitmapImage = new BitmapImage();
                    bitmapImage.SetSource(fs);

                    var toSaveBitmap = new WriteableBitmap(bitmapImage);
                    toSaveBitmap.SaveJpeg(buffer, toSaveBitmap.PixelWidth, toSaveBitmap.PixelHeight, 0, 100);
                    // Rewinds so SavePicture reads the encoded bytes from the start.
                    buffer.Position = 0;

                    // Names the picture after the configured title with / \ ! * ? " > < removed,
                    // e.g. "A/B?" gives "AB.jpg".
                    string pictureName = Regex.Replace(Configuration.Instance.Title, "[" + Regex.Escape(@"/\!*?""><") + "]", String.Empty, RegexOptions.Singleline);

                    var library = new MediaLibrary();
                    var pic = library.SavePicture(pictureName + ".jpg", buffer);

                    if (pic != null)
                        MessageBox.Show(Resx.Instance.PostDetail_ImageSaved, Resx.Instance.MsgBox_Information,
                                            MessageBoxButton.OK);
                    else
                        MessageBox.Show(Resx.Instance.PostDetail_ImageNotSaved, Resx.Instance.MsgBox_Error,
                                            MessageBoxButton.OK);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Resx.Instance.PostDetail_ImageNotSaved, Resx.Instance.MsgBox_Error, MessageBoxButton.OK);
            }
        }

        private void DoShowComment()
        {
            // Comments page receives the full item, its summary and the current title as one
            // tuple.
            ApplicationViewModel.Instance.NavigationService.Navigate<Tuple<Item, ItemSummary, String>>(new Uri("/Views/Comments/Comments.xaml", UriKind.Relative), 
                Tuple.Create(this.SelectedItem, this.SelectedItemSummary, this.Title));
        }

        private void DoShowImage(Image img)
        {
            this.DoShowImage(img.Source.ToString());
        }
        
        /// <summary>
        /// Finds the tapped image among the post's Image and Facebook attachments by HtmlPath
        /// ignoring case; with three attachments and a match on the second, index is 1. No match
        /// means no navigation.
        /// </summary>
        private void DoShowImage(String imgSource)
        {
            var item = this.SelectedItem;

            if (item == null)
                return;

            var attachments = item.Attachments.Where(d => d.Type == AttachmentType.Image || d.Type == AttachmentType.Facebook).ToArray();
            int index = 0;
            for (index = 0; index < attachments.Length; index++)
            {
                if (StringComparer.OrdinalIgnoreCase.Compare(attachments[index].HtmlPath, imgSource) == 0)
                    break;
            }

            if (index >= attachments.Length)
                return;

            // The whole attachment array goes to the viewer with the start index so it can page
            // between pictures.
            ApplicationViewModel.Instance.NavigationService.Navigate<Tuple<Attachment[], Int32>>(new Uri("/Views/PictoView/PictoView.xaml", UriKind.Relative), 
                Tuple.Create(attachments, index));
        }

        private void DoSwitchIsFavorite()
        {
            // Toggles favorite state and refreshes the favorites count in the title.
            this.SelectedItemSummary.IsFavorite = !this.SelectedItemSummary.IsFavorite;
            this.RefreshFavorites();
        }

        private void LoadContent()
        {
            // Parses the offline content once per summary, then notifies Content and Videos and
            // records a post view with the item's link.
            if (this.SelectedItem != null && this.SelectedItemSummary != null)
            {
                if (!this.SelectedItemSummary.Parsed)
                {
                    FeedManager.ParseOffline(this.SelectedItem, this.SelectedItemSummary, ApplicationViewModel.Instance.RssStore);                    
                }

                this.RaisePropertyChanged(n => this.Content);
                this.RaisePropertyChanged(n => this.Videos);

                ApplicationViewModel.Instance.Stats.ActionTriggered(Stats.PostViewAction, this.SelectedItem.Link);
            }
        }

        private void LoadItems()
        {
            // Notifies Items only once loaded, so bindings never re-read a null list.
            if (this.isLoaded)
                RaisePropertyChanged(n => Items);

            NExtensions.Input.CommandManager.InvalidateRequerySuggested();
        }

        private async void LoadSelectedIndex(int i)
        {
            // Out-of-range indexes are ignored.
            if (i >= 0 && i < Items.Length)
            {
                // Raising Content with the flag set makes the view read an empty string, clearing
                // the previous post before the next one arrives.
                this.contentChanging = true;
                this.RaisePropertyChanged(n => this.Content);
                this.contentChanging = false;

                // Setting the summary queues its mark-as-read; Id follows so HtmlSourceUri and
                // saved state point at the new post.
                this.SelectedItemSummary = Items[i];
                this.Id = this.SelectedItemSummary.Id.ToString();

                var summary = this.SelectedItemSummary;
                var selectedItem = await FeedManager.ReadItemAsync(summary);
                // A later selection made during the read wins; this stale read is dropped.
                if (summary != this.SelectedItemSummary)
                    return;
                this.SelectedItem = selectedItem;
                this.RaisePropertyChanged(n => HtmlSourceUri);
                
                // The index changes only after the item arrives, so Previous and Next act on the
                // old index during the read.
                this.SelectedIndex = i;
                this.LoadContent();
            }
        }

        private async void ShowVideoInternal(string localUriPath)
        {
            // Paths starting with "videourl" pass straight into the query; otherwise
            // "/youtube/abc" splits into "youtube" and "abc" and gives "Video.xaml?youtubeid=abc".
            if (localUriPath.StartsWith ("videourl")){
                ApplicationViewModel.Instance.NavigationService.Navigate(new Uri("/Views/Video/Video.xaml?" + localUriPath, UriKind.Relative));
            }
            else{
                String[] fragments = localUriPath.TrimStart(new [] {'/'}).Split('/');
                string url = fragments[0];
                string id = fragments[1];
                ApplicationViewModel.Instance.NavigationService.Navigate(new Uri("/Views/Video/Video.xaml?" + url + "id=" + id, UriKind.Relative));
            }

        }

        /// <summary>
        /// Resolves a direct video link: a "videourl=" prefix is removed ignoring case, while
        /// dailymotion and youtube paths take the first link from YoutubeDecrypter. Vimeo leaves
        /// the link null, which concatenates as an empty videourl value.
        /// </summary>
        private async void ShowVideo(string localUriPath)
        {
            Uri videolink = null;
            if (localUriPath.StartsWith ("videourl")) {
                 
                var t = Regex.Replace (localUriPath , "videourl=" ,"",RegexOptions.IgnoreCase);
                 videolink = new Uri (t , UriKind.Absolute);
                 
            }
            else
            {
                String[] fragments = localUriPath.TrimStart(new [] {'/'}).Split('/');
                String url = fragments[0];
                String id = fragments[1];

                switch (fragments[0])
                {
                    case "dailymotion":
                        var t =
                            await YoutubeDecrypter.DecryptAsync(id);

                        if (t != null && t.Any())
                        {
                            videolink = t.First().Value;
                        }

                        break;
                    case "vimeo":
                        break;
                    case "youtube":
                        var videolinks =
                            await YoutubeDecrypter.DecryptAsync(id);

                        if (videolinks != null && videolinks.Any())
                        {
                            videolink = videolinks.First().Value;
                        }

                        break;
                }
            }
            ApplicationViewModel.Instance.NavigationService.Navigate(new Uri("/Views/Video/Video.xaml?videourl=" + videolink, UriKind.Relative));
        }

        /// <summary>
        /// On each PostItemReadNotification, refreshes MarkAsReadText while the view model is
        /// alive; once it has been collected, the forwarder unregisters itself from the messenger.
        /// </summary>
        private class WeakReadItemForwarder
        {
            private WeakReference wr;

            public WeakReadItemForwarder(PostDetailViewModel vm)
            {
                this.wr = new WeakReference(vm);
                Messenger.Default.Register<PostItemReadNotification>(this, (vi) =>
                {
                    PostDetailViewModel viewModel = this.wr.Target as PostDetailViewModel;
                    if (viewModel != null)
                    {
                        viewModel.RaisePropertyChanged(nn => viewModel.MarkAsReadText);
                        return;
                    }

                    Messenger.Default.Unregister(this);
                });
            }
        }
    }
}
