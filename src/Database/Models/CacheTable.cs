/*
 * SQLite row model for CacheTable, holding a key, its cached data and the time-to-live as a
 * string.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("CacheTable")]
    public class CacheTable
    {

        public static readonly string TABLE_CACHE = "CacheTable";
        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string Key { set; get; }
        public string Data { set; get; }
        public string StrCacheTimeToLive { set; get; }
    }
}
