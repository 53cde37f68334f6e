/*
 * SQLite row model for MetaDataTable, holding per-app metadata rows that tie a page and tag to an
 * action, value and data, with the last update time.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("MetaDataTable")]
    public class MetaDataTable
    {
        public static readonly string TABLE_METADATA = "MetaDataTable";
        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string APP_APPID { set; get; }
        public string Name { set; get; }
        public string Page { set; get; }
        public string Tag { set; get; }
        public string Action { set; get; }
        public string Value { set; get; }
        public string Data { set; get; }
        public string LastUpdate { set; get; }
    }
}
