/*
 * Keeps a static in-memory map from a beacon reference string to that beacon's node data, each
 * entry with an active flag. AddData stores or replaces an entry and marks it active.
 * SetNodesActive, given detected beacons, first marks every entry inactive and then reactivates
 * those whose key is Major followed by Minor. GetAllActiveNodes and GetAllNodes flatten the stored
 * inner dictionaries into one new dictionary numbered from zero. HasAllHotSpots and HasHotSpot
 * report whether entries exist with at least one node.
 */
using System.Collections.Generic;
using LandeTec.Models.Transfer;
using static LandeTec.Beacons.Estimote.BeaconManagement;

namespace LandeTec.Beacons.Estimote
{
    public static class BeaconsDataCache
    {
        static Dictionary<string, BeaconsData> _cacheData = new Dictionary<string, BeaconsData>();

        /// <summary>
        /// Assigning Data through the property also sets IsActive to true.
        /// </summary>
        class BeaconsData
        {
            Dictionary<int, Dictionary<string, string>> _data = new Dictionary<int, Dictionary<string, string>>();

            public bool IsActive;

            public Dictionary<int, Dictionary<string, string>> Data
            {
                get => _data;
                set
                {
                    _data = value;
                    IsActive = true;
                }
            }
        }

        public static bool HasKey(string key) => _cacheData.ContainsKey(key);

        /// <summary>
        /// Swaps in a new dictionary rather than clearing the old one.
        /// </summary>
        public static void ClearCache() => _cacheData = new Dictionary<string, BeaconsData>();

        /// <summary>
        /// Creates the entry on first use, then replaces its data and marks it active.
        /// </summary>
        public static void AddData(string garnelorBeaconReference, Dictionary<int, Dictionary<string, string>> data)
        {
            if (!_cacheData.ContainsKey(garnelorBeaconReference))
            {
                _cacheData.Add(garnelorBeaconReference, new BeaconsData());
            }

            _cacheData[garnelorBeaconReference].Data = data;
            _cacheData[garnelorBeaconReference].IsActive = true;
        }

        public static void SetNodesActive(IEnumerable<EstimoteBeacon> data)
        {
            //make  all nodes inactive first
            foreach (var key in _cacheData.Keys)
            {
                // Only the IsActive field of each value changes, so the dictionary itself is not
                // modified while its keys are enumerated.
                SetNodesActive(key, false);
            }

            //make the beacons that are showing as active, active in the cache data
            foreach (EstimoteBeacon beacon in data)
            {
                // The key is Major and Minor written back to back, for example Major 12 and Minor
                // 345 give "12345"; beacons with no cached entry are ignored.
                SetNodesActive(
                    string.Format(
                        "{0}{1}",
                        beacon.Major,
                        beacon.Minor),
                    true);
            }
        }

        /// <summary>
        /// Unknown references are ignored; no entry is created.
        /// </summary>
        public static void SetNodesActive(string garnelorBeaconReference, bool isActive = true)
        {
            if (_cacheData.ContainsKey(garnelorBeaconReference))
            {
                _cacheData[garnelorBeaconReference].IsActive = isActive;
            }
        }

        public static Dictionary<int, Dictionary<string, string>> GetDataForBeaconReference(string garnelorBeaconReference)
        {
            if (!_cacheData.ContainsKey(garnelorBeaconReference))
            {
                // A missing reference yields a new empty dictionary that is not stored in the
                // cache.
                return new Dictionary<int, Dictionary<string, string>>();
            }

            return _cacheData[garnelorBeaconReference].Data;
        }

        public static Dictionary<int, Dictionary<string, string>> GetAllActiveNodes()
        {
            var data = new Dictionary<int, Dictionary<string, string>>();

            foreach (var item in _cacheData.Values)
            {
                if (item.IsActive)
                {
                    foreach (var nodeArray in item.Data.Values)
                    {
                        // data.Count serves as the next key, so the original int keys are dropped
                        // and entries are renumbered 0, 1, 2 in enumeration order; for example,
                        // two active beacons with 2 and 1 nodes give keys 0, 1 and 2.
                        data.Add(data.Count, nodeArray);
                    }
                }
            }

            return data;
        }

        public static Dictionary<int, Dictionary<string, string>> GetAllNodes()
        {
            var data = new Dictionary<int, Dictionary<string, string>>();

            foreach (var item in _cacheData.Values)
            {
                foreach (var nodeArray in item.Data.Values)
                {
                    // Same renumbering as GetAllNodes' active counterpart, but inactive entries
                    // are included.
                    data.Add(data.Count, nodeArray);
                }
            }

            return data;
        }

        /// <summary>
        /// An empty beacon sequence returns true; the first beacon without a hot spot returns false
        /// at once.
        /// </summary>
        public static bool HasAllHotSpots(IEnumerable<EstimoteBeacon> beacons)
        {
            foreach (EstimoteBeacon beacon in beacons)
            {
                if (!HasHotSpot(
                    string.Format(
                        "{0}{1}",
                        beacon.Major,
                        beacon.Minor)))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool HasHotSpot(string hotSpot)
        {
            if (_cacheData.ContainsKey(hotSpot))
            {
                // An entry that exists but holds no nodes counts as absent.
                return _cacheData[hotSpot].Data.Count > 0;
            }
            else
            {
                return false;
            }
        }
    }
}
