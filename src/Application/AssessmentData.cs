using System.Collections.Generic;

namespace LandeTec.Application
{
    public class AssessmentData
    {
        /// <summary>
        /// Index of the section currently being filled in.
        /// </summary>
        public int ScetionIndex = 0;
        public string Page;
        public string ControlerCode;
        public int LastControlDropDownNumber = 0; //for renning total question for a scetion
        public Dictionary<string, string> MyCode = new Dictionary<string, string>(); //used to trak current queations and section
        /// <summary>
        /// Sections keyed by name, collecting answers before moving to the next section.
        /// </summary>
        public Dictionary<string, FormFactory.AssessmentSection> Data = new Dictionary<string, FormFactory.AssessmentSection>(); //data house for all generated data toatling answer set before moving to next section etc
        public AssessmentMethodPrams MethodPrams; //Holder for used report information
    }
}
