using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using EvsaVia.Model;
using NExtensions.Collections.ObjectModel;
using NExtensions.Input;
using NExtensions.Phone;
using NExtensions.ViewModel;

namespace EvsaVia.Views.Comments
{
    /// <summary>
    /// The comments of a post, read from its comment feed, and a new comment sent to the post's
    /// comment API with the author, email and site of the settings.
    /// </summary>
    public class CommentsViewModel : PhoneViewModel
    {
        private const string dcNamespace = "http://purl.org/dc/elements/1.1/";

        private string message;
        private string newComment;

        public CommentsViewModel()
        {
            this.Comments = new ObservableCollection<Comment>();
            this.AddComment = new Command(async () => await this.SendComment());
        }

        public Command AddComment { get; private set; }

        public ObservableCollection<Comment> Comments { get; private set; }

        public Item Item { get; private set; }

        /// <summary>
        /// Tells the reader that there is no comment, or that sending one needs the network.
        /// </summary>
        public string Message
        {
            get { return this.message; }
            set { this.RaiseAndUpdateValueChangedProperty(ref this.message, value, n => n.Message); }
        }

        public string NewComment
        {
            get { return this.newComment; }
            set { this.RaiseAndUpdateValueChangedProperty(ref this.newComment, value, n => n.NewComment); }
        }

        public ItemSummary Summary { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// Takes what the post page hands over: the post, its summary and the page title.
        /// </summary>
        public Task Load(Tuple<Item, ItemSummary, string> parameters)
        {
            this.Item = parameters.Item1;
            this.Summary = parameters.Item2;
            this.Title = parameters.Item3;
            this.RaisePropertyChanged(n => n.Title);
            return this.LoadComments();
        }

        internal async Task SendComment()
        {
            if (!ApplicationViewModel.Instance.IsOnline)
            {
                this.Message = Resx.Instance.Comment_NeedToBeConnected;
                return;
            }

            // The comment API takes the comment as an RSS item.
            var settings = ApplicationViewModel.Instance.Settings;
            var comment = new XElement("item",
                new XAttribute(XNamespace.Xmlns + "dc", dcNamespace),
                new XElement("title", this.Summary.Title),
                new XElement("link", settings.CommentSite),
                new XElement("author", settings.CommentEmail),
                new XElement(XName.Get("creator", dcNamespace), settings.CommentAuthor),
                new XElement("description", this.NewComment));
            var client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "text/xml";
            await client.UploadStringTaskAsync(new Uri(this.Item.CommentApiPostUri), comment.ToString());

            this.NewComment = null;
            await this.LoadComments();
        }

        private async Task LoadComments()
        {
            var comments = await FeedManager.LoadFeedFromUriAsync(new Uri(this.Item.CommentApiRss));
            this.Comments.Clear();
            if (comments != null)
                this.Comments.AddRange(comments.Select(d => new Comment { Item = d.Item1, Summary = d.Item2 }));
            this.Message = this.Comments.Count == 0 ? Resx.Instance.Comment_NoComment : null;
        }
    }
}
