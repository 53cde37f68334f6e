/*
 * SQLite row model for FormTemplatesTable, storing one form template per app and name, with its
 * page and last update time.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("FormTemplatesTable")]
    public class FormTemplatesTable
    {
        public static readonly string TABLE_FORM_TEMPLATES = "FormTemplatesTable";
        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string APP_APPID { set; get; }
        public string Name { set; get; }
        public string Temlate { set; get; }
        public string Page { set; get; }
        public string LastUpdate { set; get; }
    }
}
