/*
 * SQLite row model for SaveDataTable, storing data and its parameters per app name with the last
 * update time.
 */
using SQLite;

namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("SaveDataTable")]
    public class SaveDataTable
    {
        public static readonly string TABLE_SAVE_DATA = "SaveDataTable";

        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string AppName { set; get; }
        public string Data { set; get; }
        public string Prams { set; get; }
        public string LastUpdate { set; get; }
    }
}
