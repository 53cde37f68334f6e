/*
 * SQLite row model for ImagesTable, storing named image values per app with an integer APP_APPID.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("ImagesTable")]
    public class ImagesTable
    {
        public static readonly string TABLE_IMAGES = "ImagesTable";
        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public int APP_APPID { set; get; }
        public string Name { set; get; }
        public string Value { set; get; }
        public string LastUpdate { set; get; }
    }
}
