/*
 * SQLite row model for SystemSettingTable, storing a key and value with an optional token, extra
 * data and URL, keyed by an auto-incremented Id.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("SystemSettingTable")]
    public class SystemSettingTable
    {
        public static readonly string TABLE_SYSTEM_SETTINGS = "SystemSettingTable";
        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string Key { set; get; }
        public string Value { set; get; }
        public string Token { set; get; }
        public string Extra { set; get; }
        public string URL { set; get; }
    }
}
