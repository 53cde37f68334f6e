/*
 * Signs in through ExtrasSession, sends diagnostics from the Settings page, then loads the key
 * from the Device page, and checks what the content server recorded for each step. The key load is
 * then repeated while the server is switched offline. Received returns the recorded payloads as
 * text, so every check is a substring match on a JSON pair such as "user":"demo". Because the
 * server fixture is shared by the class, offline mode is always switched back off.
 */
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>Update:senddiagostics posts the diagnostics; LoadCode posts the device information
    /// (here from the Device page's btnLoad: onClick~LoadCode:txtKey).</summary>
    public class DiagnosticsAndDeviceInfoTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public DiagnosticsAndDeviceInfoTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ContentServerReceivesDiagnosticsAndDeviceInfo_NotWhileItIsOffline()
        {
            using (var host = ExtrasSession.SignedIn(_server))
            {
                host.Do("tap btnSettings", "(Page Settings)");
                host.Do("tap btnDiagnostics", "alert \"Sending\"");
                string diagnostics = _server.Received("saveDiagnostics");
                // The quotes must match the recorded JSON exactly; a space after a colon would
                // make these matches fail.
                Assert.Contains("\"routing\":\"usersettings\"", diagnostics);
                Assert.Contains("\"user\":\"demo\"", diagnostics);
                Assert.Contains("\"key\":\"" + ExtrasSession.Code + "\"", diagnostics);
                Assert.Contains("\"url\":\"" + _server.BaseUrl + "/soap\"", diagnostics);
                Assert.Contains("\"apps\":\"[Extras,1]\"", diagnostics);
                host.Send("answer Ok");

                host.Do("tap btnBack", "(Page Main)");
                host.Do("tap btnDevice", "(Page Device)");
                host.Send("type txtKey " + ExtrasSession.Code);

                // The key is loaded again (the app re-installs) and the device information is sent.
                host.Do("tap btnLoad", "(Page Login)", System.TimeSpan.FromSeconds(60));
                string device = _server.Received("saveDeviceInfo");
                Assert.Contains("\"APP_CODE\":\"" + ExtrasSession.Code + "\"", device);
                Assert.Contains("\"platform\":\"Android\"", device);
                Assert.Contains("\"DeviceType\":\"Phone\"", device);

                // Content server offline: the key can't be loaded, nothing more is sent.
                ExtrasSession.SignIn(host);
                host.Do("tap btnDevice", "(Page Device)");
                host.Send("type txtKey " + ExtrasSession.Code);
                _server.Admin("offline?on=1");
                // The finally block turns offline mode off even when the expected alert never
                // comes, so the shared server is left online.
                try
                {
                    host.Do("tap btnLoad", "alert \"Key Error:\"");
                }
                finally
                {
                    _server.Admin("offline?on=0");
                }
                // The whole recorded text is compared with the earlier one, so any further
                // saveDeviceInfo call would change it and fail the test.
                Assert.Equal(device, _server.Received("saveDeviceInfo"));
            }
        }
    }
}
