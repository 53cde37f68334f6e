using System.Collections.Generic;
using System.Linq;
using LandeTec.Beacons.Estimote;
using LandeTec.Models.Transfer;
using LandeTec.Utilities;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>The rules beacons and offline replies rest on, in-process: which cached beacon rows are active, and the
    /// parameter key a stored reply is saved and found under.</summary>
    public class BeaconAndStoredReplyRules
    {
        /// <summary>Beacons as "MAJOR MINOR ..." (hot spot = major and minor joined).</summary>
        private static List<EstimoteBeacon> Beacons(string pairs)
        {
            var n = pairs.Split(' ', System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            return Enumerable.Range(0, n.Count / 2).Select(i => new EstimoteBeacon { Major = n[2 * i], Minor = n[2 * i + 1] }).ToList();
        }

        private static Dictionary<int, Dictionary<string, string>> Rows(params string[] oids)
        {
            return oids.Select((oid, i) => (oid, i)).ToDictionary(r => r.i, r => new Dictionary<string, string> { { "oid", r.oid } });
        }

        [Theory]
        [InlineData("10 1", "21", true)]
        [InlineData("10 2", "22,23", true)]
        [InlineData("10 2 10 1", "21,22,23", true)]
        [InlineData("10 1 10 3", "21", false)]   // 103 is cached without rows: it counts as not looked up
        [InlineData("99 9", "", false)]          // never looked up
        [InlineData("", "", true)]               // no beacon in range: nothing shown, nothing to look up
        public void OnlyTheBeaconsInRangeAreActive(string inRange, string activeOids, bool allLookedUp)
        {
            BeaconsDataCache.ClearCache();
            BeaconsDataCache.AddData("101", Rows("21"));
            BeaconsDataCache.AddData("102", Rows("22", "23"));
            BeaconsDataCache.AddData("103", Rows());

            BeaconsDataCache.SetNodesActive(Beacons(inRange));
            var active = BeaconsDataCache.GetAllActiveNodes();

            Assert.Equal(Enumerable.Range(0, active.Count), active.Keys.OrderBy(k => k));
            Assert.Equal(activeOids, string.Join(",", active.Values.Select(r => r["oid"]).OrderBy(o => o)));
            Assert.Equal(allLookedUp, BeaconsDataCache.HasAllHotSpots(Beacons(inRange)));
            Assert.Equal(3, BeaconsDataCache.GetAllNodes().Count);
        }

        [Theory]
        [InlineData("psUserName=demo|psPassword=demo1", "psUserName,demo,psPassword,demo1")]
        [InlineData("psFilter=a,b", "psFilter,a&comma;b")]
        [InlineData("psNote=", "psNote,")]
        [InlineData("", "")]
        public void StoredReplyKey_KeepsEveryParameter_AndReadsBack(string parameters, string key)
        {
            var values = parameters.Length == 0 ? new Dictionary<string, string>()
                : parameters.Split('|').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);

            Assert.Equal(key, Soap.ConvertStringArrayToString(values));
            if (key.Length > 0)
                Assert.Equal(values, Soap.ConvertStringToArrayString(key));
        }

        [Fact]
        public void StoredReplyKey_WithAnOddCount_ReadsAsNoParameters()
        {
            Assert.Empty(Soap.ConvertStringToArrayString("psUserName,demo,psPassword"));
        }
    }
}
