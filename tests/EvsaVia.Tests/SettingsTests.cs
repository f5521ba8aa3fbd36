/*
 * Tests the settings page: the refresh choices it offers, and how saving settings applies them and
 * writes them to storage. It also tests that clearing the cache asks first and then deletes stored
 * posts. The changed values of the shared Configuration and MessageBox are set before each action,
 * and Configuration is restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EvsaVia.Model;
using EvsaVia.Views.Settings;
using NExtensions.Phone;
using Xunit;

namespace EvsaVia.Tests
{
    public class SettingsTests : ProgramTest
    {
        public SettingsTests(ProgramFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TheSettingsPageListsTheChoicesWithTheConfiguredInterval()
        {
            var minutes = new[] { 15, 30, 60, 120, 240 }.Select(m => TimeSpan.FromMinutes(m));
            // Five fixed minute choices, followed by TimeSpan.MaxValue.
            Assert.Equal(minutes.Concat(new[] { TimeSpan.MaxValue }), new SettingsViewModel().RefreshIntervals);

            // A configured interval outside the list is inserted in order: 45 minutes lands
            // between 30 and 60 at index 2, which makes seven choices.
            Configuration.Instance.Refresh = TimeSpan.FromMinutes(45);
            try
            {
                var vm = new SettingsViewModel();
                Assert.Equal(TimeSpan.FromMinutes(45), vm.RefreshIntervals[2]);
                Assert.Equal(7, vm.RefreshIntervals.Length);
                Assert.Equal(new[] { KeepDuration.Days3, KeepDuration.Days7, KeepDuration.Weeks2, KeepDuration.Month1, KeepDuration.Always, KeepDuration.None }, vm.KeepDays);
                Assert.Equal(TimeSpan.FromMinutes(45), vm.RefreshInterval);
            }
            finally
            {
                Configuration.Instance.Refresh = TimeSpan.FromMinutes(30);
            }
        }

        [Fact]
        public void SavedSettingsApplyAndSurviveARestart()
        {
            UseFeeds(Fixture.Serve("ages.rss", Rss(RssItem("Recent", DateTime.Now.AddHours(-2)), RssItem("Old", DateTime.Now.AddDays(-10)))));
            var store = Refresh(2);

            // The page works on a copy of the stored settings state.
            var vm = new SettingsViewModel { State = new Dictionary<string, object>(App.Settings.State) };
            vm.KeepDuration = KeepDuration.Days7;
            vm.RefreshInterval = TimeSpan.FromHours(2);
            vm.CommentAuthor = "Ann";
            // Saving applies the keep duration to the stored posts at once: the 10-day-old post
            // goes and the 2-hour-old post stays.
            vm.DoSave();

            WaitFor(() => store.ItemStores[0].Items.Count == 1);
            Assert.Equal(KeepDuration.Days7, App.Settings.KeepDuration);
            // Reading the "settings" entry back from storage shows what the next start would load.
            var restarted = ApplicationSettings.CreateFromStorage<Settings>("settings");
            Assert.Equal(KeepDuration.Days7, restarted.KeepDuration);
            Assert.Equal(TimeSpan.FromHours(2), restarted.RefreshInterval);
            Assert.Equal("Ann", restarted.CommentAuthor);
        }

        [Fact]
        public void ClearingTheCacheAsksFirstAndDeletesOnlyOnOk()
        {
            var store = Refresh(5);
            var folder = FeedManager.GetStoreFullPath(store.ItemStores[0].Items[0]);
            var vm = new SettingsViewModel();

            // The preset answer decides the confirmation. With Cancel, the store object is left in
            // place.
            MessageBox.Answer = MessageBoxResult.Cancel;
            OnUI(() => vm.ClearCache.Execute(null));
            Assert.Same(store, App.RssStore);
            // The warning was shown exactly once.
            Assert.Equal(new[] { Resx.Instance.ClearCacheWarning }, TakeMessages());

            MessageBox.Answer = MessageBoxResult.OK;
            OnUI(() => vm.ClearCache.Execute(null));
            // With OK, the app gets a new store and the first post's folder is deleted. The feeds
            // are then downloaded again.
            Assert.NotSame(store, App.RssStore);
            Assert.False(FeedManager.Store.DirectoryExists(folder));
            WaitUntilOffline(App.RssStore, 5);
        }
    }
}
