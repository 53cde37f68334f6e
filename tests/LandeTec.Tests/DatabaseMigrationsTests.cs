/*
 * Each test starts the host on a fresh folder with no server, waits for the client key page and
 * quits it. It then reads the log file, the migration_data file and the two SQLite databases left
 * in that folder. The first test checks which patches ran, the resulting tables and that a second
 * start runs none. The second test winds the stored version back and checks that the database
 * content survives the patch running again. AssertTables compares each model's sqlite-net mapping
 * with the columns actually present.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LandeTec.Database.Models;
using SQLite;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>The first use of the database runs the patches newer than the stored version, once, in order.</summary>
    public class DatabaseMigrationsTests
    {
        [Fact]
        public void FreshFolder_RunsThePatchesOnceInOrder_AndCreatesTheTables()
        {
            using (var host = HostSession.Start())
            {
                host.WaitFor("(ClientKeyPage)");
                // The exit code of 0 is asserted before any file is read, so every check looks at
                // what a finished run left behind.
                Assert.Equal(0, host.Quit());

                string log = File.ReadAllText(host.LogFile);
                // The capture group takes the version text after "Migration to version", in log
                // order. Comparing with 3.6, 3.9, 4.1 therefore checks both which patches ran and
                // the order they ran in.
                var applied = Regex.Matches(log, @"Migration to version (\S+) completed\.").Select(m => m.Groups[1].Value).ToArray();
                Assert.Equal(new[] { "3.6", "3.9", "4.1" }, applied);

                // The stored version is the running framework version (digits of IApplicationVersion).
                string running = typeof(GarnelorXamarinApplication).Assembly.GetName().Version.ToString().Replace(".", "");
                Assert.Equal(running, File.ReadAllText(Path.Combine(host.Documents, "migration_data")));

                AssertTables(Path.Combine(host.Documents, "landetecdb.db3"),
                    typeof(SettingsTable), typeof(ImagesTable), typeof(MetaDataTable), typeof(FormTemplatesTable),
                    typeof(FormTemplatesMetadataTable), typeof(ReturnedData), typeof(StoredDataTable), typeof(StoredFormTable),
                    typeof(UserTable), typeof(HTMLTable), typeof(StoredAssessmentTable), typeof(AppsTable),
                    typeof(LastValueTable), typeof(PageSaveDataTableV2), typeof(QuickModeTable), typeof(CacheTable));
                AssertTables(Path.Combine(host.Documents, "ClientURLdb.db3"), typeof(ClientAPITable), typeof(ClientURLTable));
                // The first use also stores the code entry app's two rows.
                using (var db = new SQLiteConnection(Path.Combine(host.Documents, "landetecdb.db3"), SQLiteOpenFlags.ReadOnly))
                    Assert.Equal(new[] { "Download", "codeDownload" },
                        db.Table<MetaDataTable>().Where(m => m.APP_APPID == "-1").Select(m => m.Tag).OrderBy(t => t, StringComparer.Ordinal).ToArray());

                // Started again on the same folder, no patch runs again.
                using (var again = HostSession.Start(host.Home, null))
                {
                    again.WaitFor("(ClientKeyPage)");
                    Assert.Equal(0, again.Quit());
                }
                log = File.ReadAllText(host.LogFile);
                // Both starts share one home folder and one log file, so a count still at three
                // shows the second start added no migration line.
                Assert.Equal(3, Regex.Matches(log, @"Migration to version \S+ completed\.").Count);
                Assert.Contains("Migrations have already run for this release.", log);
            }
        }

        [Fact]
        public void UpgradeFromBefore36_KeepsTheDatabases()
        {
            using (var host = HostSession.Start())
            {
                host.WaitFor("(ClientKeyPage)");
                Assert.Equal(0, host.Quit());
                string database = Path.Combine(host.Documents, "landetecdb.db3");
                // The marker row is written through a writable connection before the version is
                // wound back, so its survival can be checked afterwards.
                using (var db = new SQLiteConnection(database))
                    db.Insert(new SettingsTable { Name = "marker", Value = "kept" });
                // "35" is a stored version older than 3.6 in the same digit form, so the next
                // start must run the 3.6 patch again.
                File.WriteAllText(Path.Combine(host.Documents, "migration_data"), "35");

                using (var again = HostSession.Start(host.Home, null))
                {
                    again.WaitFor("(ClientKeyPage)");
                    Assert.Equal(0, again.Quit());
                }
                // Two completions of 3.6 are expected: one from the first start and one from the
                // restart.
                Assert.Equal(2, Regex.Matches(File.ReadAllText(host.LogFile), @"Migration to version 3\.6 completed\.").Count);
                using (var db = new SQLiteConnection(database, SQLiteOpenFlags.ReadOnly))
                    Assert.Equal("kept", db.Table<SettingsTable>().Where(r => r.Name == "marker").First().Value);
            }
        }

        /// <summary>
        /// GetTableInfo returns no columns for a table that does not exist, so the count check
        /// reports a missing table by name. Every column sqlite-net maps for the model must then
        /// appear in the file. Extra columns in the file are allowed.
        /// </summary>
        private static void AssertTables(string file, params Type[] models)
        {
            using (var db = new SQLiteConnection(file, SQLiteOpenFlags.ReadOnly))
            {
                foreach (var model in models)
                {
                    var mapping = db.GetMapping(model);
                    var columns = db.GetTableInfo(mapping.TableName).Select(c => c.Name).ToList();
                    Assert.True(columns.Count > 0, $"{Path.GetFileName(file)} has no table {mapping.TableName}");
                    foreach (var column in mapping.Columns)
                        Assert.Contains(column.Name, columns);
                }
            }
        }
    }
}
