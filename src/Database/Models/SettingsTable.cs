/*
 * SQLite row model for SettingsTable, storing name and value pairs with no key column.
 */
using Newtonsoft.Json;
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("SettingsTable")]
    public class SettingsTable
    {
        public static readonly string TABLE_SETTING = "SettingsTable";
        public string Name { set; get; }
        public string Value { set; get; }
        public string LastUpdate { set; get; }
    }
}
