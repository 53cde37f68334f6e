/*
 * Creates the PageSaveDataTableV2 table in the file at DatabaseHelper.DatabasePath, and only when
 * that file exists. Errors are logged and not rethrown, so RunMigrations still records the release
 * as migrated.
 */
using System;
using System.IO;
using Serilog;
using SQLite;
using LandeTec.Database;
using LandeTec.Database.Models;
using LandeTec.GarneLorMods;

namespace LandeTec.Migration.Migrations
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    public class Version41 : Patch
    {
        public Version41()
        {
            ApplicationVersion = 41;
        }

        public override void Apply()
        {
            if (File.Exists(DatabaseHelper.DatabasePath))
            {
                var cDatabase = new SQLiteAsyncConnection(ClientDatabaseHelper.DatabasePath, true);

                try
                {
                    using (SQLiteConnection conn = new SQLiteConnection(DatabaseHelper.DatabasePath, true))
                    {
                        // CreateTable leaves an existing table and its rows in place, so running
                        // this again does not clear data.
                        conn.CreateTable<PageSaveDataTableV2>();
                        conn.Commit();
                    }
                }
                catch (Exception e)
                {
                    Utilities.Log("Exception Version41 Failed to update ClientURLTable: " + e);
                    Utilities.Log("Error Sqlite_PCL - Version42.Apply():" + e);
                }
            }

            Log.Information("Migration to version 4.1 completed.");
        }
    }
}
