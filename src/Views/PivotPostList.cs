using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using EvsaVia.Model;
using NExtensions.ViewModel;

namespace EvsaVia.Views
{
    /// <summary>
    /// One tab of the posts page: its title, its posts grouped under day labels, and whether it is
    /// the tab on screen. The data-contract members let it be kept in page state.
    /// </summary>
    [DataContract]
    public class PivotPostList : NotifyingObject
    {
        private ObservableCollection<Grouping<string, PostRow>> collection;
        private bool isCurrent;
        private string title;

        [DataMember]
        public ObservableCollection<Grouping<string, PostRow>> Collection
        {
            get { return this.collection; }
            set
            {
                if (this.collection != value)
                {
                    this.collection = value;
                    this.RaisePropertyChanged(n => n.Collection);
                }
            }
        }

        [DataMember]
        public bool IsCurrent
        {
            get { return this.isCurrent; }
            set
            {
                if (this.isCurrent != value)
                {
                    this.isCurrent = value;
                    this.RaisePropertyChanged(n => n.IsCurrent);
                }
            }
        }

        [DataMember]
        public string Title
        {
            get { return this.title; }
            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    this.RaisePropertyChanged(n => n.Title);
                }
            }
        }
    }
}
