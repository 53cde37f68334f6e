/*
 * SQLite row model for BeaconRegionTable, describing one beacon region by identifier, UUID, Major
 * and Minor.
 */
using SQLite;
namespace LandeTec.Database.Models.LandeTec.Database.Models
{
    [Table("BeaconRegionTable")]
    public class BeaconRegionTable
    {
        public static readonly string TABLE_BEACON_REGIONS = "BeaconRegionTable";
        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string Identifier { set; get; }
        public string UUID { set; get; }
        /// <summary>
        /// Minor and Major are ushort, matching the 16-bit range 0 to 65535 of those beacon fields.
        /// </summary>
        public ushort Minor { set; get; }
        public ushort Major { set; get; }
        public string LastUpdate { set; get; }
    }
}
