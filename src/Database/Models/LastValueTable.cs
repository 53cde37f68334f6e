/*
 * SQLite row model for LastValueTable, keeping the last stored data for a named field on a page of
 * an app.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("LastValueTable")]
    public class LastValueTable
    {
        public static readonly string TABLE_LAST_VALUES = "LastValueTable";

        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string APP_APPID { set; get; }
        public string Page { set; get; }
        public string Name { set; get; }
        public string Data { set; get; }
    }
}
