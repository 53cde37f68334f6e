/*
 * On Android, moves each .db3 file from the app's file folder to the database folder when the two
 * paths differ. On other platforms it only logs completion.
 */
using System;
using System.IO;
using System.Linq;
using Serilog;

namespace LandeTec.Migration.Migrations
{
    public class Version36 : Patch
    {
        public Version36()
        {
            ApplicationVersion = 36;
        }

        public override void Apply()
        {
            var dbDirPath = Actions.GetFileFolderPath(string.Empty);
            // Backwards compatibility for PCL Android Libraries.
            if (Directory.Exists(dbDirPath))
            {
                // Only files directly in the folder whose names end in .db3 are considered.
                var files = Directory.EnumerateFiles(dbDirPath).Where(file => file.EndsWith(".db3", StringComparison.CurrentCulture));
                foreach (string filePath in files)
                {
                    if (Settings.os == Settings.ANDROID)
                    {
                        try
                        {
                            var newPath = Actions.GetDatabaseFolderPath(Path.GetFileName(filePath));
                            // Where both folders are the same there is nothing to move.
                            if (newPath == filePath)
                            {
                                continue;
                            }
                            Log.Information("Migrating file {0} to {1}", filePath, newPath);
                            // Any existing file at the target is removed first, since File.Move
                            // fails when its destination exists.
                            File.Delete(newPath);
                            File.Move(Actions.GetFileFolderPath(filePath), newPath);
                        }
                        catch (IOException e)
                        {
                            Log.Warning("Failed to migrate database to 3.6 {0}.", e);
                            // On an IO failure the source file is kept unless it already reached
                            // the target, so no database is lost.
                            if (File.Exists(Actions.GetDatabaseFolderPath(Path.GetFileName(filePath))))
                            {
                                File.Delete(filePath);
                            }
                        }
                    }
                }
            }
            Log.Information("Migration to version 3.6 completed.");
        }
    }
}
