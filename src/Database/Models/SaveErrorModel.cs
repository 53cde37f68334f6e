/*
 * SQLite row model for saved errors; with no Table attribute, sqlite-net names its table after the
 * class.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true)]
    public class SaveErrorModel
    {
        /// <summary>
        /// Pattern with a 12-hour hour without leading zero and an AM/PM designator, for the
        /// DataTime column.
        /// </summary>
        public const string DATE_TIME_FORMAT = "yyyy-MM-dd h:mm tt";
        [PrimaryKey, AutoIncrement]
        public int ID { set; get; }
        public string Settings { set; get; }
        public string Message { set; get; }
        public string ErrorData { set; get; }
        public string Extra { set; get; }
        public string DataTime { set; get; }
    }
}
