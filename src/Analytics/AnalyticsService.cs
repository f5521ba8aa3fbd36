/*
 * Sends analytics hits by attaching a GoogleAnalytics behavior to a Canvas created here and, for
 * each tracked event, requesting the tracking image address the behavior left on the panel's first
 * child. The web property id comes from the current configuration, falling back to
 * GoogleAnalyticsId, and is reapplied whenever a new configuration is published. Started must run
 * first, since it creates the panel and behavior and subscribes the event handler.
 */
using System;
using System.Net;
using EvsaVia.Model;
using Google.WebAnalytics;
using Microsoft.WebAnalytics;
using Microsoft.WebAnalytics.Behaviors;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Controls;

namespace EvsaVia.Analytics
  {
  public class AnalyticsService: WebAnalyticsService,IApplicationLifetimeAware
    {
      static AnalyticsService()
        {
        // The constructor copies this value, so changing it affects only instances created
        // afterwards.
        DefaultGA = "UA-0000000-0";
        }
      private GoogleAnalytics googleAnalytics;
      private Panel panel;
      static AsyncCallback ms;
      public AnalyticsService()
        {
        GoogleAnalyticsId  = DefaultGA;
        // Subscribed before Started, so the null check in the handler skips configurations
        // published earlier; Started reads the configuration itself.
        Configuration.NewConfiguration += Configuration_NewConfiguration;
        }

      public static string DefaultGA
        {
        get;
        set;
        }

      public string GoogleAnalyticsId
        {
        get;
        set;
        }

      #region IApplicationLifetimeAware Members

      void IApplicationLifetimeAware.Exited ()
        {
        }

      void IApplicationLifetimeAware.Exiting ()
        {
        }

      void IApplicationLifetimeAware.Started ()
        {
        panel = new Canvas();
        googleAnalytics = new GoogleAnalytics ();
        Interaction.GetBehaviors (panel).Add (googleAnalytics);
        Events.TrackEvent += Events_TrackEvent;
        googleAnalytics.WebPropertyId = Configuration.Instance.GoogleAnalytics??GoogleAnalyticsId;
        }

      void IApplicationLifetimeAware.Starting ()
        {
        }

      #endregion
      void Configuration_NewConfiguration (object sender, EventArgs e)
        {
        if(googleAnalytics!=null)
          googleAnalytics.WebPropertyId = Configuration.Instance.GoogleAnalytics??GoogleAnalyticsId;
        }
      void Events_TrackEvent (object sender, AnalyticsEventArgs e)
        {
        // Expects an Image as the panel's first child; the casts throw otherwise.
        var img = (Image)panel.Children[0];
        var src = (BitmapImage)img.Source;
        if(src!=null)
          {
          var u = src.UriSource;
          if (u != null)
            {
            // The tracking image's address is requested directly, and the response is closed
            // unread, because the image is never shown on screen.
            var web = WebRequest.CreateHttp (u);
            web.BeginGetResponse (obj =>
              {
              try
                {
                web.EndGetResponse (obj).Close ();
                }
              catch (WebException)
                {
                }
              }, null);
            }
          // Clearing the source means a later event sends no request until a new source is set.
          img.Source = null;
          }
        }
      }
  }
