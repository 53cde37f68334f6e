/*
 * Runs client JOBA1 through sign-in, the clear-database button and the home button, and checks
 * each step two ways: by counting rows in the program's SQLite file, and by counting the calls the
 * content server recorded. Each recorded call list is parsed as a JSON array, so its length is the
 * number of calls of that kind so far.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using LandeTec.Database.Models;
using SQLite;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>Action:clearDB rebuilds the database and installs the apps again; action:loadHomePage loads the apps again.</summary>
    public class ClearDataTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public ClearDataTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ClearDB_RebuildsTheDatabase_AndLoadHomePage_ReloadsTheApps()
        {
            using (var host = _server.StartHost("activation_code=JOBA1"))
            {
                host.WaitFor("(Page Login)");
                SignIn(host);
                string db = Path.Combine(host.Documents, "landetecdb.db3");
                // This single user row is the baseline; after the clear the same count must fall
                // to zero.
                Assert.Equal(1, Rows<UserTable>(db));

                // The tables are dropped and made again (the signed-in user is gone); the managed code installs the app again.
                host.Do("tap btnClearDB", "(LoadingPage)");
                host.WaitFor("(Page Login)");
                Assert.Equal(0, Rows<UserTable>(db));
                // Four app rows and a second getClintVersion call mean the install ran again after
                // the tables were rebuilt.
                Assert.Equal(4, Rows<AppsTable>(db));
                Assert.Equal(2, JsonDocument.Parse(_server.Received("getClintVersion")).RootElement.GetArrayLength());

                SignIn(host);
                host.Do("tap btnHome", "(Page Login)");
                // A second sendCode call shows that btnHome's loadHomePage went back to the
                // content server.
                Assert.Equal(2, JsonDocument.Parse(_server.Received("sendCode")).RootElement.GetArrayLength());
            }
        }

        private static void SignIn(HostSession host)
        {
            host.Send("type txtUser ops");
            host.Send("type txtPass ops1");
            host.Do("tap Login", "(Page Main)");
        }

        /// <summary>
        /// Opens a read-only connection and counts the rows of the table mapped to T;
        /// Table&lt;T&gt; needs the new() constraint.
        /// </summary>
        private static int Rows<T>(string file) where T : new()
        {
            using (var db = new SQLiteConnection(file, SQLiteOpenFlags.ReadOnly))
                return db.Table<T>().Count();
        }
    }
}
