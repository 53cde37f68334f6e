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
    /// <summary>
    /// Rebuilds ClientURLTable to match the current model, keeping existing rows.
    /// </summary>
    public class Version39 : Patch
    {
        public Version39()
        {
            ApplicationVersion = 39; 
        }

        public override void Apply()
        {
            try
            {
                if (File.Exists(ClientDatabaseHelper.DatabasePath))
                {
                    var database = new SQLiteAsyncConnection(ClientDatabaseHelper.DatabasePath, true);
                    // Rows are read into memory before the drop, since the drop loses them.
                    var urlList = database.Table<ClientURLTable>().ToListAsync().Result;

                    using (SQLiteConnection conn = new SQLiteConnection(ClientDatabaseHelper.DatabasePath, true))
                    {
                        // Drop, create and reinsert run in one transaction, so a failure rolls
                        // back to the original table and rows.
                        conn.RunInTransaction(() =>
                        {
                            conn.DropTable<ClientURLTable>();
                            conn.CreateTable<ClientURLTable>();

                            foreach (ClientURLTable item in urlList)
                            {
                                // might not have the color for some of the servers
                                item.Color = string.IsNullOrEmpty(item.Color) ? "#6696C8" : item.Color;
                                conn.Insert(item);
                            }
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is only logged; the transaction leaves the original rows on disk.
                Utilities.Log("Exception Version39 Failed to update ClientURLTable: " + e);
            }

            Log.Information("Migration to version 3.9 completed.");
        }
    }
}
