/*
 * SQLite row model for HTMLTable, storing named HTML content with a type and last update time,
 * keyed by ID.
 */
using System;
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("HTMLTable")]
    public class HTMLTable
    {

        public static readonly string TABLE_HTML = "HTMLTable";
        [PrimaryKey, AutoIncrement]
        public int ID { set; get; }
        public string Type { set; get; }
        public string Name { set; get; }
        public string Data { set; get; }
        public string LastUpdate { set; get; }
    }
}
