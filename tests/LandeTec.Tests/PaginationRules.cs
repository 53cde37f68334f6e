/*
 * Tests Pagination without the app: rows are built in memory, keyed from 0 with vOID from 1, and
 * passed to SetNodes before filtering or reading LastOid.
 */
using System.Collections.Generic;
using System.Linq;
using LandeTec.Ui.Dynamic;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>The list rows behind search and paging: filterNodes' match (Pagination.FilterBy) and the index a next page follows (LastOid).</summary>
    public class PaginationRules
    {
        private static Dictionary<int, Dictionary<string, string>> Rows(params string[] names)
        {
            // For Ann Baker, Bob Carter, Anna Ford this gives keys 0, 1, 2 with vOID 1, 2, 3.
            return names.Select((n, i) => (i, row: new Dictionary<string, string> { ["vOID"] = (i + 1).ToString(), ["name"] = n }))
                .ToDictionary(r => r.i, r => r.row);
        }

        [Theory]
        [InlineData("ann", "Ann Baker|Anna Ford")]
        [InlineData("FORD", "Anna Ford")]
        [InlineData("zzz", "")]
        [InlineData("", "Ann Baker|Bob Carter|Anna Ford")]
        public void FilterBy_KeepsRowsContainingTheValue_IgnoringCase(string value, string expected)
        {
            var list = new Pagination();
            list.SetNodes(Rows("Ann Baker", "Bob Carter", "Anna Ford"));

            list.FilterBy(value, "name");

            // After filtering, the keys must run from 0 to Count - 1 again, so the kept rows are
            // renumbered with no gaps; with "ann" the two kept rows get keys 0 and 1.
            Assert.Equal(Enumerable.Range(0, list.Nodes.Count), list.Nodes.Keys);
            Assert.Equal(expected, string.Join("|", list.Nodes.Values.Select(r => r["name"])));
        }

        [Theory]
        [InlineData("vOID", "3")]
        [InlineData(null, "")]
        public void LastOid_IsTheLastRowsIndexField(string node, string expected)
        {
            // The config's node entry names the field LastOid reads; the null case leaves it out.
            var config = new Dictionary<string, string>();
            if (node != null)
                config["node"] = node;
            var list = new Pagination(config);
            list.SetNodes(Rows("Ann Baker", "Bob Carter", "Anna Ford"));

            // With node vOID the last row, Anna Ford, gives 3; with no node the result is the
            // empty string.
            Assert.Equal(expected, list.LastOid);
        }
    }
}
