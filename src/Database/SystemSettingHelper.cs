/*
 * Stores settings as key rows with value, token and extra fields in a local SQLite file. Each row
 * is scoped to the current Settings.GARNELOR_SERVER_URL, so one key holds separate values per
 * server. Every instance shares one static async connection, opened by the first constructor call
 * after the table is made for a missing file. SaveKey upserts by key and server URL, and the
 * getters read the same pair back.
 */
using System;
using System.IO;
using System.Linq;
using SQLite;
using LandeTec.Database.Models;
using LandeTec.GarneLorMods;

namespace LandeTec.Database
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    // Local storage for system settings
    public class SystemSettingHelper
    {
        private const string DatabaseFile = "landetecSystemSettingsdb.db3";
        public static readonly string DatabasePath = Actions.GetDatabaseFolderPath(DatabaseFile);
        private static readonly object CreationLock = new object();
        private static SQLiteAsyncConnection _database;
        private static SystemSettingHelper _instance;
        private const int NO_ID = -1;

        /// <summary>
        /// The constructor is public and not locked; later instances reuse the static connection
        /// opened by the first.
        /// </summary>
        public SystemSettingHelper()
        {
            if (_database == null)
            {
                if (!File.Exists(DatabasePath))
                {
                    MakeTables();
                }

                _database = new SQLiteAsyncConnection(DatabasePath, true);
            }
        }

        public QuerryResult SaveKey(string key, string value, string token, string extra)
        {
            QuerryResult result = QuerryResult.Error;

            SystemSettingTable item = _database.Table<SystemSettingTable>().Where(row => row.Key == key && row.URL == Settings.GARNELOR_SERVER_URL).FirstOrDefaultAsync().Result;

            // A missing row is inserted and reported as Saved. An existing one has value, token
            // and extra all overwritten and is reported as Updated.
            if (item == null)
            {
                item = new SystemSettingTable { Key = key, Value = value, Token = token, Extra = extra, URL = Settings.GARNELOR_SERVER_URL };
                _database.InsertAsync(item).Wait();
                result = QuerryResult.Saved;
            }
            else
            {
                item.Value = value;
                item.Token = token;
                item.Extra = extra;
                _database.UpdateAsync(item).Wait();
                result = QuerryResult.Updated;
            }
            return result;
        }

        public QuerryResult SaveKey(string key, string value)
        {
            // The shorter overloads pass empty strings, which also overwrite stored fields. For
            // example, SaveKey(k, v) after SaveKeyToken(k, v, t) leaves Token empty.
            return SaveKey(key, value, "", "");
        }

        public QuerryResult SaveKeyToken(string key, string value, string token)
        {
            return SaveKey(key, value, token, "");
        }

        public QuerryResult SaveKeyExtra(string key, string value, string extra)
        {
            return SaveKey(key, value, "", extra);
        }

        public bool HasValueForKey(string key)
        {
            // Returns false when no row exists or the value is null or blank.
            SystemSettingTable item = _database.Table<SystemSettingTable>().Where(row => row.Key == key && row.URL == Settings.GARNELOR_SERVER_URL).FirstOrDefaultAsync().Result;
            return item != null && !string.IsNullOrWhiteSpace(item.Value);
        }

        public string GetValueforKey(string key)
        {
            // These getters take the row for the key and the current server URL; they throw
            // if none exists.
            return _database.Table<SystemSettingTable>().Where(row => row.Key == key && row.URL == Settings.GARNELOR_SERVER_URL).FirstAsync().Result.Value;
        }

        public string GetTokenforKey(string key)
        {
            return _database.Table<SystemSettingTable>().Where(row => row.Key == key && row.URL == Settings.GARNELOR_SERVER_URL).FirstAsync().Result.Token;
        }

        public string GetExtaforKey(string key)
        {
            return _database.Table<SystemSettingTable>().Where(row => row.Key == key && row.URL == Settings.GARNELOR_SERVER_URL).FirstAsync().Result.Extra;
        }

        /// <summary>
        /// Creation errors are logged and swallowed, and the connection is opened anyway.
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
                conn.CreateTable<SystemSettingTable>();
                conn.Commit();
            }
        }

        /// <summary>
        /// SaveKey returns Saved or Updated; Error is only its starting value.
        /// </summary>
        public enum QuerryResult { completed, Error, Saved, Updated }
    }
}
