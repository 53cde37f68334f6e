using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using LandeTec.Database.Models;
using SQLite;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>The loading page downloads and stores an app's content (here again, from update:cleanupdate, which while the content server is offline leaves the page answering), then opens the app.</summary>
    public class ContentDownloadTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public ContentDownloadTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void CleanUpdate_DownloadsAndStoresTheContent_AndOpensTheApp()
        {
            _server.Admin("reset");
            using (var host = _server.StartHost("activation_code=JOBA1"))
            {
                host.WaitFor("(Page Login)");
                host.Send("type txtUser ops");
                host.Send("type txtPass ops1");
                host.Do("tap Login", "(Page Main)");

                // Content server offline: the clean update gives up and the page goes on answering.
                _server.Admin("offline?on=1");
                try
                {
                    host.Do("tap btnCleanUpdate", "(Page Main)");
                }
                finally
                {
                    _server.Admin("offline?on=0");
                }

                // The loading page opens the app only once its progress reaches 100 (LoadingPage.UpdateLoading).
                host.Do("tap btnCleanUpdate", "(LoadingPage)");
                host.WaitFor("(Page Login)");
                Assert.Equal(2, JsonDocument.Parse(_server.Received("sendCode")).RootElement.GetArrayLength());

                using (var db = new SQLiteConnection(Path.Combine(host.Documents, "landetecdb.db3"), SQLiteOpenFlags.ReadOnly))
                {
                    Assert.Equal(new[] { "Icon", "logo" }, db.Table<ImagesTable>().ToList().Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal));
                    Assert.Equal(15, db.Table<MetaDataTable>().Count(m => m.Name == "Ops"));
                    Assert.Equal(new[] { "Login", "Main", "Servers", "Settings" },
                        db.Table<AppsTable>().ToList().Where(a => a.APP_APPID == "101").Select(a => a.PageName).OrderBy(n => n, StringComparer.Ordinal));
                    Assert.Equal("opsCheck", Assert.Single(db.Table<FormTemplatesTable>().ToList()).Name);
                    Assert.Equal("txtCheck", Assert.Single(db.Table<FormTemplatesMetadataTable>().ToList()).Tag);
                    Assert.Contains("Ops help", Assert.Single(db.Table<HTMLTable>().ToList()).Data);
                    Assert.Equal("opsTitle", Assert.Single(db.Table<QuickModeTable>().ToList()).Name);
                }
            }
        }

        [Fact]
        public void FrameworkVersionChange_DownloadsAgainAtTheStart()
        {
            // The start compares the saved framework version on the home path, so a client with several
            // apps (JobB's: Home, Care, Tasks). An older saved version stands for an app update.
            _server.Admin("reset");
            using (var host = _server.StartHost("activation_code=JOBB1"))
            {
                host.WaitFor("(Page Apps)");
                Assert.Equal(0, host.Quit());
                int downloads = JsonDocument.Parse(_server.Received("sendCode")).RootElement.GetArrayLength();
                string db = Path.Combine(host.Documents, "landetecdb.db3");
                using (var conn = new SQLiteConnection(db))
                    conn.Execute("UPDATE SettingsTable SET Value = '0.9' WHERE Name = 'savedVersion'");

                using (var again = HostSession.Start(host.Home, _server.ContentServerUrl))
                {
                    // The loading page may be gone before the test looks: its screens are in the output.
                    again.WaitFor("(Page Apps)");
                    Assert.Contains("(LoadingPage)", again.Output);
                    Assert.Equal(2 * downloads, JsonDocument.Parse(_server.Received("sendCode")).RootElement.GetArrayLength());
                    using (var conn = new SQLiteConnection(db, SQLiteOpenFlags.ReadOnly))
                        Assert.Equal(typeof(GarnelorXamarinApplication).Assembly.GetName().Version.ToString(),
                            conn.Table<SettingsTable>().Where(x => x.Name == "savedVersion").First().Value);
                }
            }
        }
    }
}
