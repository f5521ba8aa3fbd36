/*
 * Shows one picture at a time from a set of attachments. It slides between pictures and rotates
 * the page content when the orientation changes. Parameters passed to Load are kept until
 * OnNavigatedTo, which hands them to the view model taken from the page resources. When the view
 * model raises SelectedPathChanged, the handler chooses a slide pair from the sign of Direction
 * and passes both transitions and ShowPicture to Transitions.ChainTransitions. With a zero
 * Direction it calls ShowPicture directly. ShowPicture reads the selected path as a stream. If
 * BitmapImage rejects the stream, it decodes it with ImageTools and re-encodes it as PNG.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using EvsaVia.Model;
using NExtensions;
using NExtensions.Phone.Transitions;
using NExtensions.Navigation;
using ImageTools.IO;
using ImageTools.IO.Png;
using ImageTools;
using System.IO;

namespace EvsaVia.Views.PictoView
{
    public partial class PictoView : PhoneApplicationPage, IPageWithParameters<Tuple<Attachment[], int>>
    {
        /// <summary>
        /// Orientation recorded at the previous change; the rotation handler compares it with the
        /// new orientation to pick the rotation direction.
        /// </summary>
        PageOrientation lastOrientation;

        ITransition lastTransition;

        /// <summary>
        /// Attachments and the index of the one to show, held from Load until the next
        /// OnNavigatedTo applies them.
        /// </summary>
        Tuple<Attachment[], int> loadParameter;

        #region Constructor

        public PictoView()
        {
            InitializeComponent();

            // The view model is the instance declared in the page resources under "pictoVM", so
            // the XAML bindings and this code share one object.
            pictoVM = (PictoViewModel)this.Resources["pictoVM"];

            pictoVM.SelectedPathChanged += new EventHandler(pictoVM_SelectedPathChanged);

            this.OrientationChanged += new EventHandler<OrientationChangedEventArgs>(PictoView_OrientationChanged);

            img.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(img_ImageFailed);
        }

        #endregion

        #region IPageWithParameters<Tuple<Attachment[],int>> Members

        /// <summary>
        /// Only stores the parameters; they take effect in OnNavigatedTo, once the page's State
        /// dictionary is available.
        /// </summary>
        public void Load(Tuple<Attachment[], int> parameters)
        {
            loadParameter = parameters;
        }
        #endregion

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Entries the view model already held are copied into the page's State before it is
            // pointed at that dictionary, so the values carry over to the new instance; when it
            // already is that dictionary, there is nothing to copy.
            if (pictoVM.State != null && pictoVM.State != base.State)
            {
                foreach (var item in pictoVM.State)
                {
                    base.State[item.Key]=item.Value;
                }
            }

            // From here on the view model reads and writes the page's own State dictionary.
            pictoVM.State = base.State;

            // Parameters are applied once and then cleared, so a later navigation back to this
            // page keeps the current selection instead of resetting it to the first index.
            if (loadParameter != null)
            {
                pictoVM.Attachments = loadParameter.Item1;
                // Attachments is set before SelectedIndex so the index refers to the new array.
                pictoVM.SelectedIndex = loadParameter.Item2;
                loadParameter = null;
            }


        }


        private void img_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }

        private void PictoView_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            var orientation = e.Orientation;
            var transition = new RotateTransition();
            // The new orientation and the last one together pick the mode: for example PortraitUp
            // to LandscapeRight gives In90Counterclockwise, and LandscapeLeft to LandscapeRight
            // gives In180Clockwise.
            switch (orientation)
            {
                case PageOrientation.Landscape:
                case PageOrientation.LandscapeRight:
                    if (lastOrientation == PageOrientation.PortraitUp)
                        transition.Mode = RotateTransitionMode.In90Counterclockwise;
                    else
                        transition.Mode = RotateTransitionMode.In180Clockwise;
                    break;
                case PageOrientation.LandscapeLeft:
                    if (lastOrientation == PageOrientation.LandscapeRight)
                        transition.Mode = RotateTransitionMode.In180Counterclockwise;
                    else
                        transition.Mode = RotateTransitionMode.In90Clockwise;
                    break;
                case PageOrientation.PortraitUp:
                case PageOrientation.Portrait:
                    if (lastOrientation == PageOrientation.LandscapeLeft)
                        transition.Mode = RotateTransitionMode.In90Counterclockwise;
                    else
                        transition.Mode = RotateTransitionMode.In90Clockwise;
                    break;
            }

            var content = (PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content;

            var rotateOut = transition.GetTransition(content);
            // Stopping the storyboard once it completes releases the animated values, so the
            // content is not left holding the transition's end state.
            rotateOut.Completed += (s, args) =>
                {
                    rotateOut.Stop();
                };
            rotateOut.Begin();

            // Recorded after the animation starts, so the next change compares against this
            // orientation.
            lastOrientation = orientation;
        }

        private void pictoVM_SelectedPathChanged(object sender, EventArgs e)
        {
            // A negative Direction slides right, a positive one slides left, and zero redraws with
            // no animation.
            if(pictoVM.Direction<0)
            {
                var slide1 = new Microsoft.Phone.Controls.SlideTransition();
                slide1.Mode = SlideTransitionMode.SlideRightFadeOut;
                var slideOut = slide1.GetTransition(LayoutRoot as UIElement);

                var slide2 = new Microsoft.Phone.Controls.SlideTransition();
                slide2.Mode = SlideTransitionMode.SlideRightFadeIn;
                var slideIn = slide2.GetTransition(LayoutRoot as UIElement);
                lastTransition = slideIn;

                Transitions.ChainTransitions(slideOut, slideIn, ShowPicture);
            }
            else if (pictoVM.Direction > 0)
            {
                var slide1 = new Microsoft.Phone.Controls.SlideTransition();
                slide1.Mode = SlideTransitionMode.SlideLeftFadeOut;
                var slideOut = slide1.GetTransition(LayoutRoot as UIElement);

                var slide2 = new Microsoft.Phone.Controls.SlideTransition();
                slide2.Mode = SlideTransitionMode.SlideLeftFadeIn;
                var slideIn = slide2.GetTransition(LayoutRoot as UIElement);
                lastTransition = slideIn;

                Transitions.ChainTransitions(slideOut, slideIn, ShowPicture);
            }
            else
                ShowPicture();
        }

        /// <summary>
        /// Callback, when given, runs only after the image and texts are updated, which lets a
        /// transition chain continue after the new picture is in place.
        /// </summary>
        private void ShowPicture(Action callback=null)
        {
            // When the converter gives no stream, bmp stays null and the image is cleared.
            var stream = (Stream)localImgConverter.Convert(pictoVM.SelectedPath, typeof(Stream), null, null);
            BitmapImage bmp = null;
            bool isStatisticImage = false;

            if (stream != null)
            {
                var tempBmp = new BitmapImage();
                try
                {
                    // SetSource throws for formats BitmapImage cannot decode; the catch retries
                    // through ImageTools.
                    tempBmp.SetSource(stream);
                    bmp = tempBmp;
                }
                catch
                {
                    // Rewound because the failed SetSource may already have read part of the
                    // stream.
                    stream.Position = 0;

                    IImageDecoder decoder = ImageHelper.GetDecoder(stream);

                    // With no matching decoder, bmp stays null and no picture is shown.
                    if (decoder != null)
                    {
                        MemoryStream tempStr = new MemoryStream();
                        PngEncoder encoder = new PngEncoder();

                        var extendedImage = new ExtendedImage();
                        decoder.Decode(extendedImage, stream);
                        encoder.Encode(extendedImage, tempStr);

                        // A 1×1 image is flagged so that, when it has no Alt text, the
                        // statistic-image text is shown in its place.
                        isStatisticImage = extendedImage.PixelWidth == 1 && extendedImage.PixelHeight == 1;

                        stream.Dispose();

                        // The encoder leaves the position at the end of the written data, so it
                        // must be rewound before SetSource reads it.
                        tempStr.Position = 0;

                        tempBmp.SetSource(tempStr);
                        bmp = tempBmp;
                    }
                }
                stream.Dispose();
            } 

            img.Source = bmp;

            // Shown 1-based: SelectedIndex 0 displays "1".
            this.tbIndex.Text = (pictoVM.SelectedIndex + 1).ToString();
            this.tbAlt.Text = pictoVM.SelectedAttachment != null ? pictoVM.SelectedAttachment.Alt : string.Empty;

            if (isStatisticImage && string.IsNullOrEmpty(this.tbAlt.Text))
                this.tbAlt.Text = Resx.Instance.PictoView_StatisticImage;

            if (callback != null)
                callback();
        }
    }
}
