/*
 * Drives the care app through two visits to the residents list, then checks the hot list twice: on
 * the recent page, and in the app's SQLite file opened read-only. A row chosen again must leave a
 * single entry both on screen and in the table.
 */
using System.IO;
using System.Linq;
using LandeTec.Database.Models;
using SQLite;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>A tapped list row goes on the hot list (addToHotList) and another page lists it (getHotList).</summary>
    public class HotListsTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public HotListsTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ChosenRowsAreListedAgain_OnceEach()
        {
            using (var host = CareApp.Start(_server))
            {
                CareApp.SignIn(host);
                host.Do("tap btnResidents", "(5 rows)");
                // Send does not wait for a screen; the selection is only confirmed by the row
                // count of the recent page drawn next.
                host.Send("select VC_ListView 2");
                string recent = host.Do("tap btnRecent", "(1 rows)");
                Assert.Contains("  row 0: \"Dan Ellis \" | \"North \"", recent);

                // Dan again and Ann: each is listed once.
                host.Do("tap btnBack", "(5 rows)");
                host.Send("select VC_ListView 2");
                host.Send("select VC_ListView 0");
                // Two rows, not three: selecting Dan a second time must not add another entry.
                recent = host.Do("tap btnRecent", "(2 rows)");
                Assert.Contains("\"Ann Baker \" | \"East \"", recent);
                Assert.Contains("\"Dan Ellis \" | \"North \"", recent);

                // Opened read-only while the app still runs, so the check reads what the app has
                // written without changing it.
                using (var db = new SQLiteConnection(Path.Combine(host.Documents, "landetecHotListdb.db3"), SQLiteOpenFlags.ReadOnly))
                {
                    var rows = db.Table<HotListTable>().ToList();
                    Assert.Equal(2, rows.Count);
                    Assert.All(rows, r => Assert.Equal(("recent", 202, "default"), (r.ListName, r.APP_APPID, r.Key)));
                    // Data stores the row as alternating field names and values, its vOID 4
                    // included.
                    Assert.Contains(rows, r => r.Data == "vOID~4~name~Dan Ellis~wing~North");
                }
            }
        }
    }
}
