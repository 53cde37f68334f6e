/*
 * Holds parsed form data as string dictionaries plus the node and attribute names used to read
 * them. The OID and code properties read FirstLvlNodes and return an empty string when a key is
 * absent, so callers never need to handle a missing entry.
 */
using System.Collections.Generic;
using System.Xml;

namespace LandeTec.Application.FormFactory
{
    public class FormData{
       public Dictionary<string, string> FirstLvlNodes = new Dictionary<string, string>();
       public Dictionary<string, string> MyDependentAnswer= new Dictionary<string, string>();
        public Dictionary<string, string> MyDependentDef = new Dictionary<string, string>();
        /// <summary>
        /// True only when both the answer and the definition dictionaries are non-empty.
        /// </summary>
        public bool HasDependents => MyDependentAnswer.Count > 0 && MyDependentDef.Count > 0;
        public string AnswerDescription = "answerDescription";

        public string AnswerType = "answerType";
        public string Code = "code";
        public string VOID = "vOID";

        public Dictionary<string, string> MyExistingAnswer = new Dictionary<string, string>();
        /// <summary>
        /// Default separator character, '-'.
        /// </summary>
        public char Separator = '-';
        public XmlNode XML;
        public string vOIDNodeName = "oid";

        public string DefinitionOID
        {
            get
            {
                if (!FirstLvlNodes.ContainsKey("definitionOID"))
                {
                    return "";
                }
                return FirstLvlNodes["definitionOID"];
            }

        }
        public string SectionOID
        {
            get
            {
                if (!FirstLvlNodes.ContainsKey("mySectionOID"))
                {
                    return "";
                }
                return FirstLvlNodes["mySectionOID"];
            }
        }
        /// <summary>
        /// Reads the "code" entry of FirstLvlNodes rather than the Code field, which only holds the
        /// name "code".
        /// </summary>
        public string ViewCode
        {
            get
            {
                if (!FirstLvlNodes.ContainsKey("code"))
                {
                    return "";
                }
                return FirstLvlNodes["code"];
            }

        }
    }
}
