// Stand-in for the phone's touch screen, keyboard and system events: typed commands dispatched as
// the Forms Android renderers dispatch a touch (SendClicked, gesture recognisers, Text =,
// SelectedIndex =, ListView row taps, swipes and pans), plus the network switch, the document
// viewer's return (MainActivity.OnActivityResult) and the back key (MainActivity.OnBackPressed).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using LandeTec.Application.ActionLogic;
using LandeTec.Models.Transfer;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace LandeTec.Host
{
    public sealed class Commands
    {
        public const string Help =
            "commands: type NAME TEXT | enter NAME | tap NAME | swipe NAME left|right|up|down | pick NAME INDEX | select NAME INDEX | " +
            "check NAME [ROW] | answer TEXT | online | offline | beacon [MAJOR MINOR ...] | close | back | wait SECONDS | quit";

        /// <summary>The device's network while it is on line (taken when the host starts, before any "offline").</summary>
        private readonly IWebProxy DeviceNetwork = HttpClient.DefaultProxy;

        private readonly Renderer _renderer;
        private readonly MainLoop _loop;
        private int _panId;

        public Commands(Renderer renderer, MainLoop loop)
        {
            _renderer = renderer;
            _loop = loop;
        }

        /// <summary>While a "wait" runs: the loop time it ends.</summary>
        public long WaitingUntilMs { get; private set; }

        /// <summary>Runs one command line on the main thread; true when the session should end.</summary>
        public bool Execute(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return false;
            Console.WriteLine("> " + line);
            _renderer.ClearNotices();

            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();

            string error = null;
            switch (verb)
            {
                case "quit":
                    return true;
                case "wait":
                    if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) && seconds >= 0)
                        WaitingUntilMs = _loop.NowMs + (long)(seconds * 1000);
                    else
                        error = "wait SECONDS";
                    break;
                case "online":
                    CrossConnectivity.Current.IsConnected = true;
                    HttpClient.DefaultProxy = DeviceNetwork;
                    break;
                case "offline":
                    CrossConnectivity.Current.IsConnected = false;
                    // The device's network is down: every request fails to connect (a proxy no one listens on).
                    HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
                    break;
                case "answer":
                    error = _renderer.Answer(rest);
                    break;
                case "beacon":
                    error = Beacons(rest);
                    break;
                case "help":
                    Console.WriteLine(Help);
                    break;
                default:
                    if (_renderer.HasDialog)
                        error = "an alert is open: answer it first";
                    else
                        error = Touch(verb, rest);
                    break;
            }
            if (error != null)
                Console.WriteLine("! " + error);
            return false;
        }

        private string Touch(string verb, string rest)
        {
            switch (verb)
            {
                case "type": return Type(rest);
                case "enter": return Enter(rest);
                case "tap": return Tap(rest);
                case "swipe": return Swipe(rest);
                case "pick": return WithIndex(rest, Pick);
                case "select": return WithIndex(rest, Select);
                case "check": return Check(rest);
                case "close": return Close();
                case "back": return Back();
                default: return $"unknown command {Screen.Quote(verb)}; {Help}";
            }
        }

        /// <summary>The beacons now in range, as MAJOR MINOR pairs (none: out of range of all), reported by the device's scanner.</summary>
        private static string Beacons(string rest)
        {
            var numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var beacons = new List<EstimoteBeacon>();
            for (int i = 0; i + 1 < numbers.Length; i += 2)
            {
                if (!int.TryParse(numbers[i], out int major) || !int.TryParse(numbers[i + 1], out int minor))
                    return "beacon [MAJOR MINOR ...]";
                beacons.Add(new EstimoteBeacon { Major = major, Minor = minor });
            }
            if (numbers.Length % 2 != 0)
                return "beacon [MAJOR MINOR ...]";
            DeviceServices.BeaconScanner.Report(beacons);
            return DeviceServices.BeaconScanner.IsScanning ? null : "the device is not scanning for beacons";
        }

        /// <summary>The first shown view of that name (NAME#N: the Nth), top popup first.</summary>
        private Element Find(string name)
        {
            var items = _renderer.Reachable();
            var found = items.FirstOrDefault(i => i.Name == name);
            if (found != null)
                return found.View;
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n) && n >= 1)
            {
                string baseName = name.Substring(0, hash);
                var matches = items.Where(i => i.Name == baseName).ToList();
                if (n <= matches.Count)
                    return matches[n - 1].View;
            }
            return null;
        }

        private static string NotFound(string name) => $"no view named {Screen.Quote(name)} on the screen";

        private static string Disabled(string name) => $"{name} is disabled";

        /// <summary>type NAME TEXT: the keyboard replaces the text (TextChanged follows).</summary>
        private string Type(string rest)
        {
            string[] words = rest.Split(' ');
            for (int k = words.Length; k >= 1; k--)
            {
                string name = string.Join(" ", words.Take(k));
                Element view = Find(name);
                if (view == null)
                    continue;
                string text = string.Join(" ", words.Skip(k));
                if (view is VisualElement ve && !ve.IsEnabled)
                    return Disabled(name);
                switch (view)
                {
                    case InputView input:
                        input.Text = text;
                        return null;
                    default:
                        return $"{name} takes no text";
                }
            }
            return NotFound(rest);
        }

        /// <summary>enter NAME: the keyboard's done key.</summary>
        private string Enter(string name)
        {
            Element view = Find(name);
            if (view == null)
                return NotFound(name);
            if (view is VisualElement ve && !ve.IsEnabled)
                return Disabled(name);
            switch (view)
            {
                case Entry entry:
                    entry.SendCompleted();
                    return null;
                case Editor editor:
                    editor.SendCompleted();
                    return null;
                case SearchBar search:
                    search.OnSearchButtonPressed();
                    return null;
                default:
                    return $"{name} has no keyboard";
            }
        }

        /// <summary>tap NAME: a button's click, a check box or switch flipped, or the tap recognisers of the view or the nearest parent that has them.</summary>
        private string Tap(string name)
        {
            Element view = Find(name);
            if (view == null)
                return NotFound(name);
            if (view is VisualElement ve && !ve.IsEnabled)
                return Disabled(name);
            switch (view)
            {
                case Button button:
                    button.SendClicked();
                    return null;
                case XLabs.Forms.Controls.CheckBox _:
                case CheckBox _:
                case Switch _:
                    return Check(name);
            }
            for (Element e = view; e != null; e = e.Parent)
            {
                if (e is View v)
                {
                    var taps = Screen.Taps(v).ToList();
                    if (taps.Count > 0)
                    {
                        if (!v.IsEnabled)
                            return Disabled(Screen.AppName(v));
                        foreach (var tap in taps)
                            tap.SendTapped(v);
                        return null;
                    }
                }
                if (e is Page)
                    break;
            }
            return $"tapping {name} does nothing";
        }

        /// <summary>swipe NAME left|right|up|down: the swipe and pan recognisers of the view or the nearest parent that has them, as the renderer sends a finger's swipe.</summary>
        private string Swipe(string rest)
        {
            int space = rest.LastIndexOf(' ');
            string way = space < 0 ? "" : rest.Substring(space + 1).ToLowerInvariant();
            // The finger's travel: 200 units that way.
            double x = way == "left" ? -200 : way == "right" ? 200 : 0;
            double y = way == "up" ? -200 : way == "down" ? 200 : 0;
            if (space <= 0 || x == 0 && y == 0)
                return "swipe NAME left|right|up|down";
            string name = rest.Substring(0, space).Trim();
            Element view = Find(name);
            if (view == null)
                return NotFound(name);
            for (Element e = view; e != null && !(e is Page); e = e.Parent)
            {
                if (!(e is View v))
                    continue;
                var swipes = v.GestureRecognizers.OfType<SwipeGestureRecognizer>().ToList();
                var pans = v.GestureRecognizers.OfType<PanGestureRecognizer>().ToList();
                if (swipes.Count + pans.Count == 0)
                    continue;
                if (!v.IsEnabled)
                    return Disabled(Screen.AppName(v));
                int id = ++_panId;
                foreach (var pan in pans)
                {
                    // Each pan recogniser gets one start, one Running update carrying the whole
                    // 200-unit travel, and one completion, all under a new gesture id; a real
                    // finger on the Xamarin.Forms Android renderer instead produces a Running
                    // update for each move event along the way.
                    pan.SendPanStarted(v, id);
                    pan.SendPan(v, x, y, id);
                    pan.SendPanCompleted(v, id);
                }
                foreach (ISwipeGestureController swipe in swipes)
                {
                    swipe.SendSwipe(v, x, y);
                    swipe.DetectSwipe(v, ((SwipeGestureRecognizer)swipe).Direction);
                }
                return null;
            }
            return $"swiping {name} does nothing";
        }

        private string WithIndex(string rest, Func<Element, string, string, string> action)
        {
            int space = rest.LastIndexOf(' ');
            if (space <= 0)
                return "expected NAME INDEX";
            string name = rest.Substring(0, space).Trim();
            string value = rest.Substring(space + 1).Trim();
            Element view = Find(name);
            if (view == null)
                return NotFound(name);
            if (view is VisualElement ve && !ve.IsEnabled)
                return Disabled(name);
            return action(view, name, value);
        }

        /// <summary>pick NAME INDEX: a picker's choice (a date picker takes yyyy-MM-dd, a time picker HH:mm).</summary>
        private static string Pick(Element view, string name, string value)
        {
            switch (view)
            {
                case Picker picker:
                    if (!int.TryParse(value, out int index) || index < -1 || index >= picker.Items.Count)
                        return $"{name} has items 0 to {picker.Items.Count - 1}";
                    picker.SelectedIndex = index;
                    return null;
                case DatePicker date:
                    if (!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
                        return "expected a date yyyy-MM-dd";
                    date.Date = d;
                    return null;
                case TimePicker time:
                    if (!TimeSpan.TryParseExact(value, "hh\\:mm", CultureInfo.InvariantCulture, out TimeSpan t))
                        return "expected a time HH:mm";
                    time.Time = t;
                    return null;
                default:
                    return $"{name} is not a picker";
            }
        }

        /// <summary>select NAME INDEX: a tap on a list row (the row numbers as shown).</summary>
        private static string Select(Element view, string name, string value)
        {
            if (!(view is ListView list))
                return $"{name} is not a list";
            if (!int.TryParse(value, out int row) || !Screen.FindRow(list, row, out int group, out int inGroup, out Cell cell))
                return $"{name} has no row {value}";
            list.NotifyRowTapped(group, inGroup, cell);
            return null;
        }

        /// <summary>check NAME: flips a check box or switch, picks a radio option; check LIST ROW flips the switch in a row.</summary>
        private string Check(string rest)
        {
            Element view = Find(rest);
            string name = rest;
            if (view == null)
            {
                int space = rest.LastIndexOf(' ');
                if (space > 0 && int.TryParse(rest.Substring(space + 1), out int row))
                {
                    name = rest.Substring(0, space).Trim();
                    view = Find(name);
                    if (view == null)
                        return NotFound(name);
                    if (view is VisualElement rve && !rve.IsEnabled)
                        return Disabled(name);
                    return CheckRow(view, name, row);
                }
                return NotFound(rest);
            }
            if (view is VisualElement ve && !ve.IsEnabled)
                return Disabled(name);
            switch (view)
            {
                case XLabs.Forms.Controls.CheckBox box:
                    box.Checked = !box.Checked;
                    return null;
                case CheckBox xbox:
                    xbox.IsChecked = !xbox.IsChecked;
                    return null;
                case Switch sw:
                    sw.IsToggled = !sw.IsToggled;
                    return null;
                case LandeTec.Ui.Controls.RadioButton radio:
                    foreach (var tap in Screen.Taps(radio).ToList())
                        tap.SendTapped(radio);
                    return null;
                case RadioButton xradio:
                    xradio.IsChecked = true;
                    return null;
                default:
                    return $"{name} has nothing to check";
            }
        }

        private static string CheckRow(Element view, string name, int row)
        {
            Cell cell = null;
            if (view is ListView list)
                Screen.FindRow(list, row, out _, out _, out cell);
            else if (view is TableView table)
                cell = table.Root.SelectMany(section => section).Skip(row).FirstOrDefault();
            if (cell == null)
                return $"{name} has no row {row}";
            switch (cell)
            {
                case SwitchCell sc:
                    sc.On = !sc.On;
                    return null;
                case ViewCell vc when vc.View != null:
                    var toggle = Descendants(vc.View).FirstOrDefault(e => e is Switch || e is CheckBox || e is XLabs.Forms.Controls.CheckBox);
                    switch (toggle)
                    {
                        case Switch sw: sw.IsToggled = !sw.IsToggled; return null;
                        case CheckBox cb: cb.IsChecked = !cb.IsChecked; return null;
                        case XLabs.Forms.Controls.CheckBox xcb: xcb.Checked = !xcb.Checked; return null;
                    }
                    break;
            }
            return $"row {row} of {name} has nothing to check";
        }

        private static IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (Element child in ((IElementController)element).LogicalChildren)
                foreach (var d in Descendants(child))
                    yield return d;
        }

        /// <summary>close: the document viewer was closed (MainActivity.OnActivityResult, request code 100).</summary>
        private string Close()
        {
            if (_renderer.Document == null)
                return "no document is open";
            _renderer.Document = null;
            string p = GarnelorXamarinApplication.Instance.getCurrentPage().Name;
            GarnelorXamarinApplication.SetPage("lastPage");
            if (string.Compare(GarnelorXamarinApplication.Instance.getCurrentPage().Name, p) == 0)
            {
                GarnelorXamarinApplication.SetPage("lastPage");
            }
            GarnelorXamarinApplication.Instance.RefreshPage(true);
            return null;
        }

        /// <summary>back: the phone's back key (MainActivity.OnBackPressed): the setPage target of the page's btn_back onClick, else lastPage.</summary>
        private static string Back()
        {
            var apps = GarnelorXamarinApplication.GarnelorApplications;
            if (apps == null || !apps.ContainsKey(Settings.APP_NAME))
                return null;
            var p = apps[Settings.APP_NAME].getPage();
            string toPage = "lastPage";
            try
            {
                if (p != null && p.PageLogic.ContainsKey("btn_back") && p.PageLogic["btn_back"].getActionList().ContainsKey("onClick"))
                {
                    var l = ActionRoute.GetSubActions(p.PageLogic["btn_back"].getActionList()["onClick"]);
                    toPage = l.ContainsKey("setPage") ? l["setPage"] : toPage;
                    if (string.IsNullOrEmpty(toPage))
                        toPage = "lastPage";
                }
            }
            catch
            {
                toPage = "lastPage";
            }
            apps[Settings.APP_NAME].setPage(toPage);
            apps[Settings.APP_NAME].RefreshPage(true);
            return null;
        }
    }
}
