using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace LandeTec.Tests
{
    /// <summary>
    /// One run of the program as its user runs it: stubs/Host started as a child process with its
    /// own HOME (so its own database), typed commands on its standard input, screens read from its
    /// standard output (each ends with "--- end of screen ---").
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        public const string EndOfScreen = "--- end of screen ---";
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        private readonly Process _process;
        private readonly object _lock = new object();
        private readonly List<string> _screens = new List<string>();
        private readonly StringBuilder _output = new StringBuilder();
        private readonly StringBuilder _pending = new StringBuilder();
        private readonly StringBuilder _errors = new StringBuilder();
        private readonly List<int> _screensAfterEcho = new List<int>();
        private readonly bool _ownsHome;
        private int _sent;

        private HostSession(string home, bool ownsHome, string contentServerUrl, string[] args)
        {
            Home = home;
            _ownsHome = ownsHome;
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = home,
            };
            start.ArgumentList.Add(HostDll);
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            start.Environment["HOME"] = home;
            start.Environment.Remove("XDG_DOCUMENTS_DIR");
            if (contentServerUrl != null)
                start.Environment["CONTENT_SERVER_URL"] = contentServerUrl;
            start.Environment["LANDETEC_LOG"] = LogFile;

            _process = new Process { StartInfo = start };
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) OnLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lock) _errors.AppendLine(e.Data); };
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>Starts the program in a fresh HOME with key=value arguments (managed settings, e.g. "activation_code=DEMO1").</summary>
        public static HostSession Start(params string[] args) => Start(null, null, args);

        /// <summary>
        /// Starts the program. home: an existing HOME to start again in (kept afterwards), or null
        /// for a fresh one (deleted on Dispose). contentServerUrl: the content server's API base,
        /// e.g. "http://127.0.0.1:5123/VCareappAPIL/api/", or null for the app's own.
        /// </summary>
        public static HostSession Start(string home, string contentServerUrl, params string[] args)
        {
            bool owns = home == null;
            if (owns)
            {
                home = Path.Combine(Path.GetTempPath(), "landetec-" + Guid.NewGuid().ToString("N").Substring(0, 12));
                Directory.CreateDirectory(home);
            }
            return new HostSession(home, owns, contentServerUrl, args);
        }

        /// <summary>The session's HOME.</summary>
        public string Home { get; }

        /// <summary>The app's files folder (Environment.SpecialFolder.Personal there): its databases and files.</summary>
        public string Documents => Path.Combine(Home, "Documents");

        /// <summary>The app's log (Serilog), written by the host.</summary>
        public string LogFile => Path.Combine(Home, "app.log");

        /// <summary>The last complete screen, or "" before the first.</summary>
        public string Screen
        {
            get { lock (_lock) { return _screens.Count > 0 ? _screens[_screens.Count - 1] : ""; } }
        }

        /// <summary>Everything the program printed so far.</summary>
        public string Output
        {
            get { lock (_lock) { return _output.ToString(); } }
        }

        private void OnLine(string line)
        {
            lock (_lock)
            {
                _output.AppendLine(line);
                _pending.AppendLine(line);
                // The program echoes each command it takes ("> tap x"); screens after the echo show its effect.
                if (line.StartsWith("> "))
                    _screensAfterEcho.Add(_screens.Count);
                if (line == EndOfScreen)
                {
                    _screens.Add(_pending.ToString());
                    _pending.Clear();
                }
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Types one command line (see stubs/Host/Commands.cs).</summary>
        public void Send(string command)
        {
            string trimmed = command.Trim();
            if (trimmed.Length > 0 && !trimmed.StartsWith("#"))
                lock (_lock)
                {
                    _sent++;
                }
            _process.StandardInput.WriteLine(command);
            _process.StandardInput.Flush();
        }

        /// <summary>Types a command, then waits for a screen drawn after it that contains expected.</summary>
        public string Do(string command, string expected, TimeSpan? timeout = null)
        {
            Send(command);
            return WaitFor(expected, timeout);
        }

        /// <summary>Waits for a screen containing the text: the last screen or a later one; after a Send, the screens drawn after the program took the command.</summary>
        public string WaitFor(string expected, TimeSpan? timeout = null)
        {
            return WaitFor(screen => screen.Contains(expected), Screens.Quote(expected), timeout);
        }

        /// <summary>Waits for a screen the test accepts; fails with the last screen and the program's errors.</summary>
        public string WaitFor(Func<string, bool> accept, string what, TimeSpan? timeout = null)
        {
            var deadline = DateTime.UtcNow + (timeout ?? DefaultTimeout);
            bool exited = false;
            lock (_lock)
            {
                while (true)
                {
                    // After a command: the screens drawn once the program took it; else the last screen on.
                    int from = -1;
                    if (_sent == 0)
                        from = Math.Max(0, _screens.Count - 1);
                    else if (_screensAfterEcho.Count >= _sent)
                        from = _screensAfterEcho[_sent - 1];
                    if (from >= 0)
                        for (int i = from; i < _screens.Count; i++)
                            if (accept(_screens[i]))
                                return _screens[i];
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || exited)
                        throw new TimeoutException(Failure($"no screen with {what}"));
                    // Once the program has ended, what it printed is read for one more moment.
                    exited = _process.HasExited;
                    Monitor.Wait(_lock, left < TimeSpan.FromMilliseconds(200) ? left : TimeSpan.FromMilliseconds(200));
                }
            }
        }

        /// <summary>Ends the program with "quit" and waits for it to exit; the HOME stays until Dispose.</summary>
        public int Quit(TimeSpan? timeout = null)
        {
            if (!_process.HasExited)
            {
                try
                {
                    _process.StandardInput.WriteLine("quit");
                    _process.StandardInput.Flush();
                }
                catch (IOException)
                {
                }
                if (!_process.WaitForExit((int)(timeout ?? DefaultTimeout).TotalMilliseconds))
                    throw new TimeoutException(Failure("the program did not quit"));
            }
            _process.WaitForExit();
            return _process.ExitCode;
        }

        private string Failure(string what)
        {
            string errors, last, pending;
            lock (_lock)
            {
                errors = _errors.ToString();
                last = _screens.Count > 0 ? _screens[_screens.Count - 1] : "(no screen yet)";
                pending = _pending.ToString();
            }
            var sb = new StringBuilder();
            sb.AppendLine(what + (_process.HasExited ? $" (the program exited with {_process.ExitCode})" : ""));
            sb.AppendLine("last screen:");
            sb.Append(last);
            if (pending.Length > 0)
            {
                sb.AppendLine("printed since:");
                sb.Append(pending);
            }
            if (errors.Length > 0)
            {
                sb.AppendLine("standard error:");
                sb.Append(errors.Length > 4000 ? errors.Substring(errors.Length - 4000) : errors);
            }
            try
            {
                // The session's folder goes with Dispose: the log's end is kept here.
                var log = File.ReadAllLines(LogFile);
                sb.AppendLine($"app log ({LogFile}), last lines:");
                foreach (string line in log.Skip(Math.Max(0, log.Length - 40)))
                    sb.AppendLine(line);
            }
            catch (IOException)
            {
            }
            return sb.ToString();
        }

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    _process.Kill(true);
                    _process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            _process.Dispose();
            if (_ownsHome)
            {
                try
                {
                    Directory.Delete(Home, true);
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>The built program: stubs/Host's output for this build's configuration.</summary>
        private static string HostDll
        {
            get
            {
                string fromEnv = Environment.GetEnvironmentVariable("LANDETEC_HOST_DLL");
                if (!string.IsNullOrEmpty(fromEnv))
                    return fromEnv;
                // The tests run from tests/LandeTec.Tests/bin/<Configuration>/<framework>/.
                var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
                string framework = output.Name;
                string configuration = output.Parent.Name;
                string dll = Path.Combine(RepositoryRoot, "stubs", "Host", "bin", configuration, framework, "Host.dll");
                if (!File.Exists(dll))
                    throw new FileNotFoundException("Build stubs/Host first (dotnet build LandeTec.sln)", dll);
                return dll;
            }
        }

        /// <summary>The folder holding LandeTec.sln (above the test output).</summary>
        public static string RepositoryRoot
        {
            get
            {
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "stubs", "Host", "Host.csproj")))
                        return dir.FullName;
                throw new DirectoryNotFoundException("no stubs/Host above " + AppContext.BaseDirectory);
            }
        }

    }

    /// <summary>Small helpers for reading screens.</summary>
    public static class Screens
    {
        public static string Quote(string s) => "\"" + s + "\"";

        /// <summary>The screen's lines that start with the prefix (e.g. "button ", "alert ").</summary>
        public static IEnumerable<string> Lines(string screen, string prefix)
        {
            return screen.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(prefix));
        }
    }
}
