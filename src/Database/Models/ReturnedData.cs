/*
 * SQLite row model for ReturnedData, holding returned data per app with key, code and name.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("ReturnedData")]
    public class ReturnedData
    {

        public static readonly string TABLE_RNT_DATA = "ReturnedData";
        /// <summary>
        /// No column carries PrimaryKey, so rows have no key column.
        /// </summary>
        public string APP_APPID { set; get; }
        public string Key { set; get; }
        public string Data { set; get; }
        public string Code { set; get; }
        public string Name { set; get; }
    }
}
