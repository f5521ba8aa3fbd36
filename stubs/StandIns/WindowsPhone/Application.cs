// Windows Phone platform stand-in (the host): the application object with its resources, its
// package folder and its unhandled-error event, the deployment with its UI thread, the lifetime
// service contract and the message box. The host (stubs/PhoneHost, or a test) creates the
// Application and fills it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        /// <param name="packageFolder">The folder that holds the files of the app package.</param>
        public Application(string packageFolder)
        {
            PackageFolder = packageFolder;
            Resources = new ResourceDictionary();
            Current = this;
        }

        public static Application Current { get; private set; }

        public string PackageFolder { get; private set; }

        public ResourceDictionary Resources { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Raised by the UI thread for work that threw; true when a handler marked it handled.
        /// </summary>
        internal bool RaiseUnhandledException(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
            if (UnhandledException != null)
                UnhandledException(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Opens a file of the app package by its relative URI; null when the package has none.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var path = Path.Combine(Current.PackageFolder, uriResource.OriginalString.TrimStart('/'));
            if (!File.Exists(path))
                return null;
            return new StreamResourceInfo(File.OpenRead(path));
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public class ResourceDictionary
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();

        public object this[object key]
        {
            get
            {
                lock (items)
                {
                    object value;
                    return items.TryGetValue(key, out value) ? value : null;
                }
            }
            set
            {
                lock (items)
                    items[key] = value;
            }
        }

        public void Add(object key, object value)
        {
            lock (items)
                items.Add(key, value);
        }

        public void Remove(object key)
        {
            lock (items)
                items.Remove(key);
        }
    }

    public class Style
    {
    }

    public class AssemblyPart
    {
        public string Source { get; set; }
    }

    /// <summary>
    /// The running deployment: its UI thread, the name of its entry point assembly and the parts
    /// of its package.
    /// </summary>
    public class Deployment
    {
        static readonly Deployment current = new Deployment();

        Deployment()
        {
            Dispatcher = new Dispatcher();
            Parts = new List<AssemblyPart>();
        }

        public static Deployment Current
        {
            get { return current; }
        }

        public Dispatcher Dispatcher { get; private set; }

        public string EntryPointAssembly { get; set; }

        public List<AssemblyPart> Parts { get; private set; }
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class ApplicationServiceContext
    {
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    /// <summary>
    /// Prints each message, keeps it in Shown and answers what the host was told to answer.
    /// </summary>
    public static class MessageBox
    {
        static MessageBox()
        {
            Answer = MessageBoxResult.OK;
            Shown = new List<string>();
        }

        public static MessageBoxResult Answer { get; set; }

        public static List<string> Shown { get; private set; }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            lock (Shown)
                Shown.Add(messageBoxText);
            Console.WriteLine("[MessageBox] " + caption + ": " + messageBoxText);
            return button == MessageBoxButton.OK ? MessageBoxResult.OK : Answer;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        /// <summary>
        /// The program never runs inside a designer here.
        /// </summary>
        public static bool IsInDesignTool
        {
            get { return false; }
        }
    }
}
