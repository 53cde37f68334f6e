/*
 * SQLite row model for QuickModeTable, storing named quick-mode data with its last update time.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("QuickModeTable")]
    public class QuickModeTable
    {
        public static readonly string TABLE_QUICK_MODES = "QuickModeTable";

        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string Name { set; get; }
        public string Data { set; get; }
        public string LastUpdate { set; get; }
    }
}
