/*
 * Data-contract row holding up to two item summaries and a row type. Only Type raises
 * PropertyChanged, and only when its value actually changes; Item1 and Item2 are plain properties
 * that notify no one.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using EvsaVia.Model;

namespace EvsaVia.Views
{
    [DataContract]
    public class PostRow : INotifyPropertyChanged
    {
        [DataMember]
        public ItemSummary Item1 { get; set; }
        [DataMember]
        public ItemSummary Item2 { get; set; }
        PostRowType type;
        [DataMember]
        public PostRowType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                if (this.type != value)
                {
                    this.type = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        private void RaisePropertyChanged(string s)
        {
            // Does nothing when no handler is attached.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(s));
        }
    }
}
