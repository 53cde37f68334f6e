/*
 * SQLite row model for ClientAPITable, linking a URL name and app id to a key and version under an
 * auto-incremented ID.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("ClientAPITable")]
    public class ClientAPITable
    {

        [PrimaryKey, AutoIncrement]
        public int ID { set; get; }
        public string URLName { set; get; }
        public string App_ID { set; get; }
        public string Key { set; get; }
        public string Version { set; get; }

    }
}
