// Stand-in for the phone itself, doing the host's part: it starts the app on the UI thread, raises
// its lifetime events, navigates to the start page, passes on what the user types and prints the
// screen after each input. Nothing is drawn: the screen is printed as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace Phone
{
    public class Phone
    {
        /// <summary>The app installed on this phone.</summary>
        private const string AppAssembly = "Avalon.DualWeather";

        private readonly TextWriter _output;

        public Phone(TextWriter output)
        {
            _output = output;
            Dispatcher.Crashed = ex =>
            {
                _output.WriteLine("The app closed after an unhandled exception: " + ex);
                Crashed = Ended = true;
            };
        }

        public bool Ended { get; private set; }

        public bool Crashed { get; private set; }

        private static Dispatcher Ui => Deployment.Current.Dispatcher;

        private static PhoneApplicationFrame Frame => (PhoneApplicationFrame)Application.Current.RootVisual;

        private static PhoneApplicationPage Page => Frame.Content as PhoneApplicationPage;

        /// <summary>Launches the app, from its tile or, with a launch URI, from a pinned tile.</summary>
        public void Start(string launchUri)
        {
            Ui.Invoke(() =>
            {
                PopUp.Open.Clear();
                var startPage = (string)XDocument.Load("WMAppManifest.xml").Descendants("DefaultTask").Single().Attribute("NavigationPage");
                var appType = Assembly.Load(AppAssembly).GetTypes().Single(t => typeof(Application).IsAssignableFrom(t));
                Activator.CreateInstance(appType);
                PhoneApplicationService.Current.RaiseLaunching();
                // Only the query of a launch URI is kept, appended to the manifest's start page.
                // The phone navigates a pinned tile straight to its NavigationUri, page included.
                var query = launchUri != null && launchUri.Contains('?') ? launchUri.Substring(launchUri.IndexOf('?')) : "";
                Frame.Navigate(new Uri("/" + startPage + query, UriKind.Relative));
            });
            Show();
        }

        /// <summary>One line the user typed; prints the screen afterwards.</summary>
        public void Input(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : null;
            Ui.Invoke(() =>
            {
                var prompt = PopUp.Open.LastOrDefault();
                switch (words[0])
                {
                    case "exit":
                        PhoneApplicationService.Current.RaiseClosing();
                        Ended = true;
                        break;
                    case "ok" when prompt != null:
                        prompt.Answer(true, rest);
                        break;
                    case "cancel" when prompt != null:
                        prompt.Answer(false, rest);
                        break;
                    case "swipe" when prompt == null && int.TryParse(rest, out var index):
                        ((Pivot)Page.Content).SelectedIndex = index;
                        break;
                    case "network" when rest == "on" || rest == "off":
                        NetworkInterface.NetworkInterfaceType = rest == "on" ? NetworkInterfaceType.Wireless80211 : NetworkInterfaceType.None;
                        break;
                    case "deactivate":
                        PhoneApplicationService.Current.RaiseDeactivated();
                        break;
                    case "activate":
                        PhoneApplicationService.Current.RaiseActivated();
                        break;
                    default:
                        if (!Tap(prompt, line.Trim())) _output.WriteLine("Nothing on the screen answers \"" + line.Trim() + "\".");
                        break;
                }
            });
            if (!Ended) Show();
        }

        private static bool Tap(PopUp prompt, string text)
        {
            if (prompt != null)
            {
                var control = Controls((prompt as AboutPrompt)?.Body).FirstOrDefault(c => (c as ContentControl)?.Content as string == text);
                if (control is CheckBox box) box.IsChecked = box.IsChecked != true;
                else if (control is Button button) button.RaiseClick();
                return control != null;
            }
            var bar = Page.ApplicationBar;
            var item = bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(b => b.Text == text && b.IsEnabled);
            item?.RaiseClick();
            return item != null;
        }

        private static IEnumerable<object> Controls(object element)
        {
            if (element == null) yield break;
            yield return element;
            var children = element is StackPanel panel ? panel.Children.Cast<object>() : element is ContentControl content ? new[] { content.Content } : Enumerable.Empty<object>();
            foreach (var child in children.SelectMany(Controls)) yield return child;
        }

        /// <summary>Waits until the tray's loading indicator stops (10 s at most), then prints the screen.</summary>
        private void Show()
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            for (var idle = 0; idle < 3 && DateTime.UtcNow < until && !Ended;)
            {
                Thread.Sleep(50);
                var loading = false;
                Ui.Invoke(() => loading = Page != null && SystemTray.GetProgressIndicator(Page)?.IsIndeterminate == true);
                idle = loading ? 0 : idle + 1;
            }
            if (Ended) return;
            string screen = null;
            Ui.Invoke(() => screen = Screen());
            _output.Write(screen);
            _output.Flush();
        }

        private static string Screen()
        {
            var lines = new List<string> { "----------------------------------------" };
            var prompt = PopUp.Open.LastOrDefault();
            if (prompt != null)
            {
                lines.Add($"[{prompt.Title}] {prompt.Text}");
                Render((prompt as AboutPrompt)?.Body, lines);
                lines.Add(prompt.TakesText ? "(answer: ok <text> | cancel)" : "(answer: ok | cancel)");
                return string.Join(Environment.NewLine, lines) + Environment.NewLine;
            }
            var tray = SystemTray.GetProgressIndicator(Page);
            if (tray != null && tray.IsVisible && !string.IsNullOrEmpty(tray.Text)) lines.Add("Tray: " + tray.Text);
            Render(Page, lines);
            foreach (var button in Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>())
            {
                lines.Add($"App bar: {button.Text} ({button.IconUri?.OriginalString}){(button.IsEnabled ? "" : " disabled")}");
            }
            lines.Add("Menu: " + string.Join(", ", Page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text)));
            lines.AddRange(Tiles());
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        private static IEnumerable<string> Tiles() =>
            ShellTile.ActiveTiles.Select(tile => $"Tile: {tile.NavigationUri.OriginalString} \"{tile.Title}\" back: \"{tile.BackContent}\"");

        /// <summary>
        /// A background run, as the phone does it for a registered periodic task: creates the
        /// manifest's agent and invokes it with the task, then waits for NotifyComplete, 25 s at most.
        /// False when the agent did not complete.
        /// </summary>
        public bool RunAgent()
        {
            var task = ScheduledActionService.All().FirstOrDefault();
            if (task == null)
            {
                _output.WriteLine("No periodic task is registered.");
                return true;
            }
            var agentElement = XDocument.Load("WMAppManifest.xml").Descendants("BackgroundServiceAgent").Single();
            ScheduledTaskAgent agent = null;
            Ui.Invoke(() =>
            {
                new Application();
                agent = (ScheduledTaskAgent)Activator.CreateInstance(Assembly.Load((string)agentElement.Attribute("Source")).GetType((string)agentElement.Attribute("Type"), true));
                agent.Invoke(task);
            });
            var completed = agent != null && agent.Completed.Wait(TimeSpan.FromSeconds(25));
            _output.WriteLine(completed ? $"The agent for {task.Name} completed." : $"The agent for {task.Name} did not call NotifyComplete within 25 seconds.");
            ScheduledActionService.SetLastExitReason(task.Name, completed ? AgentExitReason.Completed : AgentExitReason.ExecutionTimeExceeded);
            foreach (var tile in Tiles()) _output.WriteLine(tile);
            return completed;
        }

        /// <summary>Writes what an element shows as lines of text, making templates' content for their data.</summary>
        private static void Render(object element, List<string> lines)
        {
            switch (element)
            {
                case null:
                    break;
                case Pivot pivot:
                    var headers = pivot.Items.Cast<object>().Select((item, i) => (i == pivot.SelectedIndex ? "*" : "") + Text(Instantiate(pivot.HeaderTemplate, item)));
                    lines.Add("Pivot: " + string.Join(" | ", headers));
                    var page = new List<string>();
                    Render(Instantiate(pivot.ItemTemplate, pivot.SelectedItem), page);
                    lines.AddRange(page.Select(l => "  " + l));
                    break;
                case TextBlock text:
                    if (!string.IsNullOrEmpty(text.Text)) lines.Add(text.Text);
                    break;
                case CheckBox box:
                    lines.Add($"[{(box.IsChecked == true ? "x" : " ")}] {box.Content}");
                    break;
                case Button button:
                    lines.Add($"[{button.Content}]");
                    break;
                case StackPanel panel when panel.Orientation == Orientation.Horizontal:
                    lines.Add(string.Concat(panel.Children.Select(Text)));
                    break;
                case StackPanel panel:
                    foreach (var child in panel.Children) Render(child, lines);
                    break;
                case ItemsControl items:
                    foreach (var item in items.Items) Render(Instantiate(items.ItemTemplate, item), lines);
                    break;
                case ContentControl content:
                    Render(content.ContentTemplate != null ? Instantiate(content.ContentTemplate, content.Content) : content.Content, lines);
                    break;
                default:
                    lines.Add(element.ToString());
                    break;
            }
        }

        private static string Text(object element)
        {
            var lines = new List<string>();
            Render(element, lines);
            return string.Join(" ", lines);
        }

        private static object Instantiate(DataTemplate template, object data)
        {
            if (template == null || data == null) return data;
            var root = (FrameworkElement)template.LoadContent();
            root.DataContext = data;
            return root;
        }
    }
}
