using System;
using System.Linq;
using EvsaVia.Core.Model;
using EvsaVia.Model;
using NExtensions.Input;
using NExtensions.Phone;
using NExtensions.ViewModel;

namespace EvsaVia.Views.Publish
{
    /// <summary>
    /// The share page: the post to share and the networks it can be shared on; choosing a network
    /// opens its publication point with the post's link.
    /// </summary>
    public class PublishViewModel : PhoneViewModel
    {
        public PublishViewModel()
        {
            this.Networks = PublicationNetwork.GetAllNetworks().ToArray();
            this.Publish = new Command<PublicationNetwork>(this.DoPublish);
        }

        /// <summary>
        /// Kept in page state, so a page that returns still holds its post.
        /// </summary>
        public Item Item
        {
            get { return this.LoadState(() => this.Item); }
            set
            {
                if (this.Item != value)
                {
                    this.SaveState(() => this.Item, value);
                    this.RaisePropertyChanged(n => this.Item);
                }
            }
        }

        public PublicationNetwork[] Networks { get; private set; }

        public Command<PublicationNetwork> Publish { get; private set; }

        public ItemSummary Summary
        {
            get { return this.LoadState(() => this.Summary); }
            set
            {
                if (this.Summary != value)
                {
                    this.SaveState(() => this.Summary, value);
                    this.RaisePropertyChanged(n => this.Summary);
                }
            }
        }

        /// <summary>
        /// Finds the post with that id in the stores; an unknown id holds no post.
        /// </summary>
        public void Load(string id)
        {
            this.Summary = ApplicationViewModel.Instance.RssStore.ItemStores.SelectMany(d => d.Items).FirstOrDefault(d => d.Id.ToString() == id);
            this.Item = this.Summary == null ? null : FeedManager.ReadItem(this.Summary);
        }

        private void DoPublish(PublicationNetwork network)
        {
            if (this.Item != null)
                ApplicationViewModel.Instance.BrowseTo.Execute(string.Format(network.PublicationPoint, Uri.EscapeDataString(this.Item.Link)));
        }
    }
}
