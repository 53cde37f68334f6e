/*
 * SQLite row model for StoredAssessmentTable, holding one stored assessment per row with its app
 * id, method, parameters, data, user, date and status strings.
 */
using SQLite;
namespace LandeTec.Database.Models
{
    [Preserve(AllMembers = true), Table("StoredAssessmentTable")]
    public class StoredAssessmentTable
    {

        public static readonly string TABLE_ASSESSMENTS = "StoredAssessmentTable";
        /// <summary>
        /// These constants hold names with a stored_assessment_ prefix and do not match the
        /// property names below.
        /// </summary>
        public static readonly string ID = "stored_assessment_ID";
        public static readonly string METHOD = "stored_assessment_method";
        public static readonly string PRAMS = "stored_assessment_prams";
        public static readonly string DATA = "stored_assessment_data";
        public static readonly string NAME = "stored_assessment_name";

        [PrimaryKey, AutoIncrement]
        public int Id { set; get; }
        public string APP_APPID { set; get; }
        public string Prams { set; get; }
        public string Name { set; get; }
        public string Data { set; get; }
        /// <summary>
        /// HasSent and Void are stored as strings, not booleans.
        /// </summary>
        public string HasSent { set; get; }
        public string Date { set; get; }
        public string User { set; get; }
        public string Method { set; get; }
        public string Void { set; get; }
        public string LastUpdate { set; get; }
    }
}
