// Windows Phone platform stand-in (the host): the application service state, the launchers (which
// record and print what they would open), the device's id, type and network, the schedulers and
// the toolkit's transition contract.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            State = new Dictionary<string, object>();
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IDictionary<string, object> State { get; private set; }

        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// Every launcher shown, in order.
    /// </summary>
    public static class TaskLog
    {
        static readonly List<object> shown = new List<object>();

        public static object[] Shown
        {
            get { lock (shown) return shown.ToArray(); }
        }

        internal static void Add(object task, string description)
        {
            lock (shown)
                shown.Add(task);
            Console.WriteLine("[" + task.GetType().Name + "] " + description);
        }
    }

    [Flags]
    public enum MediaPlaybackControls
    {
        None = 0,
        Pause = 1,
        Stop = 2,
        Volume = 4,
        Skip = 8
    }

    public class MediaPlayerLauncher
    {
        public MediaPlaybackControls Controls { get; set; }
        public Uri Media { get; set; }

        public void Show()
        {
            TaskLog.Add(this, Convert.ToString(Media));
        }
    }

    public class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            TaskLog.Add(this, URL);
        }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }

        public void Show()
        {
            TaskLog.Add(this, To);
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>
        /// DeviceUniqueId is a 20-byte id of this machine; other properties are unknown.
        /// </summary>
        public static object GetValue(string propertyName)
        {
            // The id is the SHA-1 of the machine name, so it has the phone's 20 bytes and stays
            // the same on every run on one machine, but it comes from no device hardware.
            if (propertyName == "DeviceUniqueId")
                return SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
            throw new ArgumentOutOfRangeException("propertyName", propertyName);
        }
    }
}

namespace Microsoft.Devices
{
    public enum DeviceType
    {
        Device,
        Emulator
    }

    public static class Environment
    {
        /// <summary>
        /// This host plays the phone, so the program runs on an emulator.
        /// </summary>
        public static DeviceType DeviceType
        {
            // Always Emulator here, unlike a real phone, where this gives Device.
            get { return DeviceType.Emulator; }
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None,
        Ethernet,
        Wireless80211
    }

    public static class NetworkInterface
    {
        /// <summary>
        /// The machine's network seen as the phone's Wi-Fi; None when no network is available.
        /// </summary>
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                // Any available network counts as Wi-Fi here, while the phone reports the kind of
                // connection it actually has, such as mobile broadband.
                return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable()
                    ? NetworkInterfaceType.Wireless80211
                    : NetworkInterfaceType.None;
            }
        }
    }
}

namespace Microsoft.Phone.Reactive
{
    public abstract class Scheduler
    {
        /// <summary>
        /// Runs work on the UI thread.
        /// </summary>
        public static readonly Scheduler Dispatcher = new DispatcherScheduler();

        public static readonly Scheduler ThreadPool = new ThreadPoolScheduler();

        public IDisposable Schedule(Action action)
        {
            return Schedule(action, TimeSpan.Zero);
        }

        public IDisposable Schedule(Action action, TimeSpan dueTime)
        {
            var cancel = new CancellationTokenSource();
            Task.Delay(dueTime, cancel.Token).ContinueWith(_ => Run(action), cancel.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
            return cancel;
        }

        protected abstract void Run(Action action);

        class DispatcherScheduler : Scheduler
        {
            protected override void Run(Action action)
            {
                Deployment.Current.Dispatcher.BeginInvoke(action);
            }
        }

        class ThreadPoolScheduler : Scheduler
        {
            protected override void Run(Action action)
            {
                action();
            }
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public interface ITransition
    {
    }
}
