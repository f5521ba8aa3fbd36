/*
 * Backs an image viewer over an array of attachments. The array, the selected index and the last
 * move direction are kept through LoadState and SaveState. Next and Previous set Direction first
 * and then step SelectedIndex. That setter raises change notices for the index and path, fires
 * SelectedPathChanged and records a view statistic. Save reads the selected attachment's
 * isolated-storage file, re-encodes it as a JPEG and adds it to the media library under the
 * configured title.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using EvsaVia.Model;
using Microsoft.Xna.Framework.Media;
using NExtensions.Input;
using NExtensions.Phone;
using NExtensions.ViewModel;


namespace EvsaVia.Views
{
    public class PictoViewModel : PhoneViewModel
    {
        public PictoViewModel()
        {
            // Next is enabled only below the last index and Previous only above zero; with three
            // attachments, Next works at indexes 0 and 1 and Previous at 1 and 2.
            Next = new Command(DoNext, () => Attachments != null && SelectedIndex < Attachments.Length - 1);
            Previous = new Command(DoPrevious, () => Attachments != null && SelectedIndex > 0);
            Save = new Command(DoSave);            
        }
        public event EventHandler SelectedPathChanged;
        /// <summary>
        /// Arrays compare by reference here, so assigning a new array with the same contents still
        /// saves and notifies.
        /// </summary>
        public Attachment[] Attachments
        {
            get
            {
                return LoadState<Attachment[]>(this.GetPropertyName(_ => _.Attachments));
            }
            set
            {
                if (Attachments != value)
                {
                    SaveState(this.GetPropertyName(_ => _.Attachments), value);
                    this.RaisePropertyChanged(n => n.Attachments);
                }
            }
        }

        /// <summary>
        /// Holds 1 after a Next step and -1 after a Previous step; it is set before the index
        /// changes so SelectedPathChanged listeners already see the matching direction.
        /// </summary>
        public int Direction
        {
            get
            {
                return LoadState<int>(this.GetPropertyName(_ => _.Direction));
            }
            set
            {
                if (Direction != value)
                {
                    SaveState(this.GetPropertyName(_ => _.Direction), value);
                    this.RaisePropertyChanged(n => n.Direction);
                }
            }
        }

        public ICommand Next { get; private set; }
        public ICommand Previous { get; private set; }
        public ICommand Save { get; private set; }


        public Attachment SelectedAttachment
        {
            get
            {
                // Returns null instead of throwing while the array is unset or the index, -1 by
                // default, is out of range.
                return Attachments == null || SelectedIndex < 0 || SelectedIndex >= Attachments.Length ? null : Attachments[SelectedIndex];
            }
        }

        public int SelectedIndex
        {
            get
            {
                return LoadState<int>(this.GetPropertyName(_ => _.SelectedIndex), -1);
            }
            set
            {
                if (SelectedIndex != value)
                {
                    SaveState(this.GetPropertyName(_ => _.SelectedIndex), value);
                    this.RaisePropertyChanged(n => n.SelectedIndex);
                    // SelectedPath is derived from the index, so its notice is raised here as
                    // well.
                    this.RaisePropertyChanged(n => n.SelectedPath);
                    OnSelectedPathChanged();
                    if (SelectedAttachment != null)
                    {
                        ApplicationViewModel.Instance.Stats.ActionTriggered(Stats.ViewImage, SelectedAttachment.Link);
                    }
                }
                // Runs even when the value is unchanged, so command enablement is checked again
                // after every assignment.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public string SelectedPath
        {
            get
            {
                var selected = SelectedAttachment;
                return selected == null ? null : selected.IsolatedStoragePath;
            }
        }

        protected virtual void OnSelectedPathChanged()
        {
            var handler = SelectedPathChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        private void DoNext()
        {
            Direction = 1;
            SelectedIndex++;
        }

        private void DoPrevious()
        {
            Direction = -1;
            SelectedIndex--;
        }

        private void DoSave()
        {
            var path = SelectedPath;
            try
            {
                using (var file = FeedManager.Store.OpenFile(path, FileMode.Open))
                {
                    var result = new MemoryStream();
                    var source = new BitmapImage();
                    source.SetSource(file);
                    var wb = new WriteableBitmap(source);
                    // Re-encodes at full pixel size, orientation 0 and quality 100; the stream is
                    // rewound next so the library reads it from the start.
                    wb.SaveJpeg(result, wb.PixelWidth, wb.PixelHeight, 0, 100);
                    result.Position = 0;
                    // Strips slash, backslash, exclamation mark, asterisk, question mark, double
                    // quote and angle brackets from the configured title before it becomes the
                    // picture's file name.
                    string title = Regex.Replace(Configuration.Instance.Title, "[" + Regex.Escape("/\\!*?\"><") + "]", string.Empty, RegexOptions.Singleline);
                    var lib = new MediaLibrary();
                    var picture = lib.SavePicture(title +".jpg", result);
                    // A null result and any exception from opening, decoding or saving both end in
                    // the same not-saved message.
                    if (picture != null)
                    {
                        MessageBox.Show(Resx.Instance.PostDetail_ImageSaved, Resx.Instance.MsgBox_Information, System.Windows.MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show(Resx.Instance.PostDetail_ImageNotSaved, Resx.Instance.MsgBox_Error, System.Windows.MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Resx.Instance.PostDetail_ImageNotSaved, Resx.Instance.MsgBox_Error, System.Windows.MessageBoxButton.OK);
            }

        }

    }
}
