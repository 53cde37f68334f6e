using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using LandeTec.Database.Models;
using SQLite;
using System.Threading;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>On sign-out the app asks updateChecker; a changed URL date fetches the URLs again, changed content downloads the app again.</summary>
    public class RemoteUpdateCheckTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public RemoteUpdateCheckTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ChangedUrlDate_UpdatesTheUrls_ChangedContent_DownloadsAgain()
        {
            using (var host = _server.StartHost("activation_code=JOBA1"))
            {
                host.WaitFor("(Page Login)");
                SignIn(host);

                // Only the URL date changed: getURL again, the new date kept, no new download.
                _server.Admin("touch?code=JOBA1&what=urlDate");
                host.Do("tap btnSignOff", "(Page Login)");
                WaitUntil(() => Setting(host, "urlDate") == "2024-01-01 00:00:00-1", "the new URL date is saved");
                Assert.Equal(2, Count("getURL"));
                Assert.Equal(1, Count("sendCode"));

                // Changed content: the loading page downloads the app again, which opens on its login page.
                _server.Admin("touch?code=JOBA1&what=updateContent");
                SignIn(host);
                host.Do("tap btnSignOff", "(LoadingPage)");
                host.WaitFor(s => s.Contains("(Page Login)") && s.Contains("entry txtUser \"\""), "the login page again");
                Assert.Equal(2, Count("sendCode"));
                Assert.Equal(2, Count("getURL"));
            }
        }

        private static void SignIn(HostSession host)
        {
            host.Send("type txtUser ops");
            host.Send("type txtPass ops1");
            host.Do("tap Login", "(Page Main)");
        }

        private int Count(string endpoint) => JsonDocument.Parse(_server.Received(endpoint)).RootElement.GetArrayLength();

        private static string Setting(HostSession host, string name)
        {
            try
            {
                using (var db = new SQLiteConnection(Path.Combine(host.Documents, "landetecdb.db3"), SQLiteOpenFlags.ReadOnly))
                    return db.Table<SettingsTable>().Where(s => s.Name == name).FirstOrDefault()?.Value;
            }
            catch (SQLiteException)
            {
                return null; // the app is writing; read again
            }
        }

        private static void WaitUntil(Func<bool> done, string what)
        {
            var deadline = DateTime.UtcNow + HostSession.DefaultTimeout;
            while (!done())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out waiting until " + what);
                Thread.Sleep(100);
            }
        }
    }
}
