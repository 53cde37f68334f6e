/*
 * Keeps recently used items for named lists in a local SQLite file, scoped by list name,
 * application id and key. A lazily created shared instance opens one static async connection, and
 * creates the table on first run. SaveToHotList refreshes the timestamp of a matching entry or
 * inserts a new one. GetHotList reads the newest entries, turns each '~' separated Data string
 * into a dictionary and keeps one entry per oid. RemoveOld trims a list by age across all
 * applications and keys.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using Serilog;
using LandeTec.Database.Models;
using LandeTec.GarneLorMods;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace LandeTec.Database
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    /// <summary>
    /// Singleton over landetecHotListdb.db3 holding recently used items per list, app and key.
    /// </summary>
    class HotListDatabase
    {
        private static readonly string DatabasePath = Actions.GetDatabaseFolderPath(DatabaseFile);
        private static readonly object CreationLock = new object();
        private static SQLiteAsyncConnection _database;

        /// <summary>
        /// This is the default read limit for GetHotList and the row count above which RemoveOld
        /// starts deleting.
        /// </summary>
        public const int HOLD_MAX = 100;
        private const string DatabaseFile = "landetecHotListdb.db3";
        private static HotListDatabase _instance;

        public static HotListDatabase Instance
        {
            get
            {
                lock (CreationLock)
                {
                    return _instance ?? (_instance = new HotListDatabase());
                }
            }
        }
        private HotListDatabase()
        {
            if (_database == null)
            {
                Log.Information("Initializing the Hotlist Database.");
                // The table is created only when the file is missing; an existing file is opened
                // as found.
                if (!File.Exists(DatabasePath))
                {
                    Log.Information("Performing first time initialization.");
                    MakeTables();
                }

                _database = new SQLiteAsyncConnection(DatabasePath, true);
                Log.Information("Initialization Completed.");
            }
        }

        /// <summary>
        /// Creation failures are logged in detail but not rethrown, so the connection is opened
        /// regardless.
        /// </summary>
        private static void MakeTables()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(DatabasePath, true))
                {
                    conn.CreateTable<HotListTable>();
                    conn.Commit();
                }
            }
            catch (Exception e)
            {
                Utilities.Log("Error Sqlite_PCL - MakeTables() e:" + e);
                Log.Error("========================== Error Sqlite_PCL - MakeTables() ================================ ");
                Log.Error(e.Message);
                Log.Error(e.StackTrace);
                Log.Error("=========================================================================================== ");
            }
        }

        public Task<int> SaveToHotList(int AppID, string ListName, string key, string Data)
        {
            try
            {
                // The lookup matches Data as given, the same form the insert stores.
                List<HotListTable> list = _database.QueryAsync<HotListTable>("SELECT *  FROM [HotListTable] WHERE [ListName] = ? AND [APP_APPID] = ? AND [Key] = ? AND [Data] = ?; ", ListName, AppID, key, Data).Result;

                // An existing match only gets its LastDate refreshed, which moves it to the front
                // of the GetHotList ordering; the same Data is not added twice.
                if (list.Count > 0)
                {
                    var item = list[0];
                    item.LastDate = GetTimestamp();

                    return _database.UpdateAsync(item);
                }
                else
                {
                    HotListTable item = new HotListTable();
                    item.APP_APPID = AppID;
                    item.ListName = ListName;
                    item.Key = key;
                    item.Data = Data;
                    item.LastDate = GetTimestamp();

                    return _database.InsertAsync(item);
                }
            }
            catch (Exception e)
            {
                Utilities.Log("Exception saving HotList:" + e);
                // Only the blocking lookup throws here; an error in the returned insert or update
                // reaches the caller through that task.
                throw e;
            }
        }

        public Dictionary<int, Dictionary<string, string>> GetHotList(int appID, string ListName, string key)
        {
            return GetHotList(appID, ListName, key, HOLD_MAX);
        }

        public Dictionary<int, Dictionary<string, string>> GetHotList(int appID, string ListName, string key, int limit)
        {
            Dictionary<int, Dictionary<string, string>> hotListCollection = new Dictionary<int, Dictionary<string, string>>();

            // DISTINCT over Key, Data and LastDate drops rows that are identical in all three.
            // LIMIT applies after sorting newest first, so a limit of 10 yields the ten most
            // recent.
            List<HotListTable> hotListData = _database.QueryAsync<HotListTable>("SELECT DISTINCT [Key],[Data],[LastDate]  FROM [HotListTable] WHERE [ListName] = ? AND [APP_APPID] = ? AND [Key] = ?  ORDER BY [LastDate] DESC LIMIT ?;", ListName, appID, key, limit).Result;

            List<Dictionary<string, string>> hotlistData = new List<Dictionary<string, string>>();
            foreach (HotListTable item in hotListData)
            {
                Dictionary<string, string> itemDict = new Dictionary<string, string>();
                // Data holds alternating keys and values joined by '~' after HTML decoding. For
                // example 'title~Report~oid~7' gives title=Report and oid=7.
                string[] parts = WebUtility.HtmlDecode(item.Data).Split('~');
                if (parts.Length % 2 == 0)
                {
                    for (int i = 0; i < parts.Length; i++)
                    {
                        // The ++i steps past the value, so each pass consumes one key and its
                        // value.
                        itemDict.Add(parts[i], parts[++i]);
                    }
                }
                else
                {
                    // With an odd count no pairs are taken, so the entry holds only the ^date
                    // added below.
                    Utilities.Log("ListName: " + ListName + " has odd number of key / data points.");
                }
                // Every entry carries ^date, the stored timestamp, unless Data already supplied
                // one.
                if (!itemDict.ContainsKey("^date"))
                {
                    itemDict.Add("^date", item.LastDate);
                }

                hotlistData.Add(itemDict);
            }

            bool hasOid = false;
            Dictionary<string, Dictionary<string, string>> hotlistRelData = new Dictionary<string, Dictionary<string, string>>();
            foreach (Dictionary<string, string> item in hotlistData)
            {
                // vOID takes precedence over oid. Rows arrive newest first, so the first entry
                // seen for an id is its most recent, and later ones with that id are dropped.
                if (item.ContainsKey("vOID"))
                {
                    hasOid = true;
                    if (!hotlistRelData.ContainsKey(item["vOID"]))
                    {
                        hotlistRelData.Add(item["vOID"], item);
                    }
                }
                else if (item.ContainsKey("oid"))
                {
                    hasOid = true;
                    if (!hotlistRelData.ContainsKey(item["oid"]))
                    {
                        hotlistRelData.Add(item["oid"], item);
                    }
                }
            }

            // When no entry has an id, all entries are returned. When at least one has, only
            // entries with an id are returned and the rest are left out.
            if (!hasOid)
            {
                foreach (Dictionary<string, string> item in hotlistData)
                {
                    // Result keys are 0, 1, 2 and so on, in the order entries are added.
                    hotListCollection.Add(hotListCollection.Count, item);
                }
            }
            else
            {
                foreach (string itemKey in hotlistRelData.Keys)
                {
                    hotListCollection.Add(hotListCollection.Count, hotlistRelData[itemKey]);
                }
            }

            return hotListCollection;
        }

        /// <summary>
        /// Local time as yyyyMMddHHmmss gives fixed-width digits, so ordering LastDate as text
        /// matches ordering by time.
        /// </summary>
        public string GetTimestamp()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        public async Task<int> RemoveOld(string ListName)
        {
            // Filters by list name only, across every application and key.
            List<HotListTable> hotlist = _database.QueryAsync<HotListTable>("SELECT [ID],[LastDate] FROM [HotListTable] WHERE [ListName] = ? ORDER BY [LastDate] DESC;", ListName).Result;
            List<HotListTable> deleteList = new List<HotListTable>();
            int idx = 0;
            int i = 0;
            // Positions count from zero in newest-first order, and only positions above HOLD_MAX
            // are deleted. With 150 rows, positions 101 to 149 go: 49 deletions, leaving 101 rows.
            if (hotlist.Count > HOLD_MAX)
            {
                foreach (HotListTable item in hotlist)
                {
                    if (idx > HOLD_MAX)
                    {
                        deleteList.Add(item);
                    }
                    idx++;
                }

                foreach (HotListTable item in deleteList)
                {
                    // Each DeleteAsync yields the rows it affected, so the sum is the number
                    // removed. The deletes run one after another.
                    i += await _database.DeleteAsync(item);
                }
            }

            return i;
        }
    }
}
