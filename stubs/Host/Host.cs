/*
 * Stands in for the phone (there is no Android device here): registers what MainActivity
 * registers, starts App as the platform does, draws the top page as plain text and turns typed
 * commands into the touches the pages need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using evbeRo.Droid.Comms;
using evbeRo.Droid.Dependencies;
using evbeRo.Interface;
using evbeRo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace evbeRo.Host
{
    public class Host
    {
        public const string Commands =
            "commands: tap <row> | press <button text or settings row> | type <entry> <text> | switch <n> | toggle <row> | level <row> <0-255> |\n" +
            "          pick <row> <item> | tool <toolbar item> | action <row> <Edit|Delete> | back | sleep | resume | show | wait <ms> | quit";

        private static HostPlatform sPlatform;

        private readonly string mDataDir;
        private readonly string mImagePath;
        // Static: the app started last, by whichever Host, is the one to end before the next starts
        private static ISocket sSocket;
        private static HostUDP sUDP;

        /// <summary>
        /// The phone's UDP class, ended with its app's process: App.OnStart opens it 500 ms late, and
        /// an app replaced before then must not take port 9910 from the next one.
        /// </summary>
        private class HostUDP : UDP
        {
            public bool Ended { get; set; }

            protected override System.Threading.Tasks.Task RunUDP()
            {
                return Ended ? System.Threading.Tasks.Task.CompletedTask : base.RunUDP();
            }
        }

        private readonly List<Tuple<ListView, int, Cell>> mRows = new List<Tuple<ListView, int, Cell>>();
        private readonly List<Entry> mEntries = new List<Entry>();
        private readonly List<Switch> mSwitches = new List<Switch>();
        private readonly List<Button> mButtons = new List<Button>();

        public App App { get; private set; }
        public List<string> Alerts { get; } = new List<string>();

        /// <summary>
        /// Called with each screen drawn after a page change.
        /// </summary>
        public Action<string> OnPageChanged { get; set; }

        public Host(string dataDir, string imagePath)
        {
            mDataDir = Path.GetFullPath(dataDir);
            mImagePath = imagePath;
            // SaveAndLoadManualEG2s keeps its files in the personal folder, $HOME/Documents here.
            Directory.CreateDirectory(Path.Combine(mDataDir, "Documents"));
            Environment.SetEnvironmentVariable("HOME", mDataDir);
            if (sPlatform == null)
            {
                sPlatform = new HostPlatform();
                Device.PlatformServices = sPlatform;
                // The idiom is fixed to Phone whatever machine this runs on, so any Device.Idiom
                // check in the app takes its phone branch.
                Device.SetIdiom(TargetIdiom.Phone);
                sPlatform.Invoke(() =>
                {
                    // On a device the alert dialog stays open until the user taps one of its
                    // buttons. Here every alert is printed, added to the current host's Alerts,
                    // and answered at once with false, the cancel button's result. A page awaiting
                    // a yes/no choice therefore carries on as if the user had declined.
                    MessagingCenter.Subscribe<Page, AlertArguments>(sPlatform, Page.AlertSignalName, (page, alert) =>
                    {
                        string text = "ALERT " + alert.Title + ": " + alert.Message + " [" + alert.Cancel + "]";
                        Console.WriteLine(text);
                        sCurrent?.Alerts.Add(alert.Title + ": " + alert.Message);
                        alert.SetResult(false);
                    });
                    return true;
                });
            }
        }

        private static Host sCurrent;

        public T Invoke<T>(Func<T> function)
        {
            return sPlatform.Invoke(function);
        }

        /// <summary>
        /// What MainActivity does on the phone: registers the dependency classes, then starts App.
        /// An app started before is ended first, as its process would be.
        /// </summary>
        public void StartApp()
        {
            Invoke(() =>
            {
                sCurrent = this;
                // On a phone, ending the old app's process frees its socket and UDP port without
                // any call. Here the old socket is aborted and the old UDP object is ended and
                // disconnected by hand before new ones are registered.
                sSocket?.Abort();
                if (sUDP != null)
                {
                    sUDP.Ended = true;
                    sUDP.Disconnect();
                }
                sPlatform.Generation++;
                Ticker.SetDefault(sPlatform.CreateTicker());
                DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
                DependencyService.RegisterSingleton<ISocket>(sSocket = new AndroidTCP());
                DependencyService.RegisterSingleton<IUDP>(sUDP = new HostUDP());
                DependencyService.RegisterSingleton<ISaveAndLoadManualEG2s>(new SaveAndLoadManualEG2s());
                DependencyService.RegisterSingleton<IUserPreferences>(new FileUserPreferences(Path.Combine(mDataDir, "preferences.json")));
                DependencyService.RegisterSingleton<ISound>(new PrintedSound());
                DependencyService.RegisterSingleton<IAccessAlbum>(new FileAccessAlbum(mImagePath));
                App = new App();
                NavigationPage navigation = (NavigationPage)App.MainPage;
                navigation.Pushed += (s, e) => PageChanged(e.Page, navigation.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault());
                navigation.Popped += (s, e) => PageChanged(navigation.CurrentPage, e.Page);
                navigation.PoppedToRoot += (s, e) => PageChanged(navigation.CurrentPage, ((PoppedToRootEventArgs)e).PoppedPages.FirstOrDefault());
                App.SendStart();
                // On a device the page renderer sets IsPlatformEnabled and raises Appearing when
                // the page is shown. With no renderer here, both are done by hand for the
                // navigation page and its first page.
                navigation.IsPlatformEnabled = true;
                navigation.CurrentPage.IsPlatformEnabled = true;
                navigation.SendAppearing();
                return true;
            });
        }

        private void PageChanged(Page appearing, Page disappearing)
        {
            disappearing?.SendDisappearing();
            // The page that comes to the top is enabled and sent Appearing by hand, and the page
            // it replaced is sent Disappearing. On a device the platform raises these events
            // itself.
            appearing.IsPlatformEnabled = true;
            appearing.SendAppearing();
            OnPageChanged?.Invoke(Render());
        }

        public Page TopPage
        {
            get { return Invoke(() => ((NavigationPage)App.MainPage).CurrentPage); }
        }

        /// <summary>
        /// Waits until the condition, checked on the main thread, holds.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!Invoke(condition))
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public string Screen()
        {
            return Invoke(Render);
        }

        /// <summary>
        /// Draws the top page: title, toolbar, then every visible view; list rows, entries and
        /// switches are numbered for the commands.
        /// </summary>
        private string Render()
        {
            mRows.Clear();
            mEntries.Clear();
            mSwitches.Clear();
            mButtons.Clear();
            Page page = ((NavigationPage)App.MainPage).CurrentPage;
            var screen = new StringBuilder();
            screen.AppendLine("== " + page.Title + " ==");
            if (page.ToolbarItems.Count > 0)
            {
                screen.AppendLine("toolbar: " + string.Join(" ", page.ToolbarItems.Select(t => "[" + ToolbarText(t) + "]" + (t.Order == ToolbarItemOrder.Secondary ? "(menu)" : ""))));
            }
            Draw(page, screen, "");
            return screen.ToString();
        }

        private static string ToolbarText(ToolbarItem item)
        {
            return !string.IsNullOrEmpty(item.Text) ? item.Text : (item.IconImageSource as FileImageSource)?.File;
        }

        private void Draw(Element element, StringBuilder screen, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            string line = Describe(element);
            if (!string.IsNullOrEmpty(line))
            {
                screen.AppendLine(indent + line);
            }
            if (element is ListView list)
            {
                DrawRows(list, screen, indent);
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                Draw(child, screen, indent);
            }
        }

        private void DrawRows(ListView list, StringBuilder screen, string indent)
        {
            var cells = list.TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                Cell cell = cells[i];
                mRows.Add(Tuple.Create(list, i, cell));
                var row = new StringBuilder();
                if (cell is SettingsViewCell setting)
                {
                    row.Append(setting.Name + " - " + setting.Info + "  ");
                    switch (setting.SettingsMode)
                    {
                        case SettingsViewModel.SETTINGS_MODE.SETTINGS_MODE_TOGGLE:
                            row.Append(setting.ItemState ? "[on]" : "[off]");
                            break;
                        case SettingsViewModel.SETTINGS_MODE.SETTINGS_MODE_BUTTON:
                            row.Append("[" + setting.ButtonName + "]");
                            break;
                        case SettingsViewModel.SETTINGS_MODE.SETTINGS_MODE_SPIN:
                            row.Append(string.Join(" | ", setting.SpinItems.Select((item, n) => n == setting.CurrentSpinItem ? "<" + item + ">" : item)));
                            break;
                    }
                }
                else if (cell is ViewCell viewCell)
                {
                    var parts = new StringBuilder();
                    Draw(viewCell.View, parts, "");
                    row.Append(string.Join("  ", parts.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)));
                }
                if (cell is NativeCell native && native.ItemIsActive)
                {
                    row.Insert(0, "* ");
                }
                if (cell.ContextActions.Count > 0)
                {
                    row.Append("  {" + string.Join(", ", cell.ContextActions.Select(a => a.Text)) + "}");
                }
                screen.AppendLine(indent + "  " + mRows.Count + ". " + row + (list.IsEnabled ? "" : "  (disabled)"));
            }
        }

        private string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.FormattedText != null ? label.FormattedText.ToString() : label.Text;
                case Button button:
                    mButtons.Add(button);
                    return "[" + (button.Text ?? (button.ImageSource as FileImageSource)?.File) + "]" + (button.IsEnabled ? "" : "(disabled)");
                case Entry entry:
                    mEntries.Add(entry);
                    string text = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text;
                    return "entry " + mEntries.Count + " " + entry.Placeholder + ": " + text;
                case Switch toggle:
                    mSwitches.Add(toggle);
                    return "switch " + mSwitches.Count + (toggle.IsToggled ? " [on]" : " [off]") + (toggle.IsEnabled ? "" : "(disabled)");
                case Slider slider:
                    return "level " + slider.Value + (slider.IsEnabled ? "" : " (locked)");
                case Image image:
                    string source = (image.Source as FileImageSource)?.File ?? (image.Source is StreamImageSource ? "picked image" : null);
                    if (string.IsNullOrEmpty(source))
                    {
                        return null;
                    }
                    return "(image " + source + (image.Aspect != Aspect.AspectFit ? ", " + image.Aspect : "") +
                        (image.Opacity != 1 ? ", opacity " + image.Opacity : "") + (image.Rotation != 0 ? ", rotated " + image.Rotation : "") + ")";
            }
            return null;
        }

        /// <summary>
        /// Carries out one typed command on the main thread and says what it did.
        /// </summary>
        public string Run(string command)
        {
            string[] words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            string rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "sleep":
                    Invoke(() => { App.SendSleep(); return true; });
                    return "app sent to the background";
                case "resume":
                    Invoke(() => { App.SendResume(); return true; });
                    return "app back in the foreground";
                case "wait":
                    Thread.Sleep(int.Parse(rest));
                    return "";
                case "show":
                    return "";
            }
            return Invoke(() =>
            {
                Render();
                string[] args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                switch (words[0])
                {
                    case "tap":
                        var row = Row(rest);
                        if (!row.Item1.IsEnabled)
                        {
                            return "that list is disabled";
                        }
                        row.Item1.NotifyRowTapped(row.Item2, row.Item3);
                        return "";
                    case "press":
                        int pressedRow;
                        if (int.TryParse(rest, out pressedRow))
                        {
                            ((SettingsViewCell)Row(rest).Item3).Command.Execute("ButtonPressed");
                            return "";
                        }
                        Button button = mButtons.FirstOrDefault(b => string.Equals(b.Text ?? (b.ImageSource as FileImageSource)?.File, rest, StringComparison.OrdinalIgnoreCase) && b.IsEnabled);
                        if (button != null)
                        {
                            ((IButtonController)button).SendClicked();
                            return "";
                        }
                        return "no button " + rest;
                    case "type":
                        mEntries[int.Parse(args[0]) - 1].Text = args.Length > 1 ? args[1] : "";
                        return "";
                    case "switch":
                        mSwitches[int.Parse(rest) - 1].IsToggled = !mSwitches[int.Parse(rest) - 1].IsToggled;
                        return "";
                    case "toggle":
                        Cell cell = Row(rest).Item3;
                        if (cell is SettingsViewCell toggled)
                        {
                            toggled.ItemState = !toggled.ItemState;
                            return "";
                        }
                        Switch rowSwitch = Views(((ViewCell)cell).View).OfType<Switch>().First(s => s.IsVisible);
                        if (rowSwitch.IsEnabled)
                        {
                            rowSwitch.IsToggled = !rowSwitch.IsToggled;
                        }
                        return rowSwitch.IsEnabled ? "" : "that row is locked";
                    case "level":
                        Slider slider = Views(((ViewCell)Row(args[0]).Item3).View).OfType<Slider>().First();
                        if (!slider.IsEnabled)
                        {
                            return "that row is locked";
                        }
                        slider.Value = double.Parse(args[1]);
                        return "";
                    case "pick":
                        SettingsViewCell spinner = (SettingsViewCell)Row(args[0]).Item3;
                        int index;
                        spinner.CurrentSpinItem = int.TryParse(args[1], out index) ? index : Array.FindIndex(spinner.SpinItems, item => string.Equals(item, args[1], StringComparison.OrdinalIgnoreCase));
                        spinner.Command.Execute("ButtonPressed");
                        return "";
                    case "tool":
                        ToolbarItem item = TopPageNow.ToolbarItems.FirstOrDefault(t => string.Equals(ToolbarText(t), rest, StringComparison.OrdinalIgnoreCase));
                        if (item == null)
                        {
                            return "no toolbar item " + rest;
                        }
                        ((IMenuItemController)item).Activate();
                        return "";
                    case "action":
                        MenuItem action = Row(args[0]).Item3.ContextActions.FirstOrDefault(a => string.Equals(a.Text, args[1], StringComparison.OrdinalIgnoreCase));
                        if (action == null)
                        {
                            return "that row has no " + args[1];
                        }
                        ((IMenuItemController)action).Activate();
                        return "";
                    case "back":
                        return App.MainPage.SendBackButtonPressed() ? "" : "back on the first page: the app would close";
                }
                return "unknown command\n" + Commands;
            });
        }

        private Page TopPageNow
        {
            get { return ((NavigationPage)App.MainPage).CurrentPage; }
        }

        private Tuple<ListView, int, Cell> Row(string number)
        {
            return mRows[int.Parse(number) - 1];
        }

        private static IEnumerable<Element> Views(Element element)
        {
            yield return element;
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                foreach (Element view in Views(child))
                {
                    yield return view;
                }
            }
        }
    }
}
