/*
 * SQLite row model for StoredDataTable, caching data per app and parameters, with last update and
 * cached time as strings.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("StoredDataTable")]
    public class StoredDataTable
    {

        public static readonly string TABLE_STORED_DATA = "StoredDataTable";
        public string appId { set; get; }
        public string Prams { set; get; }
        public string Name { set; get; }
        public string Data { set; get; }
        public string LastUpdate { set; get; }
        public string CachedTime { set; get; }
    }
}
