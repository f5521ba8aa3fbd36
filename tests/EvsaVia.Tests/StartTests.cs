/*
 * Checks the start of the app. The container supplies the error handler, the download manager and
 * its prioritizer, and the analytics collector, and the app id is configured. The start also
 * writes the post page assets to isolated storage, with the theme colours filled into empty.html.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using EvsaVia.Analytics;
using EvsaVia.Composition;
using EvsaVia.ErrorMessaging;
using EvsaVia.Model;
using Xunit;

namespace EvsaVia.Tests
{
    public class StartTests : ProgramTest
    {
        public StartTests(ProgramFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TheStartSatisfiesTheImportsWithTheProgramsOwnPartsAndWritesThePostPageAssets()
        {
            Assert.NotNull(IoC.Container);
            Assert.IsType<ErrorHandler>(App.ErrorHandler);
            // App holds the same instances the container exports, not separate copies.
            Assert.Same(IoC.Container.GetExportedValue<DownloadManager>(), App.DownloadManager);
            Assert.Same(IoC.Container.GetExportedValue<Prioritizer>(), App.DownloadManager.Prioritizer);
            Assert.IsType<WP7DataCollector>(App.Stats.Log.Target);
            Assert.Equal("evsavia-demo", Configuration.Instance.AppId);

            // As App's constructor, the start writes the post page assets with the theme colours.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.True(store.FileExists("Assets/post.js"));
                Assert.True(store.FileExists("Assets/ShadowedPlayButton.png"));
                Func<string> page = () =>
                {
                    using (var reader = new StreamReader(store.OpenFile("Assets/empty.html", FileMode.Open)))
                        return reader.ReadToEnd();
                };
                var written = page();
                // Carriage returns are removed, so the check does not depend on line endings.
                Assert.Contains("body { background: #000000; color: #FFFFFF; }\n        a { color: #1BA1E2; }", written.Replace("\r", ""));

                // Written again with shorter colours, nothing of the longer file stays behind.
                App.SaveAssetsToStorage("#000000000000", "#FFFFFFFFFFFF", "#1BA1E21BA1E2");
                // The result is compared with the first text, so any bytes left over from the
                // longer write would make it differ.
                App.SaveAssetsToStorage("#000000", "#FFFFFF", "#1BA1E2");
                Assert.Equal(written, page());
            }
        }
    }
}
