/*
 * Records usage analytics and queues error reports for upload. ActionTriggered and LogNavigate
 * build AnalyticsEvent hits and hand them to the Log delegate, which EnsureLog imports when it is
 * still null. ErrorTriggered queues error elements in errorsTemp and, when online, SendErrors
 * posts the whole queue as XML, removing the sent elements only after a successful upload;
 * SendStats does the same for statsTemp. SaveToStorage and LoadFromStorage carry both queues
 * across runs in one isolated storage file. The constructor must run first, since it sets the
 * static deviceId that error uploads encode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using EvsaVia.Composition;
using NExtensions;
using Microsoft.Devices;
using Microsoft.WebAnalytics;
using Microsoft.WebAnalytics.Data;

namespace EvsaVia.Model
{
    [Export]
    public class Stats
    {
        public const string HtmlViewAction = "HtmlView";
        public const string LaunchAction = "Launch";
        const string errorStatsFileName = "errorStats";
		/// <summary>
		/// Set by every constructor call and shared by all instances; SendErrors and OpenOrCreate
		/// Base64-encode it.
		/// </summary>
		static byte[] deviceId;
		static string _productId;
		/// <summary>
		/// Pending error elements. Outside loading, each read or write of this list locks on the
		/// list itself, and that includes the upload completion handler.
		/// </summary>
		List<XElement> errorsTemp = new List<XElement>();
		/// <summary>
		/// Used as the XML element name of the stats queue, both in the saved file and in the
		/// uploaded document.
		/// </summary>
		const string statsFileName = "stats";
		List<XElement> statsTemp = new List<XElement>();

        public const string PostViewAction = "ViewPost";
        public const string ViewImage = "ViewImage";

        public Stats()
        {
            // The "as" cast yields null when the value is not a byte array, and a null deviceId
            // makes the later Base64 encoding throw.
            deviceId = Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[];
            // What an earlier run saved stays queued until it is sent.
            LoadFromStorage();
        }

        public static string ProductId
        {
            get
            {
                // Cached in a static field; the manifest is read again only while the cached value
                // is null or empty.
                if (string.IsNullOrEmpty(_productId))
                {
                    try
                    {
                        var xml = Application.GetResourceStream(new Uri("WMAppManifest.xml", UriKind.Relative)).Stream;
                        var xmlElement = System.Xml.Linq.XDocument.Load(xml);
                        var descendant = xmlElement.Root.Descendants().First();

                        _productId = (string)descendant.Attribute("ProductID");

                        // Drops the first character and keeps the next 36, so the attribute must
                        // be at least 37 characters long or Substring throws and the catch
                        // applies.
                        _productId = _productId.Substring(1, 36);
                    }
                    catch
                    {
                        // Any failure above falls back to the entry point assembly name. Examples
                        // are a missing resource, a missing attribute (whose null then fails in
                        // Substring) or a value that is too short.
                        _productId = Deployment.Current.EntryPointAssembly;
                    }
                }
                return _productId;
            }
        }

        [Import("Log")]
        public Action<AnalyticsEvent> Log { get; set; }

        public void ActionTriggered(string actionType, string info = null)
        {
            EnsureLog();

            // NavigationState joins the product id, the escaped title and the action: product P,
            // title "My App" and action Launch give "P/My%20App/Launch", and a null title becomes
            // %20.
            var analyticsEvent = new AnalyticsEvent
                                 {
                                     AppName = Configuration.Instance.AppId,
                                     HitType = HitType.Event,
                                     Name = actionType,
                                     ObjectType = info,
                                     NavigationState = ProductId + "/" + Uri.EscapeUriString(Configuration.Instance.Title ?? " ") + "/" + actionType,
                                 };
            Log(analyticsEvent);
        }

        /// <summary>
        /// Copies the name, attributes and child elements recursively, but not text or other nodes.
        /// The error elements that ErrorTriggered builds carry only attributes, so they survive the
        /// copy intact.
        /// </summary>
        public XElement Clone(XElement element)
        {
            var newElement = new XElement(element.Name);
            foreach (var attribute in element.Attributes())
            {
                newElement.Add(new XAttribute(attribute.Name, attribute.Value));
            }
            foreach (var item in element.Elements())
            {
                newElement.Add(Clone(item));
            }
            return newElement;
        }

        public void ErrorTriggered(string message)
        {
            // Without an error URL, the error is dropped rather than queued.
            if (Configuration.Instance == null || string.IsNullOrEmpty(Configuration.Instance.StatsErrorUrl))
                return;

            // Time is recorded in UTC.
            var error = new XElement("error",
                new XAttribute("Message", message),
                new XAttribute("Time", DateTime.Now.ToUniversalTime()));

            lock (errorsTemp)
            {
                errorsTemp.Add(error);

                // The whole queue is sent, not just this error. The lock is held only while the
                // upload starts, because UploadStringAsync returns at once; the completion handler
                // takes the same lock to remove the sent items.
                if (ApplicationViewModel.Instance.IsOnline) 
                    SendErrors(errorsTemp.ToArray());
            }
        }

        public void LoadFromStorage()
        {
            using (var userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // With no saved file there is nothing to restore, and both queues stay as they
                // are.
                if (!userStore.FileExists("statsdata")) 
                    return;

                using (var isolatedFile = userStore.OpenFile("statsdata", FileMode.Open))
                {
                    var element = XDocument.Load(isolatedFile);

                    // Expects the layout SaveToStorage writes: a statsdata root holding a stats
                    // element and an errors element. If either is missing, Element returns null
                    // and the loop throws.
                    foreach (var stat in element.Root.Element(statsFileName).Elements())
                    {
                        statsTemp.Add(Clone(stat));
                    }
                    foreach (var error in element.Root.Element("errors").Elements())
                    {
                        errorsTemp.Add(Clone(error));
                    }
                }
            }
        }

        /// <summary>
        /// Item1 is the page navigated from and becomes the referrer; Item2 is the page navigated
        /// to. As in ActionTriggered, a null Title is replaced by a single space.
        /// </summary>
        public void LogNavigate(Tuple<Uri, Uri> navigationLog)
        {
            EnsureLog();

            // Convert.ToString of a null Uri gives an empty string, which leaves the path ending
            // in a slash. TrimStart turns "/MainPage.xaml" into "MainPage.xaml".
            var analyticsEvent = new AnalyticsEvent
                                 {
                                     AppName = Configuration.Instance.AppId,
                                     HitType = HitType.PageView,
                                     NavigationState = ProductId + "/" + Uri.EscapeUriString(Configuration.Instance.Title ?? " ") + "/" + Convert.ToString(navigationLog.Item2).TrimStart('/'),
                                     Referrer = ProductId + "/" + Uri.EscapeUriString(Configuration.Instance.Title ?? " ") + "/" + Convert.ToString(navigationLog.Item1).TrimStart('/')
                                 };
            Log(analyticsEvent);
        }

        public void SaveToStorage()
        {
            using (var userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var fileStream = userStore.OpenFile("statsdata", FileMode.OpenOrCreate))
                {
                    // Copies are added, so the queued elements themselves get no parent from this
                    // document.
                    var doc = new XDocument(new XElement("statsdata"));
                    var stats = new XElement(statsFileName);
                    var errors = new XElement("errors");
                    doc.Root.Add(stats);
                    doc.Root.Add(errors);
                    foreach (var stat in statsTemp)
                    {
                        stats.Add(Clone(stat));
                    }
                    lock (errorsTemp)
                    {
                        foreach (var error in errorsTemp)
                        {
                            errors.Add(Clone(error));
                        }
                    }
                    doc.Save(fileStream);
                    // OpenOrCreate keeps the old file length, so the stream is cut at the end of
                    // what was just written. Otherwise a shorter document would be followed by
                    // leftover bytes of the previous one and would fail to load.
                    fileStream.SetLength(fileStream.Position);
                }
            }
        }

        public void SendErrors()
        {
            lock (errorsTemp)
            {
                // Sends only when online; otherwise the queue is kept for a later call.
                if (ApplicationViewModel.Instance.IsOnline)
                    SendErrors(errorsTemp.ToArray());
            }
        }

        public void SendErrors(XElement[] errors)
        {
            // Returns without sending when no error URL is set or there is nothing to send.
            if (Configuration.Instance == null || string.IsNullOrEmpty(Configuration.Instance.StatsErrorUrl) || errors == null || errors.Length == 0)
                return;

            // Uploads made from the emulator carry IsTest=true.
            var isTest = Microsoft.Devices.Environment.DeviceType == DeviceType.Emulator;

            var xdoc = new System.Xml.Linq.XDocument();

			// deviceId must already be set by the constructor, because Convert.ToBase64String
			// throws ArgumentNullException on null.
			xdoc.Add(new XElement("errors",
				new XAttribute("IsTest", isTest),
				new XAttribute("DeviceId", Convert.ToBase64String(deviceId)),
				new XAttribute("Version", Assembly.GetExecutingAssembly().ToString())));

			// Queued elements without a parent are attached directly, while ones already attached
			// to an earlier upload document are copied by XContainer.Add. Removal below still
			// works because it uses the original references from the array.
			xdoc.Root.Add(errors);

			var wc = new WebClient();
            wc.UploadStringCompleted += (s, e) =>
				{
					if (e.Error == null)
					{
						lock (errorsTemp)
						{
							// Remove sent items
							foreach (var item in errors)
							{
								errorsTemp.Remove(item);
							}
						}
					}
				};

            // The URL setting is a format string whose {0} receives AppId; a failed upload leaves
            // the errors queued for the next attempt.
            wc.UploadStringAsync(new Uri(string.Format(Configuration.Instance.StatsErrorUrl, Configuration.Instance.AppId)), xdoc.ToString());
        }

        public void SendStats(XElement[] stats)
        {
            if (Configuration.Instance == null || string.IsNullOrEmpty(Configuration.Instance.StatsUrl))
                return;

            var xdoc = new System.Xml.Linq.XDocument();
            xdoc.Add(new XElement(statsFileName, new XAttribute("Version", Assembly.GetExecutingAssembly().ToString())));

            // There is no empty check here, so a null or empty array still posts a stats element
            // holding only its Version attribute.
            xdoc.Root.Add(stats);

            var wc = new WebClient();
            wc.UploadStringCompleted += (s, e) =>
            {
                if (e.Error == null)
                {
                    // Removal is by reference, so elements added to statsTemp during the upload
                    // stay queued.
                    lock (statsTemp)
                    {
                        // Remove sent items
                        foreach (var item in stats)
                        {
                            statsTemp.Remove(item);
                        }
                    }
                }
            };

            wc.UploadStringAsync(new Uri(string.Format(Configuration.Instance.StatsUrl, Configuration.Instance.AppId)), xdoc.ToString());
        }

        void EnsureLog()
        {
            // The import is attempted only while Log is null, so a delegate that is already set is
            // kept.
            if (Log!=null)
                return;
            Microsoft.WebAnalytics.CompositionInitializerEx.SatisfyImports(this, false);
        }

        IsolatedStorageFileStream OpenOrCreate(string fileName)
        {
            using (var userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userStore.FileExists(fileName))
                {
                    return userStore.OpenFile(fileName, FileMode.OpenOrCreate);
                }
                else
                {
                    var logFile = userStore.OpenFile(fileName, FileMode.OpenOrCreate);
                    var logDoc = new XDocument();
                    // A new file is seeded with a root element named after the file and carrying
                    // the Base64 device id. The stream is then rewound so the caller reads that
                    // document from the start.
                    logDoc.Add(new XElement(fileName, new XAttribute("DeviceId", Convert.ToBase64String(deviceId))));

                    var stream = new StreamWriter(logFile);
                    stream.Write(logDoc);
                    stream.Flush();
                    logFile.Position = 0;
                    return logFile;
                }
            }
        }
    }
}
