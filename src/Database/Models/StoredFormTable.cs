/*
 * SQLite row model for StoredFormTable, storing form data by app id, name and parameters, with no
 * key column.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("StoredFormTable")]
    public class StoredFormTable
    {
        public static readonly string TABLE_FORM_DATA = "StoredFormTable";
        public string Prams { set; get; }
        public string Name { set; get; }
        public string Data { set; get; }
        public string appId { set; get; }
    }
}
