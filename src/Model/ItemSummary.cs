/*
 * Holds one feed item's summary, saved through data-contract serialization in the order set by
 * each DataMember Order. Properties with backing fields raise PropertyChanged only when their
 * value changes. RaisePropertyChanged moves the event onto the UI dispatcher when it is called
 * from another thread. Changing IsFavorite or IsRead also broadcasts a notification, and SyncLock
 * gives callers a lock object for each item.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using EvsaVia.Messaging;
using GalaSoft.MvvmLight.Messaging;
using NExtensions;
using NExtensions.ViewModel;

namespace EvsaVia.Model
{
	[DataContract]
	public class ItemSummary : INotifyPropertyChanged
	{
		/// <summary>
		/// FirstImage returns this while its field is null, but HasFirstImage reads the field
		/// itself, so it stays false in that case.
		/// </summary>
		public const string DefaultFirstImage = "#default";
		readonly object syncLock = new object();

		string firstImage;
		string author;
		double? firstImageHeight;
		double? firstImageWidth;
		bool isFavorite;
		bool isRead;
		bool parsed;
		int remainingDownloads;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Has no DataMember, so this value is not kept through serialization.
		/// </summary>
		public string EllapsedTime { get; set; }

		[DataMember(Order = 10)]
		public string Author
		{
			get { return author; }
			set { author = value; }
		}

		[DataMember(Order = 3)]
		public string[] Categories { get; set; }

		[DataMember(Order = 7)]
		public string FirstImage
		{
			get { return firstImage ?? DefaultFirstImage; }
			set
			{
				if (firstImage != value)
				{ 
					firstImage = value;
					RaisePropertyChanged(this.GetPropertyName(n => n.FirstImage));
					// HasFirstImage derives from the same field, so bindings to it are told as
					// well.
					RaisePropertyChanged(this.GetPropertyName(n => n.HasFirstImage));
				}
			}
		}

		[DataMember(Order = 13)]
		public double? FirstImageHeight
		{
			get { return firstImageHeight; }
			set
			{
				// Null and 0 compare equal here: going from null to 0 raises nothing and leaves
				// the field null.
				if ((firstImageHeight ?? 0) != (value ?? 0))
				{
					firstImageHeight = value;
					RaisePropertyChanged(this.GetPropertyName(n => n.FirstImageHeight));
				}
			}
		}

		[DataMember(Order = 12)]
		public double? FirstImageWidth
		{
			get { return firstImageWidth; }
			set
			{
				if ((firstImageWidth ?? 0) != (value ?? 0))
				{
					firstImageWidth = value;
					RaisePropertyChanged(this.GetPropertyName(n => n.FirstImageWidth));
				}
			}
		}

		[DataMember(Order = 16)]
		public ItemFormat Format { get; set; }

		[DataMember(Order = 1)]
		public string Guid { get; set; }

		public bool HasFirstImage
		{
			get { return !string.IsNullOrEmpty(firstImage); }
		}

		[DataMember(Order = 9)]
		public Guid Id { get; set; }

		[DataMember(Order = 14)]
		public bool IsFavorite
		{
			get { return isFavorite; }
			set
			{
				if (isFavorite != value)
				{
					isFavorite = value;
					RaisePropertyChanged(this.GetPropertyName(n => n.IsFavorite));
					// Sent after PropertyChanged is raised or queued, through the default
					// Messenger.
					Messenger.Default.Send(new PostItemFavoritesNotification(this));
				}
			}
		}
		
		[DataMember(Order = 6)]
		public bool IsRead
		{
			get { return isRead; }
			set
			{
				if (isRead != value)
				{
					isRead = value;
					RaisePropertyChanged(this.GetPropertyName(n => n.IsRead));
					Messaging.PostItemReadNotification.SendPostItemReadNotification(this);
				}
			}
		}

		[DataMember(Order = 11)]
		public bool Parsed
		{
			get { return parsed; }
			set
			{
				if (parsed != value)
				{
					parsed = value;
					RaisePropertyChanged(this.GetPropertyName(n => n.Parsed));
				}
			}
		}

		[DataMember(Order = 4)]
		public DateTime PubDate { get; set; }

		public string PubDateString
		{
			// Raises no change event when PubDate is set; the text uses the current culture.
			get { return PubDate.ToString(); }
		}

		[DataMember(Order = 5)]
		public int RemainingDownloads
		{
			get { return remainingDownloads; }
			set
			{
				if (remainingDownloads != value)
				{
					remainingDownloads = value;
					RaisePropertyChanged(this.GetPropertyName(n => n.RemainingDownloads));
				}
			}
		}
		
		[DataMember(Order = 17)]
		public string RssFeedName { get; set; }

		[DataMember(Order = 2)]
		public string Summary { get; set; }

		public object SyncLock { get { return syncLock; } }

		[DataMember(Order = 8)]
		public string Title { get; set; }

		internal virtual void RaisePropertyChanged(string propertyName)
		{
			Action raiseHandler = delegate
			{
				// The local copy means a handler removed between the check and the call cannot
				// cause a call on null.
				var handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs(propertyName));
				}
			};

			// On the UI thread, handlers run before the setter returns; from other threads, they
			// are queued and run later.
			if (Deployment.Current.Dispatcher.CheckAccess())
				raiseHandler.Invoke();
			else
				raiseHandler.BeginInvokeOnUIDispatcher();
		}

		[DataMember(Order = 15)]
		public string XElement { get; set; }
	}
}
