/*
 * Holds one display condition: the id of the question it depends on, the answer it expects and an
 * AND/OR flag. evaluateExpression checks the form's current value for that question against the
 * expected answer.
 */
namespace LandeTec.Application.FormFactory
{
    using LandeTec;
    using System.Collections.Generic;
    using LandeTec.Ui.Dynamic;

    public class VCExpression
    {

        public const char OPERATOR_AND = 'A';

        public const char OPERATOR_OR = 'O';

        public char cOperater = OPERATOR_AND;


        public Dictionary<string, string> MyDependentAnswer { get; protected set; } = new Dictionary<string, string>();

        public Dictionary<string, string> MyDependentQuestion { get; protected set; } = new Dictionary<string, string>();

        public List<QuestionNodes> AllAssessmentItemByCode { get; protected set; } = new List<QuestionNodes>();

        public VCExpression(string sOperater, Dictionary<string, string> cDependentQuestion, Dictionary<string, string> cDependentAnswer, List<QuestionNodes> allAssessmentItemByCode)
        {
            // Any value that strEq does not match to "true" selects OR.
            if (GarnelorXamarinApplication.strEq(sOperater, "true", true))
                cOperater = OPERATOR_AND;
            else
                cOperater = OPERATOR_OR;

            MyDependentQuestion = cDependentQuestion;

            MyDependentAnswer = cDependentAnswer;

            AllAssessmentItemByCode = allAssessmentItemByCode;

        }

        /// <summary>
        /// The answer is looked up by MyDependentQuestion["vOID"], which must be present. With an
        /// expected vAnswerString, an exact case-sensitive match wins. Otherwise a pipe-separated
        /// value is tested as a list: expected B against A|B becomes |A|B|, which contains |B|. The
        /// added pipes stop partial hits, so expected A against AB|C does not match. With no
        /// expected answer, the condition matches an empty value or "false".
        /// </summary>
        public bool evaluateExpression(VC_FormFactory oForm)
        {
            bool bMatch = false;

            string AnswerString = "";
            string AnswerFormat = "";
            bool bAnswerString = MyDependentAnswer.ContainsKey("vAnswerString");

            AnswerFormat = bAnswerString ? MyDependentAnswer["vAnswerString"] : "";

            AnswerString = oForm.GetValue(MyDependentQuestion["vOID"]);

            if (bAnswerString)
            {
                bMatch = string.Compare(AnswerFormat, AnswerString, false) == 0;

                if (!bMatch && AnswerString.Contains("|"))
                {
                    AnswerString = "|" + AnswerString + "|";
                    bMatch = AnswerString.Contains("|" + AnswerFormat + "|");
                }
            }
            else
            {
                bMatch = GarnelorXamarinApplication.strEq("false", AnswerString, true) || AnswerString.Length < 1;
            }

            return bMatch;

        }
    }
}
