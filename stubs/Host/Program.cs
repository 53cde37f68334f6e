// Stand-in for the app's Android head (src/Droid/MainActivity.cs, which needs Mono.Android) and
// the Forms Android platform's start: the program's entry point. It sets up the platform, starts
// the app as MainActivity does, then runs the main thread: the app's work, the screen, and the
// typed commands (see Commands.cs).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Log = Serilog.Log;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeTec.Host
{
    public static class Program
    {
        /// <summary>A phone's screen in scaled pixels.</summary>
        private static readonly Size PhoneScreen = new Size(360, 640);

        public static int Main(string[] args)
        {
            string logPath = Environment.GetEnvironmentVariable("LANDETEC_LOG");
            if (!string.IsNullOrEmpty(logPath))
                Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.File(logPath).CreateLogger();

            // Android always has the app's files folder; here it is $HOME/Documents (or XDG_DOCUMENTS_DIR).
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));

            var host = new HostSession(new MainLoop(), PhoneScreen);
            int code;
            try
            {
                host.Start(args);
                code = host.Run();
            }
            catch (Exception e)
            {
                code = Crash(e);
            }
            Log.CloseAndFlush();
            // The app's download threads are foreground threads: they end with the process.
            Environment.Exit(code);
            return code;
        }

        /// <summary>An exception the main thread did not handle ends the app, as on the phone.</summary>
        public static int Crash(Exception e)
        {
            Console.WriteLine($"!! the app crashed: {e.GetType().FullName}: {e.Message}");
            Console.Error.WriteLine(e);
            return 1;
        }
    }

    public sealed class HostSession
    {
        private readonly MainLoop _loop;
        private readonly Size _screen;
        private readonly ConcurrentQueue<string> _input = new ConcurrentQueue<string>();
        private volatile bool _inputEnded;
        private bool _quit;
        private Renderer _renderer;
        private Commands _commands;
        private GarnelorXamarinApplication _app;

        public HostSession(MainLoop loop, Size screen)
        {
            _loop = loop;
            _screen = screen;
        }

        /// <summary>Forms.Init's part, then MainActivity.FinaliseApplicationStartup's.</summary>
        public void Start(string[] args)
        {
            Device.PlatformServices = new HostPlatformServices(_loop, uri => _renderer?.Notice("uri " + uri), () => _quit = true);
            Device.Info = new PhoneInfo(_screen);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DeviceServices.Register();

            // The running activity, as the app reaches it (Droid.Utilities.Context.CurrentContext).
            var activity = new LandeTec.Droid.MainActivity();
            activity.DocumentOpened += (fileName, mimeType) =>
            {
                _renderer.Document = $"document {fileName} {mimeType} {Actions.GetFileFolderPath(fileName)}";
                _loop.Wake();
            };
            LandeTec.Droid.Utilities.Context.CurrentContext = activity;

            var ap = new GarnelorXamarinApplication();
            // Managed configuration: key=value arguments.
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq <= 0)
                {
                    Console.WriteLine($"! ignored argument {Screen.Quote(arg)} (expected key=value)");
                    continue;
                }
                try
                {
                    ap.ManagedSettings.Add(arg.Substring(0, eq).Trim(), arg.Substring(eq + 1).Trim());
                }
                catch (Exception e)
                {
                    GarneLorMods.Utilities.Log("Failed to load managed configuration: " + e.ToString());
                }
            }

            // LoadApplication: the app's page is on the screen before it initialises.
            Xamarin.Forms.Application.Current = ap;
            _app = ap;
            _renderer = new Renderer(ap, _loop, _screen);
            _commands = new Commands(_renderer, _loop);
            _renderer.Sync();

            ap.InitialiseXamarinApplication();
            // The activity's OnStart.
            _loop.Post(ap.SendStart);

            var reader = new Thread(ReadInput) { IsBackground = true, Name = "stdin" };
            reader.Start();
        }

        private void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                _input.Enqueue(line);
                _loop.Wake();
            }
            _inputEnded = true;
            _loop.Wake();
        }

        /// <summary>The main thread: the app's work, the platform's part, the screen, one command at a time.</summary>
        public int Run()
        {
            string lastScreen = null;
            bool printAnyway = false;
            long lastChange = _loop.NowMs;
            const int IdleMs = 1000;

            while (!_quit)
            {
                try
                {
                    _loop.RunPending();
                    _renderer.Sync();
                }
                catch (Exception e)
                {
                    return Program.Crash(e);
                }
                if (_loop.HasQueuedWork)
                    continue;

                string screen = _renderer.Draw();
                bool waiting = _commands.WaitingUntilMs > _loop.NowMs;
                if (screen != lastScreen || (printAnyway && !waiting))
                {
                    Console.Write(screen);
                    if (screen != lastScreen)
                        lastChange = _loop.NowMs;
                    lastScreen = screen;
                    printAnyway = false;
                }

                if (waiting)
                {
                    _loop.Wait((int)Math.Min(100, _commands.WaitingUntilMs - _loop.NowMs));
                    continue;
                }

                if (_input.TryDequeue(out string command))
                {
                    try
                    {
                        _quit = _commands.Execute(command);
                    }
                    catch (Exception e)
                    {
                        return Program.Crash(e);
                    }
                    printAnyway = true;
                    continue;
                }

                if (_inputEnded)
                {
                    long now = _loop.NowMs;
                    if (now - _loop.LastActivityMs >= IdleMs && now - lastChange >= IdleMs)
                        break;
                }
                _loop.Wait(100);
            }
            return 0;
        }
    }
}
