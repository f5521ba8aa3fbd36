// Stand-in for Microsoft.WebAnalytics (the analytics service is not rebuilt): the event, the data
// collector that keeps and prints what it is given, and the import helper.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Microsoft.WebAnalytics.Data;

namespace Microsoft.WebAnalytics.Data
{
    public enum HitType
    {
        PageView,
        Event
    }

    public class AnalyticsEvent
    {
        public string AppName { get; set; }
        public HitType HitType { get; set; }
        public string Name { get; set; }
        public string NavigationState { get; set; }
        public string ObjectType { get; set; }
        public string Referrer { get; set; }
    }
}

namespace Microsoft.WebAnalytics.Contracts
{
    public interface IDataCollector
    {
    }
}

namespace Microsoft.WebAnalytics
{
    public class WP7DataCollector : Contracts.IDataCollector
    {
        bool initialized;

        public WP7DataCollector()
        {
            Events = new List<AnalyticsEvent>();
        }

        /// <summary>
        /// Every event logged, standing for what the analytics server would receive.
        /// </summary>
        public List<AnalyticsEvent> Events { get; private set; }

        public string Title { get; set; }

        public void Log(AnalyticsEvent logEvent)
        {
            lock (Events)
            {
                if (!initialized)
                {
                    initialized = true;
                    OnInitialize();
                }
                Events.Add(logEvent);
            }
            Console.WriteLine("[Analytics] " + Title + " " + logEvent.HitType + " " + logEvent.NavigationState);
        }

        protected virtual void OnInitialize()
        {
        }
    }

    public static class CompositionInitializerEx
    {
        /// <summary>
        /// Satisfies the part's imports from the parts of its own assembly.
        /// </summary>
        public static void SatisfyImports(object part, bool throwOnError)
        {
            try
            {
                AttributedModelServices.SatisfyImportsOnce(new CompositionContainer(new AssemblyCatalog(part.GetType().Assembly)), part);
            }
            catch (CompositionException)
            {
                if (throwOnError)
                    throw;
            }
        }
    }
}
