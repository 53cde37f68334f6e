/*
 * SQLite row model for HotListTable, storing list data per app and list name; APP_APPID is an int
 * here.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("HotListTable")]
    public class HotListTable
    {
        [PrimaryKey, AutoIncrement]
        public int ID { set; get; }
        public int APP_APPID { set; get; }
        public string ListName { set; get; }
        /// <summary>
        /// Rows take the key "default" unless one is set.
        /// </summary>
        public string Key { set; get; } = "default";
        public string Data { set; get; }
        public string LastDate { set; get; }
    }
}
