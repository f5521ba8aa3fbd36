/*
 * Checks the pictures page and the video page view models. Stored writes bytes under pictures/ in
 * the isolated store and returns an Attachment that points at them. Video creates a
 * VideoViewModel, runs one of its load calls, and waits until the call yields either a Source or a
 * Message. The video pages are served from Fixture.WebData, and some tests write extra pages there
 * before loading.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EvsaVia.Model;
using EvsaVia.Views;
using EvsaVia.Views.Video;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace EvsaVia.Tests
{
    public class MediaTests : ProgramTest
    {
        public MediaTests(ProgramFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// The file is created or overwritten under pictures/, and the Link gives the attachment a
        /// remote address under the same name.
        /// </summary>
        Attachment Stored(string name, byte[] content)
        {
            FeedManager.Store.CreateDirectory("pictures");
            using (var file = FeedManager.Store.OpenFile("pictures/" + name, FileMode.Create))
                file.Write(content, 0, content.Length);
            return new Attachment { IsolatedStoragePath = "pictures/" + name, Link = "http://news.example/" + name };
        }

        [Fact]
        public void ThePicturesPageStepsThroughThePicturesAndSavesTheSelectedOne()
        {
            // A real JPEG from the served data. MediaLibrary.Folder points at a folder under
            // WebData, so the saved picture can be listed below.
            var jpeg = File.ReadAllBytes(Path.Combine(Fixture.WebData, "news.example", "images", "thumb.jpg"));
            MediaLibrary.Folder = Path.Combine(Fixture.WebData, "pictures library");
            // The second attachment holds three bytes that are no image, so saving it must fail.
            var vm = new PictoViewModel { Attachments = new[] { Stored("a.jpg", jpeg), Stored("b.txt", new byte[] { 1, 2, 3 }) }, SelectedIndex = 0 };

            // At the first index Previous is disabled; after Next reaches the last index, Next is
            // disabled.
            Assert.False(vm.Previous.CanExecute(null));
            vm.Next.Execute(null);
            Assert.Equal("pictures/b.txt", vm.SelectedPath);
            Assert.False(vm.Next.CanExecute(null));
            // Saving b.txt fails first. Previous then sets Direction to -1, and saving a.jpg
            // succeeds, so the messages come in that order.
            vm.Save.Execute(null);
            vm.Previous.Execute(null);
            Assert.Equal(-1, vm.Direction);
            vm.Save.Execute(null);

            Assert.Equal(new[] { Resx.Instance.PostDetail_ImageNotSaved, Resx.Instance.PostDetail_ImageSaved }, TakeMessages());
            // Only the successful save left a file, and it is named EvsaVia.jpg.
            var saved = Directory.GetFiles(MediaLibrary.Folder).Single();
            Assert.Equal("EvsaVia.jpg", Path.GetFileName(saved));
            // The saved file starts with the JPEG start-of-image bytes.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, File.ReadAllBytes(saved).Take(3));
        }

        /// <summary>
        /// Loading is asynchronous, so the helper waits for either outcome and fails after the
        /// default 20 seconds if neither comes.
        /// </summary>
        static VideoViewModel Video(Action<VideoViewModel> load)
        {
            var vm = new VideoViewModel();
            load(vm);
            WaitFor(() => vm.Source != null || vm.Message != null);
            return vm;
        }

        [Fact]
        public void TheVideoPageTakesTheSmallestStreamOfEachSite()
        {
            // Each site's page offers several streams, and the smallest one is expected.
            Assert.Equal("http://video.example/v18.mp4", Video(vm => vm.LoadYoutube("dQw4demo01")).Source.ToString());
            var dailymotion = Video(vm => vm.LoadDailymotion("xdemo42"));
            Assert.Equal(VideoProvider.Dailymotion, dailymotion.Provider);
            Assert.Contains("320x240", dailymotion.Source.ToString());
            Assert.StartsWith("http://player.vimeo.com/play_redirect?quality=mobile&codecs=h264&clip_id=1234567&time=1234&sig=abc", Video(vm => vm.LoadVimeo("1234567")).Source.ToString());

            // A direct address sets Source at once, so no wait is needed.
            var direct = new VideoViewModel();
            direct.LoadDirectUrl("http://video.example/direct.mp4");
            Assert.Equal(new Uri("http://video.example/direct.mp4"), direct.Source);
        }

        [Fact]
        public void TheVideoPageReadsEscapedAddressesAndRepeatedSizes()
        {
            File.WriteAllText(Path.Combine(Fixture.WebData, "www.youtube.com", "watch?v=escaped"),
                "<script>var args = {\"fmt_stream_map\": \"18|http:\\/\\/video.example\\/v18.mp4?itag\\u003d18\", \"length_seconds\": \"1\"};</script>");
            // The sequence value is percent-escaped and lists two addresses; the first, the
            // 320x240 one, is expected.
            File.WriteAllText(Path.Combine(Fixture.WebData, "www.dailymotion.com", "video", "twice"),
                "<script>so.addVariable(\"sequence\",  \"" + Uri.EscapeDataString("\"http://video.example/a-320x240.mp4\",\"http://video.example/b-320x180.mp4\"") + "\");</script>");

            Assert.Equal("http://video.example/v18.mp4?itag=18", Video(vm => vm.LoadYoutube("escaped")).Source.ToString());
            Assert.Equal("http://video.example/a-320x240.mp4", Video(vm => vm.LoadDailymotion("twice")).Source.ToString());
        }

        [Fact]
        public void AVideoThatFailsToPlayShowsTheFailedText()
        {
            var vm = new VideoViewModel { Player = new SMFPlayer() };
            // Reflection reads SMFPlayer's private MediaFailed delegate and calls it directly.
            // This only reaches the view model if it subscribed when Player was set.
            var failed = (EventHandler<CustomEventArgs<Exception>>)typeof(SMFPlayer).GetField("MediaFailed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(vm.Player);
            failed(vm.Player, new CustomEventArgs<Exception>(new Exception("cannot open")));

            // A failure ends loading and shows the failed text.
            Assert.False(vm.IsLoading);
            Assert.Equal(Resx.Instance.Video_MediaFailed, vm.Message);
        }

        [Fact]
        public void AVideoPageWithoutStreamsFailsToParse()
        {
            // A page with no stream data, so parsing finds no address and reports the failure
            // instead of setting Source.
            File.WriteAllText(Path.Combine(Fixture.WebData, "www.youtube.com", "watch?v=nostream"), "<html>removed</html>");

            var youtube = Video(vm => vm.LoadYoutube("nostream"));
            var vimeo = Video(vm => vm.LoadVimeo("404"));

            Assert.Null(youtube.Source);
            Assert.Equal(Resx.Instance.Video_ParsingFailed, youtube.Message);
            Assert.False(youtube.IsLoading);
            Assert.Equal(Resx.Instance.Video_ParsingFailed, vimeo.Message);
        }
    }
}
