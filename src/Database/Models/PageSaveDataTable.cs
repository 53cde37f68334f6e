/*
 * SQLite row model for PageSaveDataTable, holding saved page data keyed by page, app id and key
 * with display text.
 */
using System;
using SQLite;
namespace LandeTec.Database.Models
{
    /// <summary>
    /// PageSaveDataTableV2 has the same columns plus URL and UserKey.
    /// </summary>
    [Preserve(AllMembers = true), Table("PageSaveDataTable")]
    [Obsolete("Have moved to PageSaveDataTableV2 to add the url link")]
    public class PageSaveDataTable
    {
        public static readonly string TABLE_SAVE_DATA = "PageSaveDataTable";

        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string Page { set; get; }
        public string AppID { set; get; }
        public string Key { set; get; }
        public string Data { set; get; }
        public string Display { set; get; }

    }
}
