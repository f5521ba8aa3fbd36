/*
 * Tests the analytics path. Actions and navigations become events in the collector that the
 * container exports, with a state made of a fixed identifier, the title and the path. An error
 * thrown on the UI thread is saved to the "statsdata" file. A fresh Stats object then picks up the
 * saved error on the next launch, sends it and empties the saved list. Shared Configuration and
 * App.Stats are restored in finally blocks.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using EvsaVia.Composition;
using EvsaVia.Model;
using Microsoft.WebAnalytics;
using Microsoft.WebAnalytics.Contracts;
using Microsoft.WebAnalytics.Data;
using PhoneHost;
using Xunit;

namespace EvsaVia.Tests
{
    public class StatsTests : ProgramTest
    {
        public StatsTests(ProgramFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ActionsAndNavigationsReachTheAnalyticsLog()
        {
            var collector = (WP7DataCollector)IoC.Container.GetExportedValue<IDataCollector>();
            // Only the events logged after this count are checked.
            var before = collector.Events.Count;

            // An action is logged as an event hit whose state ends with the action's name.
            App.Stats.ActionTriggered(Stats.LaunchAction);
            // A navigation is logged as a page view: the target forms the state and the source the
            // referrer, each under the same prefix.
            App.Stats.LogNavigate(Tuple.Create(new Uri("/Views/Main.xaml", UriKind.Relative), new Uri("/Views/Posts.xaml?action=all", UriKind.Relative)));

            var events = collector.Events.Skip(before).ToArray();
            Assert.Equal("evsavia-demo", collector.Title);
            Assert.Equal(HitType.Event, events[0].HitType);
            Assert.Equal("8c5d4a1e-3b7f-4e2a-9d61-5f0c2b7a9e13/EvsaVia/Launch", events[0].NavigationState);
            Assert.Equal(HitType.PageView, events[1].HitType);
            Assert.Equal("8c5d4a1e-3b7f-4e2a-9d61-5f0c2b7a9e13/EvsaVia/Views/Posts.xaml?action=all", events[1].NavigationState);
            Assert.Equal("8c5d4a1e-3b7f-4e2a-9d61-5f0c2b7a9e13/EvsaVia/Views/Main.xaml", events[1].Referrer);

            // Without a title, the title segment is a space, as for actions.
            var title = Configuration.Instance.Title;
            Configuration.Instance.Title = null;
            try
            {
                App.Stats.LogNavigate(Tuple.Create(new Uri("/Views/Main.xaml", UriKind.Relative), new Uri("/Views/Tweets/Tweets.xaml", UriKind.Relative)));
            }
            finally
            {
                Configuration.Instance.Title = title;
            }
            Assert.Equal("8c5d4a1e-3b7f-4e2a-9d61-5f0c2b7a9e13/%20/Views/Tweets/Tweets.xaml", collector.Events.Last().NavigationState);
        }

        /// <summary>
        /// Reads the errors element of the saved analytics XML.
        /// </summary>
        static XElement[] SavedErrors()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var file = store.OpenFile("statsdata", FileMode.Open))
                return XDocument.Load(file).Root.Element("errors").Elements().ToArray();
        }

        [Fact]
        public void ErrorsOnTheUIThreadStayQueuedUntilTheNextStartSendsThem()
        {
            var received = Path.Combine(Fixture.WebData, "stats.service.example", "errors", "evsavia-demo");
            var errorUrl = Configuration.Instance.StatsErrorUrl;
            var running = App.Stats;
            // An address that does not answer, so the error cannot be sent and stays saved.
            Configuration.Instance.StatsErrorUrl = "http://127.0.0.1:1/errors/{0}";
            try
            {
                // Thrown inside the dispatcher, so the app's UI error handling catches it.
                Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException("first failure"); });
                // The error is saved and the UI thread goes on running work.
                WaitFor(() => SavedErrors().Any(e => ((string)e.Attribute("Message")).StartsWith("System.InvalidOperationException: first failure")));

                // The next start: its container creates the stats anew, from the saved data.
                OnUI(() => App.Stats = new Stats());
                // The working address is restored before the launch, so that the next start can
                // send.
                Configuration.Instance.StatsErrorUrl = errorUrl;
                // The launch sends the saved errors to the error address under the app id.
                Phone.Launch();

                // The stand-in may still be writing the posted file.
                WaitFor(() => Directory.Exists(received) && Directory.GetFiles(received).Length == 1 && new FileInfo(Directory.GetFiles(received)[0]).Length > 0);
                var sent = XDocument.Load(Directory.GetFiles(received).Single()).Root;
                // The sent report is marked as a test.
                Assert.Equal("true", (string)sent.Attribute("IsTest"));
                Assert.StartsWith("System.InvalidOperationException: first failure", (string)sent.Element("error").Attribute("Message"));
                // Sending finishes asynchronously, so the saving is repeated until the saved list
                // comes back empty.
                WaitFor(() =>
                {
                    App.Stats.SaveToStorage();
                    return SavedErrors().Length == 0;
                });
            }
            finally
            {
                Configuration.Instance.StatsErrorUrl = errorUrl;
                OnUI(() => App.Stats = running);
            }
        }
    }
}
