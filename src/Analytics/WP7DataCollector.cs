/*
 * Exports, through MEF, an analytics collector that keeps the base collector's Title equal to the
 * AppId of the current configuration. Title is set when the collector initializes and set again
 * whenever Configuration.Instance is replaced.
 */
namespace EvsaVia.Analytics
{
    using System;
    using System.IO.IsolatedStorage;
    using System.Resources;
    using Microsoft.Phone.Info;
    using Microsoft.WebAnalytics;
    using Microsoft.WebAnalytics.Data;
    using EvsaVia.Model;
    using System.ComponentModel.Composition;

    [Export(typeof(Microsoft.WebAnalytics.Contracts.IDataCollector))]
    public class WP7DataCollector : Microsoft.WebAnalytics.WP7DataCollector
    {
        public WP7DataCollector()
        {
            // The static event holds a delegate to this instance, so the collector stays reachable
            // for the life of the app.
            Configuration.NewConfiguration += Configuration_NewConfiguration;
        }
	
        [Export("Log")]
        public new void Log(AnalyticsEvent logEvent)
        {
            base.Log(logEvent);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            Title = Configuration.Instance.AppId;
        }

        private void Configuration_NewConfiguration(object sender, EventArgs e)
        {
            Title = Configuration.Instance.AppId;
        }
    }
}
