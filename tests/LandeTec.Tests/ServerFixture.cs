using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace LandeTec.Tests
{
    /// <summary>
    /// stubs/Server (content server and data server) run as a child process on a free port, one per
    /// test class; what it received is read from its admin endpoints.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process _process;
        private readonly HttpClient _http = new HttpClient();

        public ServerFixture()
        {
            BaseUrl = $"http://127.0.0.1:{FreePort()}";

            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string dll = Path.Combine(HostSession.RepositoryRoot, "stubs", "Server", "bin", output.Parent.Name, output.Name, "Server.dll");
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(dll);
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add(BaseUrl);
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(Path.Combine(HostSession.RepositoryRoot, "stubs", "Server", "data"));
            _process = Process.Start(start);
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                try
                {
                    _http.GetAsync(ContentServerUrl + "hartbeat.php").Result.EnsureSuccessStatusCode();
                    return;
                }
                catch (Exception) when (DateTime.UtcNow < deadline && !_process.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>A port no one listens on now.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string BaseUrl { get; }

        /// <summary>The content server's API base, for CONTENT_SERVER_URL.</summary>
        public string ContentServerUrl => BaseUrl + "/VCareappAPIL/api/";

        /// <summary>Starts the program against this server in a fresh HOME.</summary>
        public HostSession StartHost(params string[] args) => HostSession.Start(null, ContentServerUrl, args);

        /// <summary>What the server recorded under that name (an endpoint such as "saveDeviceInfo", or "soap"), as JSON.</summary>
        public string Received(string name) => _http.GetStringAsync(BaseUrl + "/admin/received?name=" + name).Result;

        /// <summary>Calls an admin endpoint, e.g. "offline?on=1", "touch?code=DEMO1&amp;what=urlDate", "reset".</summary>
        public void Admin(string pathAndQuery) => _http.PostAsync(BaseUrl + "/admin/" + pathAndQuery, null).Result.EnsureSuccessStatusCode();

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                    _process.Kill(true);
            }
            catch (InvalidOperationException)
            {
            }
            _process.Dispose();
            _http.Dispose();
        }
    }
}
