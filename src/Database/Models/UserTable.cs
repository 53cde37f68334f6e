/*
 * SQLite row model for UserTable, storing a user name, password string and last update time under
 * an auto-incremented ID.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("UserTable")]
    public class UserTable
    {

        public static readonly string TABLE_USERS = "UserTable";
        [PrimaryKey, AutoIncrement]
        public int ID { set; get; }
        public string Name { set; get; }
        public string Pass { set; get; }
        public string LastUpdate { set; get; }
    }
}
