/*
 * Stores client server URLs and per-server application records in a local SQLite file, reached
 * through one lazily created shared instance. The first read of Instance builds the helper under a
 * lock. Its constructor creates both tables only when the database file does not exist yet, then
 * opens a single async connection held in a static field that every method uses. Each method
 * blocks on the async call with Result or Wait, so callers get plain values rather than tasks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using SQLite;
using LandeTec.Database.Models;
using LandeTec.GarneLorMods;

namespace LandeTec.Database
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    class ClientDatabaseHelper
    {
        private static ClientDatabaseHelper _instance;
        private const string DatabaseFile = "ClientURLdb.db3";
        /// <summary>
        /// Resolved once when the type loads; the migration patches read this same path to reach
        /// the file.
        /// </summary>
        public static readonly string DatabasePath = Actions.GetDatabaseFolderPath(DatabaseFile);
        private static readonly object CreationLock = new object();
        private static SQLiteAsyncConnection _database;

        public const int PRODUCTION_TYPE = 1;

        /// <summary>
        /// Tables are created only when the file is absent, so an existing file is opened as is,
        /// whatever tables it already holds.
        /// </summary>
        private ClientDatabaseHelper()
        {
            if (_database == null)
            {
                Log.Information("Initializing the Client Database.");
                if (!File.Exists(DatabasePath))
                {
                    Log.Information("Performing first time initialization.");
                    MakeTables();
                }

                _database = new SQLiteAsyncConnection(DatabasePath, true);
                Log.Information("Initialization Completed.");
            }
        }

        public static ClientDatabaseHelper Instance
        {
            get
            {
                lock (CreationLock)
                {
                    // The lock makes concurrent first calls share one instance instead of each
                    // constructing its own.
                    return _instance ?? (_instance = new ClientDatabaseHelper());
                }
            }
        }

        public void ClearClientData()
        {
            try
            {
                // Both tables are emptied, not dropped, and the counts of removed rows are only
                // logged. Any failure is logged and swallowed, so a caller cannot tell whether the
                // clear succeeded.
                int urlResult = _database.ExecuteAsync("DELETE FROM [ClientURLTable]").Result;
                int apiResult = _database.ExecuteAsync("DELETE FROM [ClientAPITable]").Result;

                Log.Information("Client database clear results Url: {0} Api: {1}", urlResult, apiResult);
            }
            catch (Exception e)
            {
                Utilities.Log("Failed to clear Client tables! " + e);
            }
        }

        public void SaveUrl(string serverName, string url, string key, int serverType, string color)
        {
            // Production servers get the default color, whatever color was passed.
            if (serverType == PRODUCTION_TYPE)
            {
                color = "#6696C8";
            }

            int tmpint = 0;

            // A color is kept when, with every '#' removed, it parses as hex. For example
            // '#1A2B3C' passes as 1A2B3C, while 'blue' fails and falls back to the default.
            if (!int.TryParse(color.Replace("#", ""), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out tmpint))
            {
                color = "#6696C8";
            }

            // A row with no name, or with a URL that is not absolute such as 'folder/page', is not
            // stored; only an error naming the key is logged.
            if (!string.IsNullOrEmpty(serverName) && Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                ClientURLTable item = new ClientURLTable { Name = serverName, URL = url, Key = key, Type = serverType, Color = color };

                // Name and Key together decide between insert and update, so a second save for the
                // same pair goes through UpdateAsync with the new field values.
                if (_database.Table<ClientURLTable>().Where(row => row.Name == serverName && row.Key == key).CountAsync().Result == 0)
                {
                    _database.InsertAsync(item).Wait();
                }
                else
                {
                    _database.UpdateAsync(item).Wait();
                }
            }
            else
            {
                Log.Error("Invalid Url setup for key: " + key);
            }
        }

        public List<ClientURLTable> GetAllClientUrls()
        {
            // Only rows whose Key equals Settings.APP_CODE are returned, sorted by Name in
            // descending order.
            return _database.Table<ClientURLTable>().Where(row => row.Key == Settings.APP_CODE).OrderByDescending(row => row.Name).ToListAsync().Result;
        }

        public List<ClientURLTable> GetURLData(string urlName)
        {
            // Matches on name alone, so rows saved under different keys with the same name all
            // come back.
            return _database.Table<ClientURLTable>().Where(row => row.Name == urlName).ToListAsync().Result;
        }

        /// <summary>
        /// Creation errors are logged and swallowed, so the constructor still opens the connection
        /// afterwards.
        /// </summary>
        private static void MakeTables()
        {
            try
            {
                ExecuteTableCreation();
            }
            catch (Exception e)
            {
                Utilities.Log("Failed to create client database tables: " + e);
            }
        }

        private static void ExecuteTableCreation()
        {
            using (SQLiteConnection conn = new SQLiteConnection(DatabasePath, true))
            {
                conn.CreateTable<ClientAPITable>();
                conn.CreateTable<ClientURLTable>();
                conn.Commit();
            }
        }

        public void SaveApplicationUrl(string urlName, string applicationVersion, string applicationId, string code)
        {
            // Inserts only when no row matches URL name, application id and key together. An
            // existing match is left unchanged, so a different version passed here is not written.
            if (_database.Table<ClientAPITable>().Where(row => row.URLName == urlName && row.App_ID == applicationId && row.Key == code).CountAsync().Result <= 0)
            {
                ClientAPITable item = new ClientAPITable { URLName = urlName, Version = applicationVersion, App_ID = applicationId, Key = code };
                _database.InsertAsync(item).Wait();
            }
        }

        public string GetClientApplicationVersion(string applicationId, string serverName)
        {
            // The key is not part of this lookup, so when several keys share the same application
            // and server, the first row the query returns is used.
            var idlist = _database.Table<ClientAPITable>().Where(row => row.App_ID == applicationId && row.URLName == serverName).FirstOrDefaultAsync().Result;
            // No stored row, or a stored null version, reads as "0".
            return idlist?.Version != null ? idlist.Version : "0";
        }

        internal List<string> GetApplicationIds(string urlName, string key)
        {
            // App_ID values are sorted as stored text in descending order, and only the ids are
            // returned.
            return _database.Table<ClientAPITable>().Where(row => row.URLName == urlName && row.Key == key).OrderByDescending(row => row.App_ID).ToListAsync().Result.Select(item => item.App_ID).ToList(); 
        }
    }
}
