using System.Linq;
using System.Text.Json;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>A search bar's text goes with the list's method, rows are grouped, pages of rows
    /// follow the last one shown, and filterNodes keeps the rows matching an entry.</summary>
    public class SearchAndPagesTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public SearchAndPagesTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void SearchGroupsPagesAndFilter()
        {
            using (var host = CareApp.Start(_server))
            {
                CareApp.SignIn(host);

                // Residents: grouped by wing (config groupBy,wing).
                string residents = host.Do("tap btnResidents", "(5 rows)");
                var groups = Screens.Lines(residents, "  group ").ToList();
                Assert.Equal(3, groups.Count);
                Assert.Contains("\"E\"", groups[0]);
                Assert.Contains("\"W\"", groups[2]);

                string found = host.Do("type srchResidents Ann", "(2 rows)");
                Assert.Contains("  row 0: \"Ann Baker \" | \"East \"", found);
                Assert.Contains("  row 1: \"Anna Ford \" | \"West \"", found);
                host.Do("type srchResidents zzz", "(0 rows)");
                host.Do("type srchResidents ", "(5 rows)");
                Assert.Equal(new[] { "Ann", "zzz" }, Params("jobbGetResidents", "psSearch").Where(p => p != ""));

                // Visits: pages of 4, each asked for after the last vOID shown, until none is left.
                host.Send("tap btnBack");
                string visits = host.Do("tap btnVisits", "(10 rows)");
                Assert.Contains("  row 9: \"Visit 10 Anna \" | \"2024-02-10 \"", visits);
                Assert.Equal(new[] { "0", "4", "8", "10" }, Params("jobbGetVisits", "psLastOid"));

                string ann = host.Do("type txtVisitor ann", "(4 rows)");
                Assert.Contains("  row 3: \"Visit 10 Anna \"", ann);
                host.Do("type txtVisitor ", "(10 rows)");
            }
        }

        private string[] Params(string method, string name)
        {
            using (var doc = JsonDocument.Parse(_server.Received("soap")))
                return doc.RootElement.EnumerateArray()
                    .Where(e => e.GetProperty("method").GetString() == method)
                    .Select(e => e.GetProperty("params").GetProperty(name).GetString())
                    .ToArray();
        }
    }
}
