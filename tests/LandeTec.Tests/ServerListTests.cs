/*
 * Activates the program with JOBA1, reads the saved urlname and client_server settings from its
 * SQLite file, and opens the server list twice. Choosing the server in use returns to Main without
 * a download; choosing the other goes through the loading page to a fresh login. After that,
 * sendCode has two records, the newest SOAP call went to /soap/backup, and the settings name
 * Backup.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using LandeTec.Database.Models;
using SQLite;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>The server list shows the stored data servers; choosing another makes it the data server and downloads the app again.</summary>
    public class ServerListTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public ServerListTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ChoosingAnotherServer_MakesItTheDataServer_AndDownloadsAgain()
        {
            using (var host = _server.StartHost("activation_code=JOBA1"))
            {
                host.WaitFor("(Page Login)");
                // Activation took the server marked default (isDefult "1"), not the first listed.
                Assert.Equal(("Local", _server.BaseUrl + "/soap"), (Setting(host, "urlname"), Setting(host, "client_server")));
                SignIn(host);

                string servers = host.Do("tap btnServers", "list VC_ListView (2 rows)");
                // Listed by name, descending.
                Assert.Contains($"  row 0: \"Local \" | \"{_server.BaseUrl}/soap \"", servers);
                Assert.Contains($"  row 1: \"Backup \" | \"{_server.BaseUrl}/soap/backup \"", servers);

                // The server in use: back to the last page, nothing downloaded.
                host.Do("select VC_ListView 0", "(Page Main)");
                // Count reads the server's record of sendCode calls; 1 means only the activation
                // download so far.
                Assert.Equal(1, Count("sendCode"));

                host.Do("tap btnServers", "list VC_ListView (2 rows)");
                // Row 1 is Backup, the server not in use, so the app downloads again and shows the
                // loading page before its login.
                host.Do("select VC_ListView 1", "(LoadingPage)");
                host.WaitFor("(Page Login)");
                Assert.Equal(2, Count("sendCode"));

                SignIn(host);
                using (var soap = JsonDocument.Parse(_server.Received("soap")))
                {
                    // The sign-in just made is the newest SOAP record, so its path shows which
                    // data server the app now calls.
                    var last = soap.RootElement.EnumerateArray().Last();
                    Assert.Equal("/soap/backup", last.GetProperty("path").GetString());
                }
                Assert.Equal(("Backup", _server.BaseUrl + "/soap/backup"), (Setting(host, "urlname"), Setting(host, "client_server")));
            }
        }

        /// <summary>
        /// Opens the app's database read-only in the host's Documents folder; First throws when no
        /// setting has that name.
        /// </summary>
        private static string Setting(HostSession host, string name)
        {
            using (var db = new SQLiteConnection(Path.Combine(host.Documents, "landetecdb.db3"), SQLiteOpenFlags.ReadOnly))
                return db.Table<SettingsTable>().Where(s => s.Name == name).First().Value;
        }

        private static void SignIn(HostSession host)
        {
            host.Send("type txtUser ops");
            host.Send("type txtPass ops1");
            host.Do("tap Login", "(Page Main)");
        }

        private int Count(string endpoint) => JsonDocument.Parse(_server.Received(endpoint)).RootElement.GetArrayLength();
    }
}
