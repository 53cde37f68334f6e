/*
 * SQLite row model for SendDataTable, with the same columns as SaveDataTable: app name, data,
 * parameters and last update time.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("SendDataTable")]
    public class SendDataTable
    {
        public static readonly string TABLE_SEND_DATA = "SendDataTable";

        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string AppName { set; get; }
        public string Data { set; get; }
        public string Prams { set; get; }
        public string LastUpdate { set; get; }
    }
}
