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
        public void TheIoCServiceSatisfiesTheImportsWithTheProgramsOwnParts()
        {
            Assert.NotNull(IoC.Container);
            Assert.IsType<ErrorHandler>(App.ErrorHandler);
            Assert.Same(IoC.Container.GetExportedValue<DownloadManager>(), App.DownloadManager);
            Assert.Same(IoC.Container.GetExportedValue<Prioritizer>(), App.DownloadManager.Prioritizer);
            Assert.IsType<WP7DataCollector>(App.Stats.Log.Target);
            Assert.Equal("evsavia-demo", Configuration.Instance.AppId);
        }
    }
}
