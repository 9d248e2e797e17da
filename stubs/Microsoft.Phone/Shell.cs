// Stand-in for the phone SDK's shell, scheduler, tasks and network state (Microsoft.Phone.*).
// Pinned tiles and registered scheduled tasks are the phone's own state: kept in a file of the
// real isolated storage, so they outlive the process as on a phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Portable.Xaml.Markup;

namespace Microsoft.Phone.Shell
{
    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        /// <summary>
        /// Buttons takes any number of entries in this stub, while the phone's application bar
        /// holds at most four icon buttons.
        /// </summary>
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
        internal void RaiseActivated() => Activated?.Invoke(this, new ActivatedEventArgs());
        internal void RaiseDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
    }

    public class ProgressIndicator
    {
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }
        public string Text { get; set; }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty ProgressIndicatorProperty = new DependencyProperty("ProgressIndicator");

        public static ProgressIndicator GetProgressIndicator(DependencyObject element) => (ProgressIndicator)element.GetValue(ProgressIndicatorProperty);
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
        public string BackTitle { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public string BackContent { get; set; }
    }

    /// <summary>A pinned secondary tile, found again by its navigation URI.</summary>
    public sealed class ShellTile
    {
        private ShellTile(XElement element)
        {
            NavigationUri = new Uri((string)element.Attribute("NavigationUri"), UriKind.Relative);
            Title = (string)element.Attribute("Title");
            BackContent = (string)element.Attribute("BackContent");
        }

        public Uri NavigationUri { get; }

        internal string Title { get; }
        internal string BackContent { get; }

        /// <summary>
        /// Only secondary tiles are listed here, whereas on the phone the first of the active tiles
        /// is the application's own tile.
        /// </summary>
        public static IEnumerable<ShellTile> ActiveTiles => PhoneState.Read("Tile").Select(e => new ShellTile(e)).ToList();

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            PhoneState.Change(state =>
            {
                if (state.Elements("Tile").Any(e => (string)e.Attribute("NavigationUri") == navigationUri.OriginalString))
                {
                    throw new InvalidOperationException("Tiles can only be created once for each navigation URI.");
                }
                var tile = new XElement("Tile", new XAttribute("NavigationUri", navigationUri.OriginalString));
                Write(tile, initialData);
                state.Add(tile);
            });
        }

        public void Update(ShellTileData data) => PhoneState.Change(state => Write(Find(state), data));

        public void Delete() => PhoneState.Change(state => Find(state)?.Remove());

        private XElement Find(XElement state) => state.Elements("Tile").FirstOrDefault(e => (string)e.Attribute("NavigationUri") == NavigationUri.OriginalString);

        /// <summary>
        /// Only Title and BackContent are stored, and background images, Count and BackTitle are
        /// dropped. A null title or back content removes the stored value, unlike the phone, where
        /// Update leaves properties that are not set as they were.
        /// </summary>
        private static void Write(XElement tile, ShellTileData data)
        {
            var standard = data as StandardTileData;
            tile.SetAttributeValue("Title", data.Title);
            tile.SetAttributeValue("BackContent", standard?.BackContent);
        }
    }

    /// <summary>The phone's own file of pinned tiles and scheduled tasks, beside the app's isolated storage.</summary>
    internal static class PhoneState
    {
        private const string FileName = "Phone.State.xml";
        private static readonly object Lock = new object();

        internal static List<XElement> Read(string kind)
        {
            lock (Lock) return Load().Elements(kind).ToList();
        }

        internal static void Change(Action<XElement> change)
        {
            lock (Lock)
            {
                var state = Load();
                change(state);
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = store.CreateFile(FileName))
                {
                    state.Save(stream);
                }
            }
        }

        private static XElement Load()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return new XElement("Phone");
                using (var stream = store.OpenFile(FileName, FileMode.Open))
                {
                    return XElement.Load(stream);
                }
            }
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    using Microsoft.Phone.Shell;

    public enum AgentExitReason
    {
        None,
        Completed,
        Aborted,
        MemoryQuotaExceeded,
        ExecutionTimeExceeded,
        UnhandledException,
        Terminated
    }

    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
            ExpirationTime = DateTime.Now.AddDays(14);
        }

        public string Name { get; }
        public DateTime ExpirationTime { get; set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name)
        {
        }

        public string Description { get; set; }
        public AgentExitReason LastExitReason { get; internal set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    /// <summary>Registered actions live in the phone's state, so the next run of the phone finds them.</summary>
    public static class ScheduledActionService
    {
        public static ScheduledAction Find(string name) => All().FirstOrDefault(a => a.Name == name);

        public static void Add(ScheduledAction action)
        {
            // Add accepts only a PeriodicTask here and throws InvalidCastException for any other
            // action. The phone also schedules other kinds, such as ResourceIntensiveTask.
            var task = (PeriodicTask)action;
            PhoneState.Change(state =>
            {
                if (state.Elements("Task").Any(e => (string)e.Attribute("Name") == task.Name))
                {
                    throw new InvalidOperationException("A scheduled action named " + task.Name + " already exists.");
                }
                state.Add(new XElement("Task", new XAttribute("Name", task.Name), new XAttribute("Description", task.Description ?? ""),
                    new XAttribute("ExpirationTime", task.ExpirationTime), new XAttribute("LastExitReason", task.LastExitReason)));
            });
        }

        public static void Remove(string name) => PhoneState.Change(state => state.Elements("Task").Where(e => (string)e.Attribute("Name") == name).Remove());

        internal static List<PeriodicTask> All() => PhoneState.Read("Task").Select(e => new PeriodicTask((string)e.Attribute("Name"))
        {
            Description = (string)e.Attribute("Description"),
            ExpirationTime = (DateTime)e.Attribute("ExpirationTime"),
            LastExitReason = Enum.Parse<AgentExitReason>((string)e.Attribute("LastExitReason"))
        }).ToList();

        internal static void SetLastExitReason(string name, AgentExitReason reason) =>
            PhoneState.Change(state => state.Elements("Task").Where(e => (string)e.Attribute("Name") == name).ToList().ForEach(e => e.SetAttributeValue("LastExitReason", reason)));
    }

    /// <summary>The base of a background agent: the phone calls OnInvoke and waits for NotifyComplete.</summary>
    public abstract class ScheduledTaskAgent
    {
        internal readonly System.Threading.ManualResetEventSlim Completed = new System.Threading.ManualResetEventSlim();

        protected virtual void OnInvoke(ScheduledTask task)
        {
        }

        protected void NotifyComplete() => Completed.Set();

        internal void Invoke(ScheduledTask task) => OnInvoke(task);
    }
}

namespace Microsoft.Phone.Tasks
{
    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// Show writes the mail to the console and returns at once, where the phone opens its mail
        /// composer and sends the app to the background. MarketplaceReviewTask does the same with
        /// its review page.
        /// </summary>
        public void Show() => Console.WriteLine("[e-mail] To: {0}{3}Subject: {1}{3}{2}", To, Subject, Body, Environment.NewLine);
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show() => Console.WriteLine("[marketplace] the review page of this app");
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None,
        Wireless80211,
        Ethernet,
        MobileBroadbandGsm
    }

    public static class NetworkInterface
    {
        /// <summary>Connected by default; the phone stand-in sets None as the phone's airplane mode does.</summary>
        public static NetworkInterfaceType NetworkInterfaceType { get; set; } = NetworkInterfaceType.Wireless80211;
    }
}
