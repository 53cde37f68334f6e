// Stand-in for the Xamarin.Forms Android platform's services (Forms.Init on Android): the main-thread
// queue, timers, assemblies, named sizes, native sizes for layout, URIs handed to the screen,
// the system styles and the device's screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeTec.Host
{
    public sealed class HostPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly MainLoop _loop;
        private readonly Action<Uri> _openUri;
        private readonly Action _quit;

        public HostPlatformServices(MainLoop loop, Action<Uri> openUri, Action quit)
        {
            _loop = loop;
            _openUri = openUri;
            _quit = quit;
        }

        public bool IsInvokeRequired => !_loop.IsMainThread;

        /// <summary>
        /// Always Light here, whereas Android reports Dark when the system's night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);

        public Ticker CreateTicker() => new HostTicker();

        public Assembly[] GetAssemblies()
        {
            // The app's assembly is loaded before anything asks (DependencyService scans these).
            var app = typeof(GarnelorXamarinApplication).Assembly;
            var all = AppDomain.CurrentDomain.GetAssemblies().ToList();
            if (!all.Contains(app))
                all.Add(app);
            return all.ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>Android's text sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default:
                    if (targetElementType == typeof(Button))
                        return 14;
                    if (targetElementType == typeof(Entry) || targetElementType == typeof(Editor))
                        return 18;
                    return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication()
            => new FolderStorage(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".isolated"));

        /// <summary>
        /// The URI only goes to the callback given at construction, which shows it on the screen as
        /// a notice; Android starts an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => _openUri(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _loop.StartTimer(interval, callback);

        public void QuitApplication() => _quit();

        /// <summary>
        /// What a native control of this kind would ask for: text is measured at about half its
        /// font size per character, wrapped to the width it is offered.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Sizes here are estimates, with no native control ever measured: text is sized from
            // its length and font size, and every other kind of control gets a fixed size. Android
            // instead measures the real native view.
            double w, h;
            switch (view)
            {
                case Label label:
                    {
                        string text = label.Text ?? label.FormattedText?.ToString() ?? "";
                        (w, h) = MeasureText(text, label.FontSize, widthConstraint);
                        break;
                    }
                case Button button:
                    {
                        (w, h) = MeasureText(button.Text ?? "", button.FontSize, widthConstraint - 32);
                        w += 32;
                        h = Math.Max(48, h + 24);
                        break;
                    }
                case Editor _:
                    w = 200; h = 96;
                    break;
                case Entry _:
                case SearchBar _:
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    w = 200; h = 48;
                    break;
                case Switch _:
                    w = 52; h = 32;
                    break;
                case ActivityIndicator _:
                    w = 48; h = 48;
                    break;
                case ProgressBar _:
                    w = 200; h = 8;
                    break;
                case Image _:
                    w = 64; h = 64;
                    break;
                case ListView _:
                case WebView _:
                case TableView _:
                    w = 360; h = 400;
                    break;
                default:
                    w = 40; h = 40;
                    break;
            }
            if (!double.IsInfinity(widthConstraint) && widthConstraint >= 0)
                w = Math.Min(w, widthConstraint);
            if (!double.IsInfinity(heightConstraint) && heightConstraint >= 0)
                h = Math.Min(h, heightConstraint);
            return new SizeRequest(new Size(Math.Max(0, w), Math.Max(0, h)));
        }

        private static (double, double) MeasureText(string text, double fontSize, double widthConstraint)
        {
            if (fontSize <= 0)
                fontSize = 14;
            double lineHeight = Math.Ceiling(fontSize * 1.3);
            double w = 0;
            int lines = 0;
            foreach (string line in text.Split('\n'))
            {
                double lw = line.Length * fontSize * 0.5;
                int n = 1;
                if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && lw > widthConstraint)
                {
                    n = (int)Math.Ceiling(lw / widthConstraint);
                    lw = widthConstraint;
                }
                w = Math.Max(w, lw);
                lines += n;
            }
            return (Math.Ceiling(w), lines * lineHeight);
        }
    }

    /// <summary>The animation ticker: signals every 16 ms on the main loop while animations run.</summary>
    internal sealed class HostTicker : Ticker
    {
        private bool _running;
        private int _generation;

        protected override void EnableTimer()
        {
            if (_running)
                return;
            _running = true;
            int generation = ++_generation;
            // Ticks come from a fixed 16 ms timer on the main loop, not from the display's frames
            // as on Android.
            Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (!_running || generation != _generation)
                    return false;
                SendSignals();
                return _running && generation == _generation;
            });
        }

        protected override void DisableTimer()
        {
            _running = false;
        }
    }

    /// <summary>A phone's screen: 360 by 640 scaled pixels at scale 3.</summary>
    internal sealed class PhoneInfo : DeviceInfo
    {
        public PhoneInfo(Size screen)
        {
            // The screen size, scale 3 and orientation are set once here and never change, whereas
            // Android reads the real display and updates the orientation when the device turns.
            ScaledScreenSize = screen;
            CurrentOrientation = screen.Width > screen.Height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(ScaledScreenSize.Width * ScalingFactor, ScaledScreenSize.Height * ScalingFactor);

        public override Size ScaledScreenSize { get; }

        public override double ScalingFactor => 3;
    }

    /// <summary>The platform's device styles (Device.Styles keys), as label styles.</summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = LabelStyle(24);
            dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.BodyStyleKey] = LabelStyle(14);
            dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return dictionary;
        }

        private static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    /// <summary>The app's private storage, kept in a folder.</summary>
    internal sealed class FolderStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public FolderStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        private string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }
}
