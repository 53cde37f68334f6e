/*
 * SQLite row model for ClientURLTable, storing a named URL with its key, an integer Type and a
 * colour string.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("ClientURLTable")]
    public class ClientURLTable
    {

        [PrimaryKey, AutoIncrement]
        public int ID { set; get; }
        public string Name { set; get; }
        public string URL { set; get; }
        public string Key { set; get; }
        public int Type { set; get; }
        public string Color { set; get; }
    }
}
