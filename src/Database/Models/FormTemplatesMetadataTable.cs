/*
 * SQLite row model for FormTemplatesMetadataTable, holding per-app, per-template metadata rows
 * with tag, display text, data and last update time.
 */
using SQLite;

namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("FormTemplatesMetadataTable")]
    public class FormTemplatesMetadataTable
    {
        /// <summary>
        /// Holds the same name as the Table attribute, for code that builds queries by table name.
        /// </summary>
        public static readonly string TABLE_FORM_TEMPLATES_META = "FormTemplatesMetadataTable";

        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string APP_APPID { set; get; }
        public string AppName { set; get; }
        public string TemplateName { set; get; }
        public string Tag { set; get; }
        public string Display { set; get; }
        public string DATA { set; get; }
        public string LastUpdate { set; get; }
    }
}
