/*
 * Applies versioned data patches once per application release. RunMigrations turns the release
 * string into a number and compares it with the number stored in a file in the personal folder; it
 * stops if they match. Otherwise it finds every concrete Patch subclass in the
 * LandeTec.Migration.Migrations namespace by reflection. It applies those newer than the stored
 * number in ascending version order, then records the current release number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Serilog;
using LandeTec.Migration.Comparers;

namespace LandeTec.Migration
{
    public static class Migration
    {
        private const string MigrationFile = "migration_data";
        /// <summary>
        /// The comparer both sorts by version and decides duplicates, so of two patches with the
        /// same ApplicationVersion only the first added is kept.
        /// </summary>
        private static readonly SortedSet<Patch> Patches = new SortedSet<Patch>(new SortByVersion());

        /// <summary>
        /// Run any new migrations for this update.
        /// </summary>
        /// <param name="applicationVersion">The version of the running application.</param>
        public static void RunMigrations(string applicationVersion)
        {
            // Dots are removed, so '3.9' becomes 39, which matches Patch versions such as 39.
            int? applicationInt = int.Parse(applicationVersion.Replace(".", string.Empty));

            int migrationVersion = LoadLastMigrationVersion();
            if (migrationVersion == applicationInt)
            {
                Log.Information("Migrations have already run for this release.");
                return;
            }

            LoadMigrations();

            foreach (Patch patch in FilterPatches(migrationVersion))
            {
                if (migrationVersion < patch.ApplicationVersion)
                {
                    patch.Apply();
                }
                else
                {
                    Log.Information("Skipping {0} already applied.", patch.GetType().AssemblyQualifiedName);
                }
            }

            // The release number is saved even when no patch ran, so the next start of the same
            // release returns early.
            SaveLastMigrationVersion((applicationInt).ToString());
        }

        /// <summary>
        /// Get all Patches that apply to the existing data.
        /// </summary>
        /// <param name="migrationVersion">The last patch version applied, as read by LoadLastMigrationVersion.</param>
        private static IEnumerable<Patch> FilterPatches(double migrationVersion)
        {
            return Patches.Where(element => element.ApplicationVersion > migrationVersion).ToList();
        }

        private static int LoadLastMigrationVersion()
        {
            string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), MigrationFile);

            try
            {
                using (var reader = new StreamReader(filename))
                {
                    var migrationString = reader.ReadToEnd();
                    // An empty file counts as 0.
                    return string.IsNullOrEmpty(migrationString) ? 0 : int.Parse(migrationString);
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable file also gives 0, so every known patch is applied.
                Log.Warning("Exception reading last migration version assuming initial upgrade: {0}", ex);
                return 0;
            }
        }

        private static void SaveLastMigrationVersion(string version)
        {
            string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), MigrationFile);
            // Passing false overwrites the file, so it holds only the latest number.
            using (var writer = new StreamWriter(filename, false))
            {
                writer.Write(version);
                writer.Flush();
            }
        }

        private static void LoadMigrations()
        {
            try
            {
                var match = AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => GetLoadableTypes(assembly)).Where(type => type.IsClass && type.Namespace == "LandeTec.Migration.Migrations" && type.IsSubclassOf(typeof(Patch)) && !type.IsAbstract);
                foreach (Type v in match)
                {
                    Patch migration = (Patch)Activator.CreateInstance(v);

                    Patches.Add(migration);
                }
            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log("Exception loading migrations: " + e);
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the ones that did load are still searched.
                return e.Types.Where(t => t != null);
            }
        }
    }
}
