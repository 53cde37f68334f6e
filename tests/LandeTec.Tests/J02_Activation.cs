using System.IO;
using System.Linq;
using LandeTec.Database.Models;
using SQLite;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>J2: activating with an access code fetches and saves the client's configuration and URLs.</summary>
    public class J02_Activation : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public J02_Activation(ServerFixture server)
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
    }
}
