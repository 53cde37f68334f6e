/*
 * SQLite row model for PageSaveDataTableV2, holding saved page data by page, app id and key with
 * display text, plus the URL and user key it belongs to.
 */
using SQLite;

namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("PageSaveDataTableV2")]
    public class PageSaveDataTableV2
    {
        public static readonly string TABLE_SAVE_DATA = "PageSaveDataTableV2";

        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string Page { set; get; }
        public string AppID { set; get; }
        public string Key { set; get; }
        public string Data { set; get; }
        public string Display { set; get; }
        public string URL { set; get; }
        public string UserKey { set; get; }

    }
}
