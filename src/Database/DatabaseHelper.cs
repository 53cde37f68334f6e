/*
 * Stores and reads the app's local SQLite data: downloaded app pages, images, page metadata, form
 * templates, settings, cached server responses, stored assessments, users and saved page input. A
 * singleton built on first use runs migrations, creates the tables on a first install, then opens
 * one static SQLiteAsyncConnection that the instance methods share. Most methods block on the
 * async calls through .Result or .Wait. Most writes select first and then update or insert,
 * matching on a few key columns. LastUpdate values track freshness: the getLastUpdateDate
 * overloads read the newest one, the reset methods set them to "0", and DeleteNonUpdatedRows
 * deletes rows still at "0".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LandeTec.Application.ActionLogic;
using LandeTec.Application.TestingFramework;
using LandeTec.Database.Models;
using LandeTec.Migration.Migrations;
using LandeTec.nodes;
using LandeTec.Ui.Dynamic;
using LandeTec.GarneLorMods;
using SQLite;
using Serilog;


namespace LandeTec.Database
{
    using Utilities = LandeTec.GarneLorMods.Utilities;
    public class DatabaseHelper
    {
        #region Properties

        /// <summary>
        /// Page name given to the two default metadata rows that AddDefaultApplications inserts for
        /// the code entry screen.
        /// </summary>
        public static readonly String BLANK_APP_INSTALL = "BlankAppInstall";
        public static readonly String HOME_APP_SETTINGS = "HomeAppSettings";
        public static readonly String APPID = "appId";
        public const String ANDROID = "android";
        public const String ISO = "iso";
        public const String WINDOWS8 = "windows8";
        public const String HOME_APP_INSTALL = "HomeAppInstall";
        /// <summary>
        /// File name only; DatabasePath below turns it into the full location that every connection
        /// in this class opens.
        /// </summary>
        private const string DatabaseFile = "landetecdb.db3";
        /// <summary>
        /// Worked out once, during type initialisation, so every connection in this class uses the
        /// same file.
        /// </summary>
        public static readonly string DatabasePath = Actions.GetDatabaseFolderPath(DatabaseFile);
        /// <summary>
        /// Guards creation and replacement of the singleton in Instance and
        /// ReloadDatabaseConnection.
        /// </summary>
        private static readonly object CreationLock = new object();
        private static DatabaseHelper _instance;
        /// <summary>
        /// Static and shared by all instances; the constructor opens it only while it is null,
        /// which is why ReloadDatabaseConnection clears it before building a new instance.
        /// </summary>
        private static SQLiteAsyncConnection _database;
        /// <summary>
        /// Retry counter for savePage, shared by all calls. It goes up on each failure and goes
        /// back to zero only after the fifth failure in a row.
        /// </summary>
        public static int PageSaveCount = 0;

        /// <summary>
        /// Set to false by savePage once its retries are used up; no code in this class sets it
        /// back to true.
        /// </summary>
        public static bool SavedWithoutError { get; internal set; }
        #endregion

        #region Init

        /// <summary>
        ///     Private constructor for singleton pattern.
        /// </summary>
        private DatabaseHelper()
        {
            // Skips all setup when a connection already exists, so creating a second instance does
            // not rerun migrations or reopen the file.
            if (_database == null)
            {
                Log.Information("Initializing the Application Database.");
                Log.Information("Checking for pending migrations");
                // Migrations run before the file check. The check that follows therefore sees
                // whatever state the migrations leave on disk.
                Migration.Migration.RunMigrations(Settings.FRAMEWORK_VERSION);
                // Only a missing file triggers table creation and the default rows. An existing
                // file is opened as it is.
                if (!File.Exists(DatabasePath))
                {
                    Log.Information("Performing first time initialization.");
                    MakeTables();
                }
                // The async connection is opened only after table creation has finished and closed
                // its own synchronous connection.
                _database = new SQLiteAsyncConnection(DatabasePath);
                Log.Information("Initialization Completed.");
            }
        }

        /// <summary>
        ///     Returns the current instance of this class.
        /// </summary>
        public static DatabaseHelper Instance
        {
            get
            {
                // Creation happens inside the lock, so two threads that reach Instance at once
                // still get one DatabaseHelper and one migration run.
                lock (CreationLock)
                {
                    return _instance ?? (_instance = new DatabaseHelper());
                }
            }
        }

        /// <summary>
        /// Re-Initialize the database
        /// </summary>
        internal void ReloadDatabaseConnection()
        {
            Log.Information("Re-Initializing the application database connection.");
            lock (CreationLock)
            {
                // Clearing the static connection first makes the new constructor go through
                // migrations, the first-run check and a fresh connection, instead of skipping
                // setup.
                _database = null;
                _instance = new DatabaseHelper();
            }
        }

        /// <summary>
        ///     Creates the tables for the database if they do not exsit.
        /// </summary>
        private static void MakeTables()
        {
            try
            {
                // Uses its own short-lived synchronous connection because this runs from the
                // constructor, before the shared async connection exists.
                using (var conn = new SQLiteConnection(DatabasePath))
                {
                    conn.CreateTable<SettingsTable>();
                    conn.CreateTable<ImagesTable>();
                    conn.CreateTable<MetaDataTable>();
                    conn.CreateTable<FormTemplatesTable>();
                    conn.CreateTable<FormTemplatesMetadataTable>();
                    conn.CreateTable<ReturnedData>();
                    conn.CreateTable<StoredDataTable>();
                    conn.CreateTable<StoredFormTable>();
                    conn.CreateTable<UserTable>();
                    conn.CreateTable<HTMLTable>();
                    conn.CreateTable<StoredAssessmentTable>();
                    conn.CreateTable<AppsTable>();
                    conn.CreateTable<LastValueTable>();
                    conn.CreateTable<PageSaveDataTableV2>();
                    conn.CreateTable<QuickModeTable>();
                    conn.CreateTable<CacheTable>();
                    conn.Commit();
                }

                // Runs after the using block has closed the creation connection; it opens a
                // connection of its own to insert the two default rows.
                AddDefaultApplications();
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed. The constructor then goes on to open the
                // connection even if some tables were not created.
                Utilities.Log("Error Sqlite_PCL - MakeTables():" + ex);
                Log.Error("========================== Error Sqlite_PCL - MakeTables() ================================ ");
                Log.Error(ex.Message);
                Log.Error(ex.StackTrace);
                Log.Error("=========================================================================================== ");
            }
        }

        /// <summary>
        /// Adding the base install data to the app
        /// </summary>
        private static void AddDefaultApplications()
        {
            // The two inserts run in one transaction and are committed together before the
            // connection is closed.
            var connection = new SQLiteConnection(DatabasePath);
            connection.BeginTransaction();

            // Row for the code input field on the blank install page. Its Data names the Download
            // tag, linking it to the button row below.
            var CodeEntryData = new MetaDataTable
            {
                APP_APPID = "-1",
                Name = GarnelorXamarinApplication.CODE_ENTRY_APPLICATION,
                Page = BLANK_APP_INSTALL,
                Tag = "codeDownload",
                Action = "",
                Value = "",
                Data = "enterPressed~onClick:tag,Download",
                LastUpdate = ""
            };


            // Row for the Download button on the same page. Its Data names the codeDownload tag of
            // the field above.
            var CodeDownloadButtonData = new MetaDataTable
            {
                APP_APPID = "-1",
                Name = GarnelorXamarinApplication.CODE_ENTRY_APPLICATION,
                Page = BLANK_APP_INSTALL,
                Tag = "Download",
                Action = "",
                Value = "",
                Data = "onClick~LoadCode:codeDownload",
                LastUpdate = ""
            };

            connection.Insert(CodeEntryData);
            connection.Insert(CodeDownloadButtonData);
            connection.Commit();
            connection.Close();
        }

        #endregion

        #region App_DB

        /// <summary>
        /// Loading the content databases.
        /// </summary>
        /// <param name="main">The XamarinApplication main activity</param>
        /// <returns></returns>
        public Dictionary<String, ContentApplication> LoadApps(GarnelorXamarinApplication main)
        {
            // When apps are already loaded, d is the shared GarnelorApplications dictionary
            // itself, so the loop below edits that dictionary in place and does not build a copy.
            var d = GarnelorXamarinApplication.GarnelorApplications.Count > 0
                ? GarnelorXamarinApplication.GarnelorApplications
                : new Dictionary<string, ContentApplication>();

            try
            {
                if (GarnelorXamarinApplication.GarnelorApplications != null &&
                    GarnelorXamarinApplication.GarnelorApplications.Count > 0)
                {
                    d = GarnelorXamarinApplication.GarnelorApplications;
                }


                // Only activated apps are read, sorted by name. DISTINCT over these six columns
                // collapses the one-row-per-page layout of AppsTable into one row per app.
                var appTask = _database.QueryAsync<AppsTable>(
                        "SELECT DISTINCT [APP_APPID],[Appicon],[Name],[ServerVersion],[Config],[Discription] FROM [" +
                        "AppsTable] WHERE [IsActivated] = '1' ORDER BY [Name] ASC;");
                // Blocks until the query finishes. Any query failure surfaces here and is caught
                // and logged below, leaving d as it was.
                var appsCursor = appTask.Result;

                foreach (var thisApp in appsCursor)
                {
                    // An app that is already loaded is rebuilt only when it has FlagToUpdate set.
                    // The new object has the flag cleared, so the next load leaves it alone until
                    // it is flagged again.
                    if (d.ContainsKey(thisApp.Name))
                    {
                        if (d[thisApp.Name].FlagToUpdate)
                        {
                            d[thisApp.Name] = new ContentApplication(thisApp.APP_APPID, thisApp.Appicon,
                                thisApp.Name, thisApp.ServerVersion, main, thisApp.Config)
                            { Discription = thisApp.Discription, FlagToUpdate = false };
                        }
                    }
                    else
                    {
                        // Add throws if two activated rows share a Name but differ in another
                        // selected column. The catch below then stops the loop at that point.
                        d.Add(thisApp.Name,
                            new ContentApplication(thisApp.APP_APPID, thisApp.Appicon, thisApp.Name,
                                thisApp.ServerVersion, main, thisApp.Config) { Discription = thisApp.Discription });
                    }
                }

                //check to see if we are just updating the content
                if (GarnelorXamarinApplication.GarnelorApplications != null &&
                    GarnelorXamarinApplication.GarnelorApplications.Count > 0)
                {
                    // When apps were already loaded, the shared dictionary is returned, and the
                    // Home app reloads its appPage so the home screen reflects any rebuilt
                    // entries.
                    d = GarnelorXamarinApplication.GarnelorApplications;
                    if (GarnelorXamarinApplication.GarnelorApplications.ContainsKey("Home"))
                    {
                        GarnelorXamarinApplication.GarnelorApplications["Home"].getPageL("appPage");
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.Log("Exception parsing applications: " + e);
            }

            return d;
        }

        /// <summary>
        /// Returns only the Login page and the app's configured home page, with one Page per
        /// matching AppsTable row.
        /// </summary>
        public List<Page> getHomePages(String appName, ContentApplication app)
        {
            var returnMe = new List<Page>();

            var pagesListTask = _database.QueryAsync<AppsTable>(
                "SELECT DISTINCT * FROM [AppsTable] WHERE ([Name] = ?) AND ( [PageName] = 'Login' OR  [PageName] = ?) ORDER BY [Name] ASC;",
                appName, app.homePage);

            foreach (var thisPage in pagesListTask.Result)
            {
                returnMe.Add(new Page(app, thisPage.PageName, thisPage.PageVersion, thisPage.Data, false));
            }

            return returnMe;
        }
        /// <summary>
        /// Builds a Page object for every stored page row of the named app. No row gives an empty
        /// list.
        /// </summary>
        public List<Page> getPages(String appName, ContentApplication app)
        {
            var returnMe = new List<Page>();

            var pagesListTask = _database.QueryAsync<AppsTable>(
                "SELECT DISTINCT * FROM [AppsTable] WHERE [Name] = ?  ORDER BY [Name] ASC;", appName);

            foreach (var thisPage in pagesListTask.Result)
            {
                returnMe.Add(new Page(app, thisPage.PageName, thisPage.PageVersion, thisPage.Data, false));
            }

            return returnMe;

        }

        /// <summary>
        /// Returns the raw AppsTable rows of the named app, without wrapping them in Page objects.
        /// </summary>
        public List<AppsTable> GetPages(string appName)
        {
            var pagesListTask = _database.QueryAsync<AppsTable>(
                "SELECT DISTINCT * FROM [AppsTable] WHERE [Name] = ?  ORDER BY [Name] ASC;", appName);

            return pagesListTask.Result;
        }


        /// <summary>
        /// Looks up the page by the app's Name and the page name. It returns null when there is no
        /// such row.
        /// </summary>
        public Page getPage(String PageName, ContentApplication app)
        {
            Page p = null;

            var pagesListTask = _database.QueryAsync<AppsTable>(
                "SELECT DISTINCT * FROM [AppsTable] WHERE [Name] = ? AND [PageName] = ? LIMIT 1;", app.Name, PageName);

            foreach (var thisPage in pagesListTask.Result)
            {
                p = new Page(app, thisPage.PageName, thisPage.PageVersion, thisPage.Data, false);
            }

            return p;
        }

        /// <summary>
        ///     Save a page of an application, updating it if it already exists.
        /// </summary>
        /// <param name="node">The source of the data</param>
        /// <returns></returns>
        public int savePage(InstallAppNode node)
        {
            // 0 is returned when an attempt throws. Otherwise the result is the insert count or
            // the Count of the update query's list.
            var returnMe = 0;

            try
            {
                var db = new AppsTable();


                // Icons are not taken from the node; every saved page row gets the same "empty"
                // marker.
                db.Appicon = ("empty");
                db.Name = node.appList_name;
                db.PageName = node.page_name;
                db.PageVersion = node.page_version;
                db.Data = node.page_page;
                db.ServerVersion = node.page_server;
                db.Config = node.config;
                db.LastUpdate = node.pages_lastUpdate;
                // Saving a page always marks its app as activated, so LoadApps will list it.
                db.IsActivated = "1";


                db.ListID = node.appList_appList_id;
                db.APP_APPID = node.appList_id;
                db.Discription = node.appList_description;
                // The app name and page name together identify a page row. Any match switches the
                // save from insert to update.
                var appAddQuery = _database
                    .QueryAsync<AppsTable>("SELECT * FROM [AppsTable] WHERE [Name]=?" +
                                           " AND [PageName]=?;", db.Name, db.PageName);

                if (appAddQuery.Result.Count > 0)
                {
                    var sqlStr = "UPDATE [AppsTable] SET " +
                                 "[Appicon]=?," +
                                 "[Name]=?, " +
                                 "[PageName]=?," +
                                 "[PageVersion]=?," +
                                 "[Data]=?," +
                                 "[ServerVersion]=?," +
                                 "[Config]= ?," +
                                 "[Discription]= ?," +
                                 "[LastUpdate]=? WHERE [Name]=?" +
                                 " AND [PageName]=?;";

                    var appSaveTask = _database.QueryAsync<AppsTable>(sqlStr, db.Appicon, db.Name, db.PageName,
                        db.PageVersion, db.Data, db.ServerVersion, db.Config, db.Discription, db.LastUpdate,
                        db.Name, db.PageName);

                    returnMe = appSaveTask.Result.Count;
                }
                else
                {
                    returnMe = _database.InsertAsync(db).Result;
                }

                // Runs after the page row is written. A page_idclient value that int.Parse rejects
                // throws here and goes into the retry path, even though the row is already saved.
                SaveSettings("idclient", node.page_idclient);
                Settings.ClientID = int.Parse(node.page_idclient);
            }
            catch (Exception ex)
            {
                // Each failure waits 200 ms and calls savePage again while the shared counter is
                // below 5. Starting from 0, five attempts in a row fail before the error is logged
                // and the counter is reset.
                Thread.Sleep(200);
                var error = ex.Message;
                var stackTrace = ex.StackTrace;
                PageSaveCount++;
                if (PageSaveCount < 5)
                {
                    savePage(node);
                }
                else
                {
                    PageSaveCount = 0;
                    Utilities.Log("Exception saving Page: " + node.page_name + " for Application: " + node.appList_name +
                                  " " + ex);
                    SavedWithoutError = false;
                }
            }

            return returnMe;
        }

        /// <summary>
        ///     Save a settings value but key value pair.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SaveSettings(String name, String value)
        {
            // check to see if the setting exsits


            var task = _database.QueryAsync<SettingsTable>("SELECT * FROM SettingsTable WHERE [Name]=?;", name);
            // A lookup by name decides between update and insert; both paths store the name and
            // value trimmed.
            var thisSetting = task.Result;

            if (thisSetting.Count > 0)
            {
                var sqlStr = "UPDATE [SettingsTable] SET [Value]=? WHERE [Name]=?;";
                _database.QueryAsync<SettingsTable>(sqlStr, value.Trim(), name.Trim());
            }
            else
            {
                // New settings are inserted only when no row with this name came back.
                var db = new SettingsTable {Name = name.Trim(), Value = value.Trim()};
                _database.InsertAsync(db);
            }
        }

        /// <summary>
        /// v is split into parameters by ActionRoute.GetPrams. For each one, the rows on the page
        /// whose Name equals that parameter are deleted for this app id.
        /// </summary>
        internal void DeleteMetaAsync(int appID, string pageName, string v)
        {
            var prams = ActionRoute.GetPrams(v);
            // APP_APPID is compared as text, so the int id is turned into a string first.
            var idStr = appID.ToString();
            foreach (var pram in prams)
            {
                var sqlRemoveString = "DELETE FROM [MetaDataTable] WHERE " +
                                      "[APP_APPID]=? AND " +
                                      "[Name]=? AND " +
                                      "[Page] = ?";
                _database.QueryAsync<MetaDataTable>(sqlRemoveString, idStr, pram, pageName);
            }
        }


        /// <summary>
        /// Returns the default argument when no row matches the name, and the stored Value
        /// otherwise.
        /// </summary>
        public String getSavedSetting(string name, String defult = "")
        {
            var setting = _database.Table<SettingsTable>()
                .Where(i => i.Name == name)
                .FirstOrDefaultAsync();

            var returnValue = defult;

            if (setting.Result != null)
            {
                returnValue = setting.Result.Value;
            }

            return returnValue;
        }

        public string GetApplicationName(string appId)
        {
            // Returned unchanged when no AppsTable row has this id.
            string returnString = "App not Found";

            var task = _database.QueryAsync<AppsTable>("SELECT * FROM [AppsTable] WHERE [APP_APPID] = ? LIMIT 1;", appId);
            var appsList = task.Result;

            if (appsList != null && appsList.Count > 0)
            {
                returnString = appsList[0].Name;
            }

            return returnString;
        }


        public List<AppsTable> GetAppNamesId()
        {
            // One row per activated app id, name and config. Activation is compared here with the
            // integer 1, while LoadApps compares with the string '1'.
            var allTask = _database.QueryAsync<AppsTable>("SELECT DISTINCT [APP_APPID],[Name],[Config] FROM [AppsTable] WHERE [IsActivated] = 1;");

            List<AppsTable> returnList = new List<AppsTable>();

            try
            {
                // The query was started above; waiting on it here is what lets a failure be caught
                // and logged, leaving an empty list as the result.
                returnList = allTask.Result;
            }
            catch (Exception ex)
            {
                Utilities.Log("Exception retrieving Application Names:" + ex);
            }

            return returnList;
        }


        /// <summary>
        /// Returns the stored Base64 text as saved by saveimage, or an empty string when there is
        /// no image or the lookup fails.
        /// </summary>
        public String getimage(int appId, String name)
        {
            String returnMe = "";
            try
            {
                var imageTask = _database.Table<ImagesTable>()
                    .Where(i => (i.Name == name && i.APP_APPID == appId))
                    .FirstOrDefaultAsync();

                if (imageTask.Result != null)
                {
                    returnMe = imageTask.Result.Value;
                }
            }
            catch (Exception ex)
            {
                Utilities.Log("Exception retrieving Image: " + name + " for Application: " + appId + " " + ex);
            }

            return returnMe;
        }


        /// <summary>
        /// Keys the app's page rows by PageName. Add throws if two rows share a page name, so page
        /// names must be unique within an app.
        /// </summary>
        public Dictionary<String, AppsTable> GetAllPagesForApp(String appName)
        {
            var listPagesData = _database.QueryAsync<AppsTable>(
                "SELECT DISTINCT * FROM [AppsTable] WHERE [Name] = ?  ORDER BY [Name] ASC;", appName);

            var returnMe = new Dictionary<String, AppsTable>();
            foreach (var thisPageData in listPagesData.Result)
            {
                returnMe.Add(thisPageData.PageName, thisPageData);
            }

            return returnMe;
        }


        /// <summary>
        /// A lookUpId that is not a number leaves appId at 0, so the query then looks up images
        /// stored under id 0.
        /// </summary>
        public Dictionary<String, String> GetAllImagesForApp(String lookUpId)
        {
            var appId = 0;
            Int32.TryParse(lookUpId, out appId);
            var returnedDictionary = new Dictionary<String, String>();
            try
            {
                var imageTask = _database.Table<ImagesTable>()
                    .Where(i => (i.APP_APPID == appId))
                    .ToListAsync();

                foreach (var row in imageTask.Result)
                {
                    // If several rows share an image name, the value read last replaces the
                    // earlier ones.
                    if (!returnedDictionary.ContainsKey(row.Name))
                    {
                        returnedDictionary.Add(row.Name, row.Value);
                    }
                    else
                    {
                        returnedDictionary[row.Name] = row.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.Log(ex.ToString());
            }

            return returnedDictionary;
        }

        /// <summary>
        /// True when at least one image row matches both the name and the app id.
        /// </summary>
        public bool hasImage(int appId, String name)
        {
            var imageTask = _database.Table<ImagesTable>().Where(i => i.Name == name && i.APP_APPID == appId)
                .FirstOrDefaultAsync();
            var returnMe = false;
            if (imageTask.Result != null)
            {
                returnMe = true;
            }

            return returnMe;
        }

        /// <summary>
        /// Upserts an image keyed on name and app id. It returns 1 after an insert, or the Count of
        /// the update query's list.
        /// </summary>
        public int saveimage(int appId, String name, byte[] value, String lastUpdateTime)
        {
            // Encoding happens before the try block, so a null byte array throws to the caller and
            // is not logged.
            var stringValue = Convert.ToBase64String(value);
            var returnMe = 0;
            try
            {
                // The app id is written into the SQL text; the name is passed as a bound
                // parameter.
                var imagesData =
                    _database.QueryAsync<ImagesTable>("SELECT * FROM [ImagesTable] WHERE [Name]=?" +
                                                      " AND [APP_APPID]=" + appId + ";", name);

                if (imagesData.Result.Count > 0)
                {
                    var sqlStr = "UPDATE [ImagesTable]" +
                                 " SET [Value]=?," +
                                 " [LastUpdate]=? " +
                                 " WHERE [Name]=?" +
                                 " AND [APP_APPID]=" + appId + ";";
                    var imageAddQuery = _database.QueryAsync<ImagesTable>(sqlStr, stringValue, lastUpdateTime, name);
                    returnMe = imageAddQuery.Result.Count;
                }
                else
                {
                    var db = new ImagesTable();
                    db.Name = name;
                    db.APP_APPID = appId;
                    db.Value = stringValue;
                    db.LastUpdate = lastUpdateTime;
                    // The stored Value is the Base64 text, which getimage and GetAllImagesForApp
                    // hand back without decoding.
                    returnMe = _database.InsertAsync(db).Result;
                }
            }
            catch (Exception ex)
            {
                Utilities.Log("Exception saving Image: " + name + " for Application: " + appId + " " + ex);
            }

            return returnMe;
        }

        [Obsolete(
            "We have moved from one version to one verstion per-app use ClientURLsDatabase getAppListIDs([URL Name],[User Code])")]
        public Dictionary<String, String> getAppListIDs()
        {
            // Maps app id to app name for activated apps. Add throws if one app id appears with
            // two different names.
            var returnMe = new Dictionary<String, String>();

            var loadAppsData = _database.QueryAsync<AppsTable>(
                "SELECT DISTINCT [APP_APPID],[Name] FROM [AppsTable] WHERE [IsActivated] = '1' ORDER BY [Name] ASC");

            foreach (var thisApp in loadAppsData.Result)
            {
                returnMe.Add(thisApp.APP_APPID, thisApp.Name);
            }

            return returnMe;
        }

        /// <summary>
        /// Checks for any row with this app id, whether or not the app is activated.
        /// </summary>
        public bool HasApp(string AppId)
        {
            var loadAppsData = _database.QueryAsync<AppsTable>(
                "SELECT DISTINCT [APP_APPID] FROM [AppsTable] WHERE [APP_APPID] = ? Limit 1", AppId);

            return loadAppsData.Result.Count > 0;
        }

        /// <summary>
        /// Clears IsActivated on every AppsTable row. Together with ActivateApp this lets a caller
        /// keep only a chosen set of apps visible to LoadApps.
        /// </summary>
        public int DeactivateApps()
        {
            var updatedApps = _database.QueryAsync<AppsTable>("UPDATE [AppsTable] SET [IsActivated] = '0';");
            return updatedApps.Result.Count;
        }

        /// <summary>
        /// Sets IsActivated to '1' on every page row of the given app id.
        /// </summary>
        public int ActivateApp(String appId)
        {
            var updatedApps = _database.QueryAsync<AppsTable>(
                "UPDATE [AppsTable] SET [IsActivated] = '1' WHERE [APP_APPID] =?;", appId);
            return updatedApps.Result.Count;
        }

        /// <summary>
        /// Upserts one metadata row keyed by app id, page and tag. It returns the affected row
        /// count, or -1 when the write throws.
        /// </summary>
        public int saveMetaData(String app, String appName, String page, String tag,
            String action, String value,
            String data, String lastUpdate)
        {
            // This lookup runs before the try block, so a failure here reaches the caller instead
            // of giving -1.
            var metaTaskData = _database.QueryAsync<MetaDataTable>("SELECT * FROM [MetaDataTable] WHERE " +
                                                                   "[APP_APPID]=?" +
                                                                   " AND [Page]=?" +
                                                                   " AND [Tag] = ? Limit 1;", app, page, tag).Result;

            var mdi = new MetaDataTable();
            var returnMe = -1;
            try
            {
                if (metaTaskData.Count > 0)
                {
                    // Updating the fetched row keeps its Id and its existing Name; only Action,
                    // Value, Data and LastUpdate change.
                    mdi = metaTaskData[0];
                    mdi.Action = action;
                    mdi.Value = value;
                    mdi.Data = data;
                    mdi.LastUpdate = lastUpdate;
                    returnMe = _database.UpdateAsync(mdi).Result;
                }
                else
                {
                    // A new row also records the app name in Name, which is the column
                    // getMetaDataForPage and GetOneMeta search on.
                    mdi.APP_APPID = app;
                    mdi.Name = appName;
                    mdi.Page = page;
                    mdi.Tag = tag;
                    mdi.Action = action;
                    mdi.Value = value;
                    mdi.Data = data;
                    mdi.LastUpdate = lastUpdate;
                    returnMe = _database.InsertAsync(mdi).Result;
                }
            }
            catch (Exception ex)
            {
                Utilities.Log("Exception saving MetaData: " + ex);
                return -1;
            }

            return returnMe;
        }


        /// <summary>
        /// Upserts a form template keyed by its name alone. The app id is written only when the row
        /// is first inserted.
        /// </summary>
        public void SaveFormTemplates(FromTemplateNode node)
        {
            var task = _database.QueryAsync<FormTemplatesTable>(
                "SELECT * FROM [FormTemplatesTable] WHERE [Name]=?;", node.ft_name);
            var thisSetting = task.Result;

            var sqlStr = "";
            object[] sqlArgs;

            if (thisSetting.Count > 0)
            {
                sqlStr = "UPDATE [FormTemplatesTable] SET [Temlate]=?, " +
                         "[Page]=?," +
                         "  [LastUpdate]=?  WHERE [Name]=?;";
                sqlArgs = new object[] { node.ft_template, node.ft_page, node.ft_lastUpdate, node.ft_name };
            }
            else
            {
                sqlStr = "INSERT INTO [FormTemplatesTable] ( [Name]," +
                         "[Temlate]," +
                         "[APP_APPID]," +
                         "[Page]," +
                         "[LastUpdate]) VALUES (?,?,?,?,?);";
                sqlArgs = new object[] { node.ft_name, node.ft_template, node.ft_app, node.ft_page, node.ft_lastUpdate };
            }

            // Both branches share this call, with the SQL text and argument array chosen above.
            _database.QueryAsync<FormTemplatesTable>(sqlStr, sqlArgs);
        }

        /// <summary>
        /// Returns a dictionary with the keys "page" and "template", or an empty one after logging
        /// when the name is not found. Template names must be unique, since a second matching row
        /// makes Add throw on the repeated key.
        /// </summary>
        public Dictionary<String, String> getFromTemplate(String templateName)
        {
            var _returnMe = _database.QueryAsync<FormTemplatesTable>("SELECT * FROM [FormTemplatesTable] WHERE [Name] = ?;", templateName);


            var returnMe = new Dictionary<String, String>();
            if (_returnMe.Result.Count < 1)
            {
                Utilities.Log("Template: " + templateName + " not found for Application:" + Settings.APP_NAME);
                return returnMe;
            }


            foreach (var thisTemplate in _returnMe.Result)
            {
                returnMe.Add("page", thisTemplate.Page);
                returnMe.Add("template", thisTemplate.Temlate);
            }

            return returnMe;
        }

        /// <summary>
        /// Keys the app's templates by name. When names repeat, the first row read is kept and
        /// later ones are skipped.
        /// </summary>
        public Dictionary<String, TemplateData> GetAllFromTemplate(string appId)
        {
            var _returnTemplates =
                _database.QueryAsync<FormTemplatesTable>("SELECT * FROM [FormTemplatesTable] WHERE [APP_APPID]=?;",
                                                         appId);

            var returnMe = new Dictionary<String, TemplateData>();
            foreach (var thisTemplate in _returnTemplates.Result)
            {
                var td = new TemplateData
                {
                    Name = thisTemplate.Name,
                    Page = thisTemplate.Page,
                    Template = thisTemplate.Temlate
                };

                if (!returnMe.ContainsKey(td.Name))
                {
                    returnMe.Add(thisTemplate.Name, td);
                }
            }

            return returnMe;
        }

        /// <summary>
        /// Upserts template metadata keyed by app name, template name and tag. It returns the
        /// affected row count, or -1 if the write fails.
        /// </summary>
        public int saveFromTemplatesMetadata(FromTemplateMetaDataNode node)
        {
            // The lookup runs outside the try, so its exceptions reach the caller instead of
            // giving -1.
            var _meatadataTask = _database.QueryAsync<FormTemplatesMetadataTable>(
                "SELECT * FROM [FormTemplatesMetadataTable] WHERE " +
                "[AppName]=?" +
                " AND [TemplateName]=?" +
                " AND [TAG] =? limit 1;", node.ftm_appName, node.ftm_templateName, node.ftm_tag).Result;

            var ftmdi = new FormTemplatesMetadataTable();
            var returnMe = -1;
            try
            {
                if (_meatadataTask.Count > 0)
                {
                    // An existing row keeps its app id, tag and template name; only Display, DATA
                    // and LastUpdate change.
                    ftmdi = _meatadataTask[0];
                    ftmdi.Display = node.ftm_display;
                    ftmdi.DATA = node.ftm_data;
                    ftmdi.LastUpdate = node.ftm_lastUpdate;
                    returnMe = _database.UpdateAsync(ftmdi).Result;
                }
                else
                {
                    ftmdi.APP_APPID = node.ftm_app;
                    ftmdi.AppName = node.ftm_appName;
                    ftmdi.Tag = node.ftm_tag;
                    ftmdi.Display = node.ftm_display;
                    ftmdi.DATA = node.ftm_data;
                    ftmdi.LastUpdate = node.ftm_lastUpdate;
                    ftmdi.TemplateName = node.ftm_templateName;
                    returnMe = _database.InsertAsync(ftmdi).Result;
                }
            }
            catch (Exception ex)
            {
                Utilities.Log("Exception saving Form Metadata:" + ex);
            }

            return returnMe;
        }

        /// <summary>
        /// Looks up only by tag, across all apps and templates, and builds MetaData from the first
        /// match with an empty action value.
        /// </summary>
        public MetaData getFromTemplateMetadata(String tag, Page page,
            Dictionary<String, String> Actions = null)
        {
            try
            {
                var returnMe = _database.QueryAsync<FormTemplatesMetadataTable>(
                    "SELECT [Display],[DATA] FROM [FormTemplatesMetadataTable] WHERE [Tag]=? limit 1;", tag);

                // Returns on the first row, so at most one row is used even though the query is
                // already limited to one.
                foreach (var meta in returnMe.Result)
                {
                    return new MetaData(page, page.Name, tag, "", meta.Display, meta.DATA, Actions);
                }
            }
            catch (Exception ex)
            {
                Utilities.Log("Exception No MetaData for Tag: " + tag + " " + ex);
                // Any failure is logged and then rethrown as InvalidOperationException, so callers
                // see an exception rather than null.
                throw new InvalidOperationException("No MetaData for tag:" + tag +
                                                    ", was found in the database:FormTemplatesMetadataTable");
            }

            // Reached only when no row has this tag.
            return null;
        }

        /// <summary>
        /// Returns every template metadata row stored for the given app id.
        /// </summary>
        public List<FormTemplatesMetadataTable> GetAllFromTemplateMetadata(string appId)
        {
            var returnMe =
                _database.QueryAsync<FormTemplatesMetadataTable>(
                    "SELECT * FROM [FormTemplatesMetadataTable] WHERE [APP_APPID]=?;", appId);

            return returnMe.Result;
        }


        /// <summary>
        /// Upserts a mode row keyed by name. An update targets the Id of the first matching row.
        /// </summary>
        internal int saveQuickMode(QuickMode app)
        {
            var returnMe = 0;
            var _metadataTask = _database.QueryAsync<QuickModeTable>(
                "SELECT * FROM [QuickModeTable] WHERE [Name]=?;", app.mod_name);
            if (_metadataTask.Result.Count > 0)
            {
                var sqlStr = "UPDATE [QuickModeTable] SET [Data]=?, " +
                             "[LastUpdate]= ?" +
                             "  WHERE [Id]='" + _metadataTask.Result[0].Id + "';";
                returnMe = _database.QueryAsync<QuickModeTable>(sqlStr, app.mod_data, app.mode_timestamp).Result.Count;
            }
            else
            {
                var db = new QuickModeTable();
                db.Name = app.mod_name;
                db.Data = app.mod_data;
                db.LastUpdate = app.mode_timestamp;
                returnMe = _database.InsertAsync(db).Result;
            }

            return returnMe;
        }

        [Obsolete("look into the onLoad action call this my be an issus")]
        public List<MetaDataTable> getOnloadForPage(string app, string page)
        {
            var metaTaskData = _database.QueryAsync<MetaDataTable>(
                "SELECT * FROM [MetaDataTable] WHERE [MetaDataTable] = ? " +
                "AND [Page] =? AND [Action] = 'onLoad';", app, page);

            return metaTaskData.Result;
        }

        /// <summary>
        /// The app argument is matched against the Name column, which holds the app name.
        /// </summary>
        public List<MetaData> getMetaDataForPage(string app, String page, Page p)
        {
            var returnMe = new List<MetaData>();

            var metadataTask = _database.QueryAsync<MetaDataTable>("SELECT * FROM [MetaDataTable] WHERE " +
                                                                   "[Name] = ? " +
                                                                   "AND [Page] =?;", app, page);

            foreach (var thisTask in metadataTask.Result)
            {
                // Each row becomes a MetaData object bound to the given Page object.
                returnMe.Add(new MetaData(p, page, thisTask.Tag, thisTask.Action, thisTask.Value, thisTask.Data));
            }

            return returnMe;
        }


        /// <summary>
        /// The result always has exactly one outer entry, keyed by page, whose inner dictionary
        /// maps each tag to its Data.
        /// </summary>
        public Dictionary<String, Dictionary<String, String>> GetAllMetaDataForApp(String appName, String page)
        {
            var returnMe = new Dictionary<String, Dictionary<String, String>>();

            var metaTaskData = _database.QueryAsync<MetaDataTable>("SELECT * FROM [MetaDataTable] WHERE " +
                                                                   "[Name] = ? " +
                                                                   "AND [Page] =?;", appName, page);

            var dictionaryData = new Dictionary<String, String>();
            foreach (var thisTask in metaTaskData.Result)
            {
                // Add throws if two rows on the page share a tag, so tags must be unique per page.
                dictionaryData.Add(thisTask.Tag, thisTask.Data);
            }

            returnMe.Add(page, dictionaryData);


            return returnMe;
        }

        /// <summary>
        /// True when any stored returned-data row has this key.
        /// </summary>
        public bool HasReturnData(String AppName, String key)
        {
            bool flag = false;

            var cursor = _database.QueryAsync<ReturnedData>("SELECT * FROM " +
                                                            "[ReturnedData] WHERE " +
                                                            "[Key] = ?;", key);

            if (cursor.Result.Count > 0)
            {
                flag = true;
            }

            return flag;
        }

        /// <summary>
        /// True when a row matches both the key and the code.
        /// </summary>
        public bool HasReturnData(String AppName, String key, String code)
        {
            bool flag = false;

            var cursor = _database.QueryAsync<ReturnedData>("SELECT * FROM " +
                                                            "[ReturnedData] WHERE " +
                                                            "[Key] = ? AND " +
                                                            "[Code] = ?;", key, code);


            if (cursor.Result.Count > 0)
            {
                flag = true;
            }

            return flag;
        }

        /// <summary>
        /// Returns the Data of the last matching row, or an empty string when none match.
        /// </summary>
        public String GetReturnData(String AppName, String key, String code)
        {
            var dataStr = "";

            var cursor = _database.QueryAsync<ReturnedData>("SELECT [Data] FROM " +
                                                            "[ReturnedData] WHERE " +
                                                            "[Key] = ? AND " +
                                                            "[Code] = ?;", key, code);

            foreach (var thisData in cursor.Result)
            {
                dataStr = thisData.Data;
            }

            return dataStr;
        }

        /// <summary>
        /// Same as the overload above, but matches on the key alone.
        /// </summary>
        public String GetReturnData(String AppName, String key)
        {
            var dataStr = "";

            var cursor = _database.QueryAsync<ReturnedData>("SELECT [Data] FROM " +
                                                            "[ReturnedData] WHERE " +
                                                            "[Key] = ?;", key);

            foreach (var thisData in cursor.Result)
            {
                dataStr = thisData.Data;
            }

            return dataStr;
        }

        /// <summary>
        /// True when at least one queued row exists for this app name.
        /// </summary>
        public Boolean HasSaveDataToSend(String AppName)
        {
            Boolean flag = false;

            var cursor = _database.QueryAsync<SaveDataTable>("SELECT [Data] FROM " +
                                                        "[SaveDataTable] WHERE " +
                                                        "[AppName] = ?;", AppName);

            if (cursor.Result.Count > 0)
            {
                flag = true;
            }

            return flag;
        }

        /// <summary>
        /// Queues data for an app, flattening Prams into one comma-separated string and stamping
        /// the row with the current time.
        /// </summary>
        public int SaveDataToSend(String AppName, String Key, String Data, Dictionary<String, String> Prams)
        {
            var timestamp = GetTimestamp();
            var pramsString = "";
            // Each pair is written as key, comma, value, comma. For example, {a:1, b:2} becomes
            // "a,1,b,2," before the trailing comma is removed. Keys and values must not contain
            // commas, or the split in GetSaveDataToSend will pair them up wrongly.
            foreach (var key in Prams.Keys)
            {
                pramsString += key + "," + Prams[key] + ",";
            }

            // Removes only the final comma. An empty Prams dictionary leaves an empty string.
            if (pramsString.Length > 0)
            {
                pramsString = pramsString.Remove(pramsString.Length - 1);
            }

            var storedData = new SaveDataTable();

            storedData.AppName = AppName;
            storedData.Data = Data;
            storedData.Prams = pramsString;
            storedData.LastUpdate = GetTimestamp();

            return _database.InsertAsync(storedData).Result;
        }

        /// <summary>
        ///     This method saves the info for the "SavePage()".
        /// </summary>
        /// Method was extended to also save the URL this is to protect against duplicates from appearing
        /// in the database.
        /// <param name="appID">This input asks for the appID</param>
        /// <param name="PageName">This input asks for the name of the page</param>
        /// <param name="key">This input asks for the key</param>
        /// <param name="display">This input asks for what is supposed to be displayed</param>
        /// <param name="data">This input asks for the data that will be sent</param>
        /// <returns>Will return the value count inside the database.</returns>
        public int SavePageSaveData(string appID, String PageName, String key, String display, String data)
        {
            var returnMe = 0;
            var row = new PageSaveDataTableV2();
            row.AppID = appID;
            row.Page = PageName;
            row.Key = key;
            row.Display = display;
            row.Data = data;
            // The server URL and the current user id are stored with the row so that
            // getPageSaveData can filter on them.
            row.URL = Settings.GARNELOR_SERVER_URL;
            row.UserKey = Settings.USER_id.ToString();
            try
            {
                var CheckForDuplicate = new List<PageSaveDataTableV2>();

                // With no server URL set, a duplicate is any row with the same app, page and key.
                // With a URL set, the URL must match too.
                if (string.IsNullOrEmpty(row.URL.Trim()))
                {
                    CheckForDuplicate = _database.QueryAsync<PageSaveDataTableV2>(
                            "SELECT [Id] FROM [PageSaveDataTableV2] WHERE " +
                            "[AppID] = ? AND " +
                            "[Page] = ? AND " +
                            "[Key] = ? " +
                            "LIMIT 1; ", appID, PageName, key
                        ).Result;
                }
                else
                {
                    CheckForDuplicate = _database.QueryAsync<PageSaveDataTableV2>(
                            "SELECT [Id] FROM [PageSaveDataTableV2] WHERE " +
                            "[AppID] = ? AND " +
                            "[Page] = ? AND " +
                            "[Key] = ? AND " +
                            "[URL] = ? " +
                            "LIMIT 1; ", appID, PageName, key, row.URL
                        ).Result;
                }

                if (CheckForDuplicate.Count > 0)
                {
                    // Reusing the found Id makes UpdateAsync overwrite that row instead of adding
                    // a second one.
                    row.Id = CheckForDuplicate[0].Id;
                    returnMe = _database.UpdateAsync(row).Result;
                }
                else
                {
                    returnMe = _database.InsertAsync(row).Result;
                }
            }
            catch (Exception ex)
            {
                Utilities.Log("Exception saving Page Data: " + PageName + " " + ex);
            }

            return returnMe;
        }

        /// <summary>
        ///     This method gets the info for the "SavePage()".
        /// </summary>
        /// <param name="appID">This input asks for the appID</param>
        /// <param name="PageName">This input asks for the name of the page</param>
        /// <returns>Returns the rows for the SavePage action.</returns>
        public List<PageSaveDataTableV2> getPageSaveData(string appID, String PageName)
        {
            // Reads the current user's saved values for a page. The user id is written into the
            // SQL text, and the other values are bound as parameters.
            var sqlStringData = "SELECT " +
                                "[Page]," +
                                "[AppID]," +
                                "[Key]," +
                                "[Data]," +
                                "[Display] FROM [PageSaveDataTableV2] WHERE" +
                                " [AppID] = ? AND " +
                                " [Page] = ? AND " +
                                " [UserKey] = '" + Settings.USER_id + "'; ";
            var sqlArgs = new object[] { appID, PageName };

            // When a server URL is set, only rows saved against that same URL are returned. This
            // matches the duplicate check in SavePageSaveData.
            if (!string.IsNullOrEmpty(Settings.GARNELOR_SERVER_URL))
            {
                sqlStringData = "SELECT " +
                                "[Page]," +
                                "[AppID]," +
                                "[Key]," +
                                "[Data]," +
                                "[Display] FROM [PageSaveDataTableV2] WHERE " +
                                "[AppID] = ? AND " +
                                "[Page] = ? AND " +
                                "[URL] = ? AND " +
                                "[UserKey] = '" + Settings.USER_id + "';";
                sqlArgs = new object[] { appID, PageName, Settings.GARNELOR_SERVER_URL };
            }

            var returnMe = new List<PageSaveDataTableV2>();
            try
            {
                returnMe = _database.QueryAsync<PageSaveDataTableV2>(sqlStringData, sqlArgs).Result;
            }
            catch
            {
                 // A failed query runs the Version41 migration and returns an empty list for this
                 // call, so a later call can query again.
                 new Version41().Apply();
                 returnMe = new List<PageSaveDataTableV2>();
            }
            return returnMe;
        }

        /// <summary>
        /// Turns each queued row back into a SendData with its data and its parameter pairs.
        /// </summary>
        public List<SendData> GetSaveDataToSend(String AppName)
        {
            var returnMe = new List<SendData>();

            var cursor = _database.QueryAsync<SaveDataTable>("SELECT " +
                                                             "[Data]," +
                                                             "[Prams] FROM [SaveDataTable] WHERE " +
                                                             "[AppName] = ?;", AppName);

            foreach (var thisRow in cursor.Result)
            {
                var storedData = new SendData();
                storedData.data = thisRow.Data;
                // Splits the "k,v,k,v" string written by SaveDataToSend.
                var prams = thisRow.Prams.Split(new[] {','});
                // i moves forward twice per pair, once in the ++i below and once in the loop
                // header. "a,1,b,2" gives a→1 and b→2. An unpaired last token is left out because
                // the loop needs i + 1 to be in range.
                for (var i = 0; i + 1 < prams.Length; i++)
                {
                    storedData.Prams.Add(prams[i], prams[++i]);
                }

                returnMe.Add(storedData);

            }

            return returnMe;
        }

        #endregion

        #region metadata

        /// <summary>
        /// Updates a 'SaveAssessment()'
        /// </summary>
        /// <param name="rowID">The row to be updated</param>
        /// <param name="prams">The new prams to be saved.</param>
        /// <returns>The number of rows that should update. 1 or zero</returns>
        public int UpdateAssessment(string rowID, string prams)
        {
            // The timestamp goes into the Date column as text; the new prams and the row id are
            // bound.
            var timeStamp = GetTimestamp();

            var sqlStringData = "UPDATE [StoredAssessmentTable] SET " +
                                "[Prams]=?," +
                                "[Date]='" + timeStamp + "'" +
                                "  WHERE [Id]=?; ";

            var returnMe = _database.QueryAsync<StoredAssessmentTable>(sqlStringData, prams, rowID);

            return returnMe.Result.Count;
        }

        /// <summary>
        /// Returns the newest LastUpdate of the given table for one app. The table name is matched
        /// without regard to case; unknown names are logged and give "0".
        /// </summary>
        public string getLastUpdateDate(String TableName, String appID)
        {
            var returnMe = "0";

            try
            {
                // Timestamps from GetTimestamp are 14-digit strings, so sorting them as text in
                // descending order puts the newest first. A reset value of "0" sorts below any
                // such stamp.
                switch (TableName.ToLower())
                {
                    case "appstable":
                        var appsTask = _database.QueryAsync<AppsTable>("SELECT [LastUpdate] FROM " +
                                                                       "[AppsTable] WHERE " +
                                                                       "[APP_APPID]=?" +
                                                                       " ORDER BY [LastUpdate] DESC LIMIT 1;", appID);

                        // With no rows, Result[0] throws. The catch below turns that into "0". The
                        // two form template tables check Count instead and keep "0".
                        returnMe = appsTask.Result[0].LastUpdate;
                        break;
                    case "imagestable":
                                
                        var imagesTask = _database.QueryAsync<ImagesTable>("SELECT [LastUpdate] FROM " +
                                                                           "[ImagesTable] WHERE " +
                                                                           "[APP_APPID]=?" +
                                                                           " ORDER BY [LastUpdate] DESC LIMIT 1;", appID);

                        returnMe = imagesTask.Result[0].LastUpdate;
                        break;
                    case "metadatatable":
                        var metaTask = _database.QueryAsync<MetaDataTable>("SELECT [LastUpdate] FROM " +
                                                                           "[MetaDataTable] WHERE " +
                                                                           "[APP_APPID]=?" +
                                                                           " ORDER BY [LastUpdate] DESC LIMIT 1;", appID);

                        returnMe = metaTask.Result[0].LastUpdate;
                        break;
                    case "formtemplatestable":

                        var formTemplateTask = _database.QueryAsync<FormTemplatesTable>("SELECT [LastUpdate] FROM " +
                                                                                        "[FormTemplatesTable] WHERE " +
                                                                                        "[APP_APPID]=?" +
                                                                                        " ORDER BY [LastUpdate] DESC LIMIT 1;", appID);

                        if (formTemplateTask.Result.Count > 0)
                        {
                            returnMe = formTemplateTask.Result[0].LastUpdate;
                        }

                        break;
                    case "formtemplatesmetadatatable":

                        var metaDataTask =
                            _database.QueryAsync<FormTemplatesMetadataTable>(
                                "SELECT [LastUpdate] FROM [FormTemplatesMetadataTable] WHERE " +
                                "[APP_APPID]=?" + " ORDER BY [LastUpdate] DESC LIMIT 1;", appID);

                        if (metaDataTask.Result.Count > 0)
                        {
                            returnMe = metaDataTask.Result[0].LastUpdate;
                        }

                        break;
                    case "storedassessmenttable":
                        
                        var storedAssessmentTask =
                            _database.QueryAsync<StoredAssessmentTable>(
                                "SELECT [LastUpdate] FROM [StoredAssessmentTable] WHERE " +
                                "[APP_APPID]=?" + " ORDER BY [LastUpdate] DESC LIMIT 1;", appID);

                        returnMe = storedAssessmentTask.Result[0].LastUpdate;
                        break;
                    default:
                        Utilities.Log("Unknown Table: " + TableName + " requested for Application: " + appID);
                        break;
                }
            }
            catch
            {
                // Any failure, including an empty result, gives "0".
                returnMe = "0";
            }

            return returnMe;
        }

        /// <summary>
        /// Same lookup as the overload above, but over the whole table with no app filter, and for
        /// a larger set of tables.
        /// </summary>
        public String getLastUpdateDate(String TableName)
        {
            // Every path assigns a value before return: a timestamp, or "0" for an unknown table
            // or any failure.
            string returnMe = null;
            try
            {
                switch (TableName.ToLower())
                {
                    case "quickmodetable":
                        var quickModeTask = _database.QueryAsync<QuickModeTable>("SELECT [LastUpdate] FROM " +
                                                                                 "[QuickModeTable]" +
                                                                                 " ORDER BY [LastUpdate] DESC LIMIT 1;");

                        returnMe = quickModeTask.Result[0].LastUpdate;
                        break;
                    case "appstable":
                        var appTask = _database.QueryAsync<AppsTable>("SELECT [LastUpdate] FROM " +
                                                                      "[AppsTable]" +
                                                                      " ORDER BY [LastUpdate] DESC LIMIT 1;");
                        returnMe = appTask.Result[0].LastUpdate;
                        break;
                    case "savedatatable":
                        var savedTable =
                            _database.QueryAsync<SaveDataTable>(
                                "SELECT [LastUpdate] FROM [SaveDataTable] ORDER BY [LastUpdate] DESC LIMIT 1;");

                        returnMe = savedTable.Result[0].LastUpdate;
                        break;
                    case "settingstable":
                        var settingsTask = _database.QueryAsync<SettingsTable>("SELECT [LastUpdate] FROM " +
                                                                               "[SettingsTable] " +
                                                                               "ORDER BY [LastUpdate] DESC LIMIT 1;");

                        returnMe = settingsTask.Result[0].LastUpdate;
                        break;
                    case "imagestable":
                        var imagesTask = _database.QueryAsync<ImagesTable>("SELECT [LastUpdate] FROM " +
                                                                           " [ImagesTable]" +
                                                                           " ORDER BY [LastUpdate] DESC LIMIT 1;");
                                                                                               
                        returnMe = imagesTask.Result[0].LastUpdate;
                        break;
                    case "metadatatable":
                        var metaTask = _database.QueryAsync<MetaDataTable>("SELECT [LastUpdate] FROM " +
                                                                           "[MetaDataTable] " +
                                                                           "ORDER BY [LastUpdate] DESC LIMIT 1;");

                        returnMe = metaTask.Result[0].LastUpdate;
                        break;
                    case "formtemplatestable":
                        var formTemplateTask = _database.QueryAsync<FormTemplatesTable>("SELECT [LastUpdate] FROM " +
                                                                                        "[FormTemplatesTable] " +
                                                                                        " ORDER BY [LastUpdate] DESC LIMIT 1;");

                        returnMe = formTemplateTask.Result[0].LastUpdate;
                        break;
                    case "formtemplatesmetadatatable":
                        var metaDataTask =
                            _database.QueryAsync<FormTemplatesMetadataTable>(
                                "SELECT [LastUpdate] FROM [FormTemplatesMetadataTable]" +
                                " ORDER BY [LastUpdate] DESC LIMIT 1;");

                        returnMe = metaDataTask.Result[0].LastUpdate;
                        break;
                    case "usertable":
                        var userMetaTask = _database.QueryAsync<UserTable>("SELECT [LastUpdate] FROM " +
                                                                           "[UserTable] " +
                                                                           "ORDER BY [LastUpdate] DESC LIMIT 1;");

                        returnMe = userMetaTask.Result[0].LastUpdate;
                        break;
                    case "htmltable":
                        var htmlMetaTask = _database.QueryAsync<HTMLTable>("SELECT [LastUpdate] FROM " +
                                                                           "[HTMLTable]" +
                                                                           " ORDER BY [LastUpdate] DESC LIMIT 1;");

                        returnMe = htmlMetaTask.Result[0].LastUpdate;
                        break;
                    case "storeddatatable":
                        var storeDataTask = _database.QueryAsync<StoredDataTable>("SELECT [LastUpdate] FROM " +
                                                                                  "[StoredDataTable] " +
                                                                                  "ORDER BY [LastUpdate] DESC LIMIT 1;");

                        returnMe = storeDataTask.Result[0].LastUpdate;
                        break;
                    case "storedassessmenttable":
                        var storeAssessmentTask =
                            _database.QueryAsync<StoredAssessmentTable>(
                                "SELECT [LastUpdate] FROM [StoredAssessmentTable] ORDER BY [LastUpdate] DESC LIMIT 1;");

                        returnMe = storeAssessmentTask.Result[0].LastUpdate;
                        break;
                    default:
                        Utilities.Log("Unknown Table: " + TableName + " requested.");
                        returnMe = "0";
                        break;
                }
            }
            catch
            {
                returnMe = "0";
            }

            return returnMe;
        }

        /// <summary>
        /// Upserts a stored response keyed by method name, app id and parameter string, marking it
        /// fresh for one day. It shares StoredDataTable with SaveCache, which uses four hours.
        /// </summary>
        public int saveStored(String appID, String pramsStr, String methodName, String data)
        {
            // Apostrophes are stored as "&quot;"; getStored, getCache and the assessment readers
            // turn them back on the way out.
            data = data.Replace("'", "&quot;");
            var storedDataTask = _database.QueryAsync<StoredDataTable>("SELECT * FROM " +
                                                                       "[StoredDataTable] WHERE " +
                                                                       " [Name]=? " +
                                                                       "AND [appId] =? " +
                                                                       "AND [Prams] = ?;", methodName, appID, pramsStr);

            //Set up default cache time.
            var CachedTime = System.DateTime.Now.AddDays(1);

            // The insert takes the timestamp and the DateTime.ToString form of the expiry as
            // literal text. getCache later parses that form back with Convert.ToDateTime.
            var sqlStr = "INSERT INTO [StoredDataTable] ( [appId],[Prams],[Name],[Data],[LastUpdate],[CachedTime]) " +
                         "VALUES (?,?,?,? ,'" +
                         GetTimestamp() + "','"+ CachedTime.ToString()+"');";
            var sqlArgs = new object[] { appID, pramsStr, methodName, data };

            // An existing row is updated in place. Its LastUpdate is written as an unquoted
            // number.
            if (storedDataTask.Result.Count > 0)
            {
                sqlStr = "UPDATE [StoredDataTable] SET " +
                         "[Data]=?," +
                         "  [CachedTime]='"+ CachedTime.ToString()+"'," +
                         "  [LastUpdate]=" + GetTimestamp() +
                         " WHERE [Name]=? AND " +
                         "[appId] =? AND " +
                         "[Prams]=?;";
                sqlArgs = new object[] { data, methodName, appID, pramsStr };
            }

            return _database.QueryAsync<StoredDataTable>(sqlStr, sqlArgs).Result.Count;
        }

        /// <summary>
        /// Reads the stored response without looking at CachedTime, so expired rows are still
        /// returned. getCache is the reader that checks expiry.
        /// </summary>
        public String getStored(String appid, String prams, String methodName)
        {
            var _returnMe = _database.QueryAsync<StoredDataTable>("SELECT [Data] FROM [StoredDataTable] WHERE " +
                                                                  "[Name]=? AND " +
                                                                  "[appId]= ? AND " +
                                                                  "[Prams]= ? LIMIT 1;", methodName, appid, prams);

            var returnMe = "";
            foreach (var setting in _returnMe.Result)
            {
                returnMe = setting.Data.Replace("&quot;", "'");
            }


            return returnMe;
        }


        /// <summary>
        /// Upserts a stored form keyed by method name, app id and parameters, with the same
        /// apostrophe escaping as saveStored.
        /// </summary>
        public int saveStoredForm(String appID, String prams, String methodName, String data)
        {
            data = data.Replace("'", "&quot;");
            var _metaTask = _database.QueryAsync<StoredFormTable>("SELECT * FROM " +
                                                                  "[StoredFormTable] WHERE " +
                                                                  "[Name]=? AND " +
                                                                  "[appId] =? AND " +
                                                                  "[Prams]=?;", methodName, appID, prams).Result.FirstOrDefault();

            var sqlStr = "INSERT INTO [StoredFormTable] ( [appId],[Prams],[Name],[Data]) VALUES (?,?,?,?);";
            var sqlArgs = new object[] { appID, prams, methodName, data };

            // The update path is taken only when the fetched row has a non-null Name.
            if (_metaTask != null && _metaTask.Name != null)
            {
                sqlStr = "UPDATE [StoredFormTable] SET " +
                         "[Data]=?" +
                         "  WHERE [Name]=? AND " +
                         "[appId] =? AND " +
                         "[Prams]=?;";
                sqlArgs = new object[] { data, methodName, appID, prams };
            }

            return _database.QueryAsync<StoredFormTable>(sqlStr, sqlArgs).Result.Count;
        }

        /// <summary>
        /// Returns the unescaped Data of the first match, or an empty string.
        /// </summary>
        public String getStoredForm(String appid, String prams, String methodName)
        {
            var _returnMe = _database.QueryAsync<StoredFormTable>("SELECT [Data] FROM " +
                                                                  "[StoredFormTable] WHERE" +
                                                                  " [Name]=?" +
                                                                  " AND [appId]= ?" +
                                                                  "AND [Prams]= ? LIMIT 1;", methodName, appid, prams);

            var returnMe = "";
            foreach (var setting in _returnMe.Result)
            {
                returnMe = setting.Data.Replace("&quot;", "'");
            }


            return returnMe;
        }

        /// <summary>
        /// Always inserts a new assessment as unsent (HasSent 0), stamped with the current time,
        /// the current user id and the app id from Settings.
        /// </summary>
        public int saveAssessment(String method, String prams, String clientvOID, String name, String data)
        {
            var timeStamp = GetTimestamp();
            data = data.Replace("'", "&quot;");

            var sqlStr = "INSERT INTO [StoredAssessmentTable] ( [APP_APPID],[Method], [Prams],[Void],[Name],[Data],[HasSent],[Date],[User]) VALUES (" +
                         "?,?,?,?,?,?,0,'" +
                         timeStamp + "'," +
                         Settings.USER_id + ");";

            return _database.QueryAsync<StoredAssessmentTable>(sqlStr, Settings.AppID, method, prams,
                clientvOID, name, data).Result.Count;
        }

        /// <summary>
        /// Lists the current user's unsent assessments for one vOID value, each as a dictionary
        /// keyed by the StoredAssessmentTable name constants.
        /// </summary>
        public List<Dictionary<String, String>> getAssessments(String vOID)
        {
            var _assessmentTask =
                _database.QueryAsync<StoredAssessmentTable>("SELECT *  FROM" +
                                                            " [StoredAssessmentTable]" +
                                                            " WHERE [User] = " + Settings.USER_id +
                                                            " AND [HasSent]=0" +
                                                            " AND [Void]=?;", vOID);
            var returnMe = new List<Dictionary<String, String>>();
            foreach (var TaskResult in _assessmentTask.Result)
            {
                var assessment = new Dictionary<String, String>();
                assessment.Add(StoredAssessmentTable.ID, "" + TaskResult.Id);
                assessment.Add(StoredAssessmentTable.METHOD, TaskResult.Method);
                assessment.Add(StoredAssessmentTable.PRAMS, TaskResult.Prams);
                assessment.Add(StoredAssessmentTable.DATA, TaskResult.Data.Replace("&quot;", "'"));
                assessment.Add(StoredAssessmentTable.NAME, TaskResult.Name);
                returnMe.Add(assessment);
            }

            return returnMe;
        }


        /// <summary>
        /// Same as the overload above, but for all of the current user's unsent assessments,
        /// whatever the vOID.
        /// </summary>
        public List<Dictionary<String, String>> getAssessments()
        {
            var _assessmentTask = _database.QueryAsync<StoredAssessmentTable>("SELECT *" +
                                                                              " FROM [StoredAssessmentTable]" +
                                                                              " WHERE [User] = " + Settings.USER_id +
                                                                              " AND [HasSent]=0;");

            var returnMe = new List<Dictionary<String, String>>();
            foreach (var TaskResult in _assessmentTask.Result)
            {
                var assessment = new Dictionary<String, String>();
                assessment.Add(StoredAssessmentTable.ID, "" + TaskResult.Id);
                assessment.Add(StoredAssessmentTable.METHOD, TaskResult.Method);
                assessment.Add(StoredAssessmentTable.PRAMS, TaskResult.Prams);
                assessment.Add(StoredAssessmentTable.DATA, TaskResult.Data.Replace("&quot;", "'"));
                assessment.Add(StoredAssessmentTable.NAME, TaskResult.Name);
                returnMe.Add(assessment);
            }

            return returnMe;
        }

        /// <summary>
        /// Reads one assessment of the current user by id. Unlike the list readers, it leaves out
        /// the NAME entry and does not filter on HasSent.
        /// </summary>
        public List<Dictionary<String, String>> getAssessment(int saveAssementID)
        {
            var _assessmentTask =
                _database.QueryAsync<StoredAssessmentTable>("SELECT *" +
                                                            " FROM [StoredAssessmentTable]" +
                                                            " WHERE [User] = " + Settings.USER_id +
                                                            " AND [Id]='" + saveAssementID + "';");
            var returnMe = new List<Dictionary<String, String>>();
            foreach (var TaskResult in _assessmentTask.Result)
            {
                var assessment = new Dictionary<String, String>();
                assessment.Add(StoredAssessmentTable.ID, "" + TaskResult.Id);
                assessment.Add(StoredAssessmentTable.METHOD, TaskResult.Method);
                assessment.Add(StoredAssessmentTable.PRAMS, TaskResult.Prams);
                assessment.Add(StoredAssessmentTable.DATA, TaskResult.Data.Replace("&quot;", "'"));
                returnMe.Add(assessment);
            }

            return returnMe;
        }

        /// <summary>
        /// Marks one assessment as sent. It returns the Count of the update query's list, or 0 when
        /// the row's Name is null.
        /// </summary>
        public int HaveSentAssessment(int id)
        {
            var returnMe = 0;

            var _metaTask =
                _database.QueryAsync<StoredAssessmentTable>("SELECT * FROM" +
                                                            " [StoredAssessmentTable]" +
                                                            " WHERE [Id]=" + id + ";");

            // The id must exist: an empty result makes Result[0] throw to the caller.
            var exsitingRow = _metaTask.Result[0];
            var exists = false;
            if (exsitingRow.Name != null)
            {
                exists = true;
            }

            if (exists)
            {
                var sqlStr = "UPDATE [StoredAssessmentTable]" +
                             " SET [HasSent]=1" +
                             "  WHERE [Id] =" + id + ";";
                returnMe = _database.QueryAsync<StoredAssessmentTable>(sqlStr).Result.Count;
            }

            return returnMe;
        }

        /// <summary>
        /// Local time in the form yyyyMMddHHmmss, 14 digits, so two stamps compare the same way as
        /// text and as time.
        /// </summary>
        public string GetTimestamp()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// Stores the hashed password, inserting a new user or updating the existing row with this
        /// name.
        /// </summary>
        public int SaveUser(String name, String password)
        {
            password = SHA512StringHash(password);
            var userTask = _database.QueryAsync<UserTable>("SELECT * " +
                                                                 "FROM [UserTable] " +
                                                                 "WHERE [Name] = ?;", name);

            var sqlStr = "INSERT INTO [UserTable] ( [Name],[Pass]," +
                         "[LastUpdate]) VALUES (?,?,?);";
            var sqlArgs = new object[] { name, password, GetTimestamp() };
            if (userTask.Result.Count > 0)
            {
                sqlStr = "UPDATE [UserTable] SET [LastUpdate]=?,  " +
                         "[Pass]=? " +
                         "WHERE [Name]=? ; ";
                sqlArgs = new object[] { GetTimestamp(), password, name };
            }

            return _database.QueryAsync<UserTable>(sqlStr, sqlArgs).Result.Count;
        }

        /// <summary>
        /// Hashes the given password the same way as SaveUser and returns the ID of the matching
        /// user, or -1 when the name and hash do not match.
        /// </summary>
        public int getUserID(String name, String password)
        {
            password = SHA512StringHash(password);
            var userTask = _database.QueryAsync<UserTable>("SELECT [ID] FROM [UserTable] WHERE" +
                                                           " [Name]=?" +
                                                           " AND [Pass] =?;", name, password);
            var returnInt = -1;
            foreach (var setting in userTask.Result)
            {
                returnInt = setting.ID;
            }

            return returnInt;
        }

        /// <summary>
        /// Upserts returned data keyed by key, code and app name, even though the HasReturnData and
        /// GetReturnData readers search by key and code only.
        /// </summary>
        public int SaveReturnData(String AppName, String Key, String Data, String Code)
        {
            var _metaTask =
                _database.QueryAsync<ReturnedData>("SELECT * FROM [ReturnedData] WHERE [Key] = ?" +
                                                   " AND [Code]=? AND [Name]=?;", Key, Code, AppName);

            var count = _metaTask.Result.Count;

            var sqlStr = "INSERT INTO [ReturnedData] ( [Name]," +
                         "[Key],[Data],[Code]) VALUES (?,?,?,?);";
            var sqlArgs = new object[] { AppName, Key, Data, Code };

            if (count > 0)
            {
                sqlStr = "UPDATE [ReturnedData] SET [Data]=?" +
                         " WHERE [Key]=? AND [Code]=? AND " +
                         "[Name] = ?; ";
                sqlArgs = new object[] { Data, Key, Code, AppName };
            }

            return _database.QueryAsync<ReturnedData>(sqlStr, sqlArgs).Result.Count;
        }

        public int SaveHTMLData(string type, string name, string data, string time)
        {
            // Type is stored in lower case.
            type = type.ToLower();
            var _metaTask =
                _database.QueryAsync<HTMLTable>("SELECT * FROM [HTMLTable] WHERE [Name]=?; ", name);

            // Data is stored HTML-encoded; getHTMLData and GetAllHTMLData decode it again.
            data = WebUtility.HtmlEncode(data);
            
            var sqlStr = "INSERT INTO [HTMLTable] ( [Name]," +
                         "[Type],[Data],[LastUpdate]) VALUES (?,?,?,?);";
            var sqlArgs = new object[] { name, type, data, time };


            // An insert stores the caller's time value, while an update sets LastUpdate to the
            // current timestamp.
            if (_metaTask.Result.Count > 0)
            {
                sqlStr = "UPDATE [HTMLTable] SET [Type]=?," +
                         " [Data]=?," +
                         " [LastUpdate]='" + GetTimestamp() + "'" +
                         " WHERE [Name]=?;";
                sqlArgs = new object[] { type, data, name };
            }

            return _database.QueryAsync<HTMLTable>(sqlStr, sqlArgs).Result.Count;
        }

        /// <summary>
        /// Returns the decoded HTML of the named row, or an empty string when there is none, since
        /// decoding an empty string gives an empty string.
        /// </summary>
        public String getHTMLData(String name)
        {
            var _returnMe = _database.QueryAsync<HTMLTable>("SELECT [Data] FROM [HTMLTable] WHERE [Name] =? LIMIT 1;", name);

            var returnMe = "";
            foreach (var setting in _returnMe.Result)
            {
                returnMe = setting.Data;
            }

            return WebUtility.HtmlDecode(returnMe);
        }

        /// <summary>
        /// Maps each non-blank name to its decoded data; when names repeat, the last row read wins.
        /// </summary>
        public Dictionary<String, String> GetAllHTMLData()
        {
            var _returnMe = _database.QueryAsync<HTMLTable>("SELECT * FROM [HTMLTable];");

            var returnMe = new Dictionary<String, String>();
            foreach (var setting in _returnMe.Result)
            {
                // Rows whose name is empty or only whitespace are skipped.
                if (!string.IsNullOrEmpty(setting.Name.Trim()))
                {
                    if (!returnMe.ContainsKey(setting.Name))
                    {
                        returnMe.Add(setting.Name, "");
                    }

                    returnMe[setting.Name] = WebUtility.HtmlDecode(setting.Data);
                }
            }

            return returnMe;
        }

        /// <summary>
        /// Appends the fixed salt to the input, hashes it with GetHash and writes each byte as two
        /// upper-case hex digits. SHA-1's 20 bytes give a 40-character string.
        /// </summary>
        private String SHA512StringHash(String input)
        {
            var salt =
                "nkjfdht4983ethghikjoptf*%^&#%@%$#@$@!vc,mhguhwrkusu4eyt9848y32whrgtlkfrjhbkgfloibvjnkdlfjhgdpoispoieotp496t9rdgjfkljblk";
            input += salt;
            var builder = new StringBuilder();
            foreach (var b in GetHash(input))
            {
                builder.Append(b.ToString("X2"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the string with SHA-1.
        /// </summary>
        private static byte[] GetHash(String inputString)
        {
            var sha1 = SHA1.Create();
            return sha1.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }


        /// <summary>
        /// Upserts the last value typed into one view on a page. The task is returned unawaited, so
        /// the caller must wait on it to know the write is done.
        /// </summary>
        public Task<int> saveLastInput(String appid, String pageName, String viewName, String Value)
        {
            var _returnMe = _database.QueryAsync<LastValueTable>("SELECT [ID], [APP_APPID], [Page], [Name],[Data]" +
                                                                 " FROM [LastValueTable] WHERE [APP_APPID] =?" +
                                                                 " AND [Page] =?" +
                                                                 " AND [Name] =? LIMIT 1;", appid, pageName, viewName);

            var lvi = new LastValueTable();

            // An existing row is updated with its Id intact; otherwise a new row is built and
            // inserted.
            if (_returnMe.Result.Count > 0)
            {
                lvi = _returnMe.Result[0];
                lvi.Data = Value;
                return _database.UpdateAsync(lvi);
            }

            lvi.APP_APPID = appid;
            lvi.Page = pageName;
            lvi.Name = viewName;
            lvi.Data = Value;
            return _database.InsertAsync(lvi);
        }

        /// <summary>
        /// Saves the server URL both in the client_server setting and in
        /// Settings.GARNELOR_SERVER_URL, which SavePageSaveData and getPageSaveData use.
        /// </summary>
        public void SaveServerUrl(String url)
        {
            try
            {
                // The Uri constructor only accepts absolute URIs here. Anything else throws and
                // goes to the catch below.
                var CheckValidity = new Uri(url.Trim());
                if (CheckValidity.IsAbsoluteUri)
                {
                    // The URL is saved in Uri's normalised form; for example, a bare scheme and
                    // host gains a trailing slash.
                    var Save = CheckValidity.ToString();
                    SaveSettings("client_server", Save);
                    Settings.GARNELOR_SERVER_URL = Save;
                }
            }
            catch
            {
                // Strings that are not valid absolute URIs are still saved, exactly as given.
                SaveSettings("client_server", url);
                Settings.GARNELOR_SERVER_URL = url;
            }
        }

        /// <summary>
        /// Returns the last saved value for the view, or an empty string when none is stored.
        /// </summary>
        public string getLastInput(String appid, String pageName, String viewName)
        {
            var returnMe = "";
            var cursor = _database.QueryAsync<LastValueTable>("SELECT [ID], [APP_APPID], [Page], [Name],[Data]" +
                                                              " FROM [LastValueTable] WHERE" +
                                                              " [APP_APPID] =?" +
                                                              " AND [Page] =?" +
                                                              " AND [Name] =? LIMIT 1;", appid, pageName, viewName);

            if (cursor.Result.Count > 0)
            {
                returnMe = cursor.Result[0].Data;
            }

            return returnMe;
        }

        #endregion metadata

        /// <summary>
        /// Sets LastUpdate to "0" on every app, metadata, form template and form metadata row, so
        /// getLastUpdateDate reports "0" for them and DeleteNonUpdatedRows can remove rows that are
        /// not rewritten. It then empties the stored response cache.
        /// </summary>
        internal void clearPageMeta()
        {
            var appsTask = _database.QueryAsync<AppsTable>("SELECT *  FROM [AppsTable];");
            var metaTask = _database.QueryAsync<MetaDataTable>("SELECT *  FROM [MetaDataTable];");
            var formTask = _database.QueryAsync<FormTemplatesTable>("SELECT *  FROM [FormTemplatesTable];");
            var formMetaTask = _database.QueryAsync<FormTemplatesMetadataTable>("SELECT *  FROM [FormTemplatesMetadataTable];");

            var apps = appsTask.Result;
            var metaData = metaTask.Result;
            var forms = formTask.Result;
            var formsMeta = formMetaTask.Result;

            for (var i = 0; i < apps.Count; i++)
            {
                apps[i].LastUpdate = "0";
            }

            for (var i = 0; i < metaData.Count; i++)
            {
                metaData[i].LastUpdate = "0";
            }

            for (var i = 0; i < forms.Count; i++)
            {
                forms[i].LastUpdate = "0";
            }

            for (var i = 0; i < formsMeta.Count; i++)
            {
                formsMeta[i].LastUpdate = "0";
            }

            // Each batch update is waited on, so all four tables are reset before the cache table
            // is dropped.
            _database.UpdateAllAsync(apps, true).Wait();
            _database.UpdateAllAsync(metaData, true).Wait();
            _database.UpdateAllAsync(forms, true).Wait();
            _database.UpdateAllAsync(formsMeta, true).Wait();

            try
            {
                // Dropping and recreating StoredDataTable removes every cached response at once.
                // The create call is not waited on.
                _database.DropTableAsync<StoredDataTable>().Wait();
                _database.CreateTableAsync<StoredDataTable>();
            }
            catch (Exception ex)
            {
                Utilities.Log("Exception clearing Page MetaData: {0}" + ex);
            }
        }

        /// <summary>
        /// Resets the images table the same way, then calls clearPageMeta for the page tables and
        /// the cache. A failure anywhere is logged and stops the remaining steps.
        /// </summary>
        public void UpdateAllDatabase()
        {
            try
            {
                var imageTask = _database.QueryAsync<ImagesTable>("SELECT *  FROM [ImagesTable];");
                var images = imageTask.Result;
                for (var i = 0; i < images.Count; i++)
                {
                    images[i].LastUpdate = "0";
                }

                _database.UpdateAllAsync(images, true).Wait();

                clearPageMeta();
            }
            catch (Exception ex)
            {
                Utilities.Log("Exception resetting last updated value on Tables: {0}" + ex);
            }
        }

        /// <summary>
        /// Drops every table in the list, then rebuilds with MakeTables, which also re-inserts the
        /// two default rows. PageSaveDataTableV2 is not dropped, so saved page input remains.
        /// </summary>
        internal void clearAllDatabase()
        {
            _database.DropTableAsync<AppsTable>().Wait();
            _database.DropTableAsync<SaveDataTable>().Wait();
            _database.DropTableAsync<SettingsTable>().Wait();
            _database.DropTableAsync<ImagesTable>().Wait();
            _database.DropTableAsync<MetaDataTable>().Wait();
            _database.DropTableAsync<FormTemplatesTable>().Wait();
            _database.DropTableAsync<FormTemplatesMetadataTable>().Wait();
            _database.DropTableAsync<ReturnedData>().Wait();
            _database.DropTableAsync<UserTable>().Wait();
            _database.DropTableAsync<HTMLTable>().Wait();
            _database.DropTableAsync<StoredDataTable>().Wait();
            _database.DropTableAsync<StoredFormTable>().Wait();
            _database.DropTableAsync<StoredAssessmentTable>().Wait();
            _database.DropTableAsync<LastValueTable>().Wait();
            _database.DropTableAsync<QuickModeTable>().Wait();
            _database.DropTableAsync<CacheTable>().Wait();

            // Uses the synchronous creation path while the async connection stays open on the same
            // file.
            MakeTables();
        }


        /// <summary>
        /// Saves data to the stored data table, cached for four hours.
        /// </summary>
        public int SaveCache(String appID, String pramsStr, String methodName, String data)
        {
            // Same upsert as saveStored on the same table and key, but the entry expires four
            // hours from now instead of one day.
            data = data.Replace("'", "&quot;");
            var storedDataTask = _database.QueryAsync<StoredDataTable>("SELECT * FROM " +
                                                                       "[StoredDataTable] WHERE " +
                                                                       " [Name]=? " +
                                                                       "AND [appId] =? " +
                                                                       "AND [Prams] = ?;", methodName, appID, pramsStr);

            // The expiry is stored as text from DateTime.ToString and parsed back by getCache with
            // Convert.ToDateTime.
            var CachedTime = System.DateTime.Now.AddHours(4);
            var sqlStr = "INSERT INTO [StoredDataTable] ( [appId],[Prams],[Name],[Data],[LastUpdate],[CachedTime]) " +
                         "VALUES (?,?,?,? ,'" +
                         GetTimestamp() + "','" + CachedTime.ToString()+"');";
            var sqlArgs = new object[] { appID, pramsStr, methodName, data };

            if (storedDataTask.Result.Count > 0)
            {
                sqlStr = "UPDATE [StoredDataTable] SET " +
                         "[Data]=?," +
                         "  [CachedTime]='" + CachedTime.ToString() + "'," +
                         "  [LastUpdate]=" + GetTimestamp() +
                         " WHERE [Name]=? AND " +
                         "[appId] =? AND " +
                         "[Prams]=?;";
                sqlArgs = new object[] { data, methodName, appID, pramsStr };
            }

            return _database.QueryAsync<StoredDataTable>(sqlStr, sqlArgs).Result.Count;
        }
         
        /// <summary>
        /// Returns the cached data only while it is still valid. An expired entry and a missing
        /// entry both give an empty string.
        /// </summary>
        public String getCache(String appid, String prams, String methodName)
        {
            var _returnMe = _database.QueryAsync<StoredDataTable>("SELECT [Data],[CachedTime] FROM [StoredDataTable] WHERE " +
                                                                  "[Name]=? AND " +
                                                                  "[appId]= ? AND " +
                                                                  "[Prams]= ? LIMIT 1;", methodName, appid, prams);

            var returnMe = "";
            // For a missing row, substorrTime is read after this value and is never earlier, so
            // the check below passes and the empty string is returned.
            var Timeofreturn = System.DateTime.Now;
            var substorrTime = System.DateTime.Now;
            foreach (var setting in _returnMe.Result)
            {
                returnMe = setting.Data.Replace("&quot;", "'");
                substorrTime = System.Convert.ToDateTime(setting.CachedTime);
            }

            // Example: an entry saved by SaveCache at 10:00 has a CachedTime of 14:00. A read at
            // 13:59 returns the data, while a read at 14:01 returns "".
            if (substorrTime < Timeofreturn)
            {
                return "";
            }

            return returnMe;
        }

        /// <summary>
        /// Deletes the app's rows whose LastUpdate is still "0" after a reset by clearPageMeta or
        /// UpdateAllDatabase. The table must have LastUpdate and APP_APPID columns.
        /// </summary>
        public int DeleteNonUpdatedRows(String Table, int AppId)
        {
            var returnMe = -1;

            try
            {
                // Returns the number of deleted rows, or -1 after logging a failure such as an
                // unknown table or column.
                returnMe =
                    _database.ExecuteAsync("DELETE FROM [" + Table + "] Where [LastUpdate]='0' AND [APP_APPID] = " +
                                           AppId + ";").Result;
            }
            catch (Exception ex)
            {
                Utilities.Log(ex.Message);
            }

            return returnMe;
        }


        /// <summary>
        /// Parses the Data of the named mode row with ActionRoute.GetSubActions, or returns an
        /// empty dictionary when no row has that name.
        /// </summary>
        internal Dictionary<String, String> getMod(String mod)
        {
            var returnMe = new Dictionary<String, String>();
            var cursor = _database.QueryAsync<QuickModeTable>("SELECT [ID], [Name], [Data], [LastUpdate]" +
                                                              " FROM [QuickModeTable] WHERE [Name] =? LIMIT 1;", mod);

            if (cursor.Result.Count > 0)
            {
                returnMe = ActionRoute.GetSubActions(cursor.Result[0].Data);
            }

            return returnMe;
        }

        /// <summary>
        /// Returning the meta for a given tag
        /// </summary>
        /// <param name="tag">Tag to be looked up</param>
        /// <param name="page">Current Page for refrence</param>
        /// <returns>Returns null if not found</returns>
        public MetaData GetOneMeta(String tag, Page page)
        {
            MetaData returnMe = null;

            // Matches on the owning app's name, the page name and the tag. With LIMIT 1 at most
            // one MetaData is built.
            var metadataTask = _database.QueryAsync<MetaDataTable>("SELECT * FROM [MetaDataTable] WHERE " +
                                                                   "[Name] = ? " +
                                                                   "AND [Page] =? " +
                                                                   "AND [Tag] =? limit 1;", page.ContentApplication.Name, page.Name, tag);

            foreach (var thisTask in metadataTask.Result)
            {
                returnMe = new MetaData(page, page.Name, thisTask.Tag, thisTask.Action, thisTask.Value, thisTask.Data);
            }

            return returnMe;
        }
    }
}
