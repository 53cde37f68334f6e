using System;
using System.IO;
using System.Linq;
using LandeTec.Database.Models;
using SQLite;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>Activating with an access code fetches and saves the client's configuration and URLs;
    /// an empty or unknown code is refused with an alert; an offline server is waited for.</summary>
    public class ActivationTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public ActivationTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ManagedAccessCode_SavesConfigurationAndUrls_AndInstallsTheApp()
        {
            using (var host = _server.StartHost("activation_code=DEMO1"))
            {
                // The loading page downloads the app, which then opens on its login page.
                host.WaitFor("(Page Login)");

                using (var db = new SQLiteConnection(Path.Combine(host.Documents, "landetecdb.db3"), SQLiteOpenFlags.ReadOnly))
                {
                    var settings = db.Table<SettingsTable>().ToList().ToDictionary(s => s.Name, s => s.Value);
                    Assert.Equal("DEMO1", settings["activation_code"]);
                    Assert.Equal("Local", settings["urlname"]);
                    Assert.Equal(_server.BaseUrl + "/soap", settings["client_server"]);
                    Assert.Equal("0", settings["estimoteconfig"]);
                }
                using (var db = new SQLiteConnection(Path.Combine(host.Documents, "ClientURLdb.db3"), SQLiteOpenFlags.ReadOnly))
                {
                    var app = Assert.Single(db.Table<ClientAPITable>().ToList());
                    Assert.Equal(("Local", "7", "DEMO1"), (app.URLName, app.App_ID, app.Key));
                    var url = Assert.Single(db.Table<ClientURLTable>().ToList());
                    Assert.Equal(_server.BaseUrl + "/soap", url.URL);
                }
                Assert.Contains("DEMO1", _server.Received("getClintVersion"));
            }
        }

        [Fact]
        public void KeyChange_ToAClientWithAnotherDefaultServerName_OpensThatClientsApp()
        {
            using (var host = _server.StartHost("activation_code=JOBA1"))
            {
                host.WaitFor("(Page Login)");
                host.Send("type txtUser ops");
                host.Send("type txtPass ops1");
                host.Do("tap Login", "(Page Main)");
                host.Do("tap btnSettings", "(Page Settings)");
                host.Send("type txtKey JOBE1");
                // JOBE1's only data server is "Alt", not JOBA1's "Local".
                host.Do("tap btnKeyChange", "=== page \"Alt login\" (Page Login)", TimeSpan.FromSeconds(60));
            }
        }

        [Fact]
        public void EmptyCode_ShowsTheAlert_AndUnknownCode_TheActivationError()
        {
            using (var host = _server.StartHost())
            {
                host.WaitFor("(ClientKeyPage)");
                host.Do("tap loadButton", "alert \"Access Code Exception\" \"The failed to load key []\"");
                host.Send("answer Ok");
                // Load can be used again after the alert.
                host.Do("tap loadButton", "alert \"Access Code Exception\"");
                host.Send("answer Ok");

                // The content server refuses a code no client has: the error alert, still on the access-code page.
                host.Send("type keyEntry NOPE");
                string screen = host.Do("enter keyEntry", "alert \"Activation Error\"");
                Assert.Contains("(ClientKeyPage)", screen);
                Assert.Contains("NOPE", _server.Received("getClintVersion"));
            }
        }

        [Theory]
        [InlineData(null)]       // offline from the start: the heartbeat fails
        [InlineData("getURL")]   // offline once the loading page downloads the app's content
        public void ServerOffline_ShowsTheWaitingDialog_ThenGoesOnWhenItIsBack(string after)
        {
            _server.Admin("offline?on=1" + (after == null ? "" : "&after=" + after));
            try
            {
                using (var host = _server.StartHost("activation_code=DEMO1"))
                {
                    string waiting = host.WaitFor("(AwaitingContentDialog)");
                    Assert.Single(Screens.Lines(waiting, "=== popup "));

                    _server.Admin("offline?on=0");
                    string login = host.WaitFor("(Page Login)", TimeSpan.FromSeconds(60));
                    Assert.DoesNotContain("=== popup ", login);
                }
            }
            finally
            {
                _server.Admin("offline?on=0");
            }
        }

        [Fact]
        public void UnknownManagedCode_ShowsTheAlertOnTheAccessCodePage()
        {
            using (var host = _server.StartHost("activation_code=NOPE9"))
                Assert.Contains("entry keyEntry \"NOPE9\"", host.WaitFor("alert \"Access Code Exception\" \"The failed to load key [NOPE9]\""));
        }
    }
}
