/*
 * Holds the attribute key strings, such as "hasScore" and "scoreCalculatedBy", that
 * AssessmentSection looks up in raw data.
 */
namespace LandeTec.Application.FormFactory
{
    public class FormConstants
    {
        public const string DESCRIPTION = "description";
        public const string ASSESSMENT_PIC_ZOOM = "AssessmentPicZoom";
        public const string CONTROL_TYPE = "controlType";
        public const string SCORE_CALCULATED_BY = "scoreCalculatedBy";
        public const string ASSESSMENT_VERSION = "poAssessmentVersion";
        public const string HAS_SCORE = "hasScore";
    }
}
