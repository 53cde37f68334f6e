/*
 * SQLite row model for AppsTable, one row per app with its icon, config, page name and version
 * details, keyed by an auto-incremented Id.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    /// <summary>
    /// Preserve(AllMembers = true) keeps every member through linking, since sqlite-net reaches
    /// them by reflection.
    /// </summary>
    [Preserve(AllMembers = true), Table("AppsTable")]
    public class AppsTable
    {
        public static readonly string TABLE_APPS = "AppsTable";
        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string APP_APPID { set; get; }
        public string Appicon { set; get; }
        public string Name { set; get; }
        public string Config { set; get; }
        public string PageName { set; get; }
        public string PageVersion { set; get; }
        /// <summary>
        /// New rows start with IsActivated "1" and an empty Discription unless set otherwise.
        /// </summary>
        public string IsActivated { set; get; } = "1";
        public string Discription { set; get; } = "";
        public string Data { set; get; }
        public string ServerVersion { set; get; }
        public string ListID { set; get; }
        public string LastUpdate { set; get; }
    }
}
