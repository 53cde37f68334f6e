/*
 * Keeps the state of an in-progress assessment as a stack of AssessmentData snapshots plus one
 * pending AssessmentMethodPrams record, and maps control keys to form pages using XML stored in
 * the database. A caller records method parameters with SaveMethodPrams, then pushes a snapshot
 * with SaveData, which attaches and consumes those parameters. GetLastData pops the top snapshot
 * and remembers it so ReAddLastData can push it back. Read-only queries such as LastCode or
 * GetAssessmentPage look at the top snapshot by popping it and pushing it straight back. The page
 * lookup is built lazily on the first HasPageKey call and dropped by Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LandeTec.Application.FormFactory;
using LandeTec.Database;
using Xamarin.Forms;

namespace LandeTec.Application
{
    public class AssessmentManager
    {
        public const string ASSESSMENT_CODE = "assessmentCode";
        public const string ASSESSMENT_VOID = "assessmentVoid";
        public const string ASSESSMENT_KEY_MATCH = "assessmentKeyMatch";
        public const string ASSESSMENT_PAGE = "assessmentPage";
        public const string LAST_DESCRIPTION = "lastDescription"; 

        /// <summary>
        /// Single shared instance, created on first access to Instance; all the static Last
        /// properties read through it.
        /// </summary>
        private static AssessmentManager _instance;
        public static AssessmentManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AssessmentManager();
                }
                return _instance;
            }
        }

        //last used AssessmentData, check the stack first, then last 

        private Stack<AssessmentData> _assessmentStack = new Stack<AssessmentData>();
        /// <summary>
        /// Snapshot popped by the most recent GetLastData, kept so ReAddLastData can push it again;
        /// Completed and Clear set it to null.
        /// </summary>
        private AssessmentData _lastUsedAssessment;
        /// <summary>
        /// Method parameters waiting to be attached to the next snapshot pushed by SaveData; null
        /// means no assessment method is pending.
        /// </summary>
        private AssessmentMethodPrams _lastUsedAssessmentMethod;

        public bool HasAssessmentData => _assessmentStack.Count > 0;

        /// <summary>
        /// Goes through GetLastMethodPrams, so it checks the top snapshot's parameters first and
        /// the pending ones only when the stack is empty.
        /// </summary>
        public bool HasMethodPramsData => GetLastMethodPrams() != null;

        public int AssessmentDataLevel => _assessmentStack.Count;

        public bool HasLastAssessmentData => _lastUsedAssessment != null;

        /// <summary>
        /// These read a value from the top snapshot's MyCode by key and give an empty string when
        /// the stack is empty or the key is absent.
        /// </summary>
        public static string LastCode => Instance.GetMyCodeValue("code");

        public static string LastVoid => Instance.GetMyCodeValue("vOID");

        public static string LastDescription => Instance.GetMyCodeValue("description");

        public static string LastPageName => Instance.GetLastPageName();

        /// <summary>
        /// Reads the top snapshot's page by popping it and pushing it back; when the stack is empty
        /// the default argument is returned unchanged.
        /// </summary>
        string GetLastPageName(string name = "")
        {
            if (HasAssessmentData)
            {
                var data = GetData();
                name = data.Page;
                // Pushing back through SaveData also fills a null MethodPrams on the snapshot with
                // the pending parameters, if any are pending.
                SaveData(data); 
            }
            return name;
        }

        /// <summary>
        /// Returns null when the key has no lookup entry or the entry has no page child; controlKey
        /// must be the combined key and code built in PoplateKeyPageList.
        /// </summary>
        public string GetNewFormPage(string controlKey)
        {
            string page = null;

            // HasPageKey also builds the lookup on first use, so _keyToPage is not null on the
            // next line.
            if (HasPageKey(controlKey))
            {
                var prams = _keyToPage[controlKey];
                if(prams.ContainsKey("page"))
                    page = prams["page"];
            }

            return page;
        }

        public string QuestionCodeClicked = "";


        public void SaveMethodPrams(string method, Dictionary<string, string> prams, FormFactory.VC_FormFactory Form = null, Dictionary<string, string> Details = null)
        {
            this._lastUsedAssessmentMethod = new AssessmentMethodPrams
            {
                Method = method,
                Prams = prams,
                Form = Form,
                Details = Details
            };
        }

        /// <summary>
        /// True until SaveMethodPrams is called, and true again once the detailed SaveData overload
        /// consumes the pending parameters or Completed or Clear resets them.
        /// </summary>
        public bool IsNewAssessment()
        {
            return _lastUsedAssessmentMethod == null;
        }

        /// <summary>
        /// Returns false when GetLastData has not popped a snapshot since the last Completed or
        /// Clear; otherwise pushes that same object again.
        /// </summary>
        public bool ReAddLastData()
        {
            var success = false;
            if (_lastUsedAssessment != null)
            {
                success = true;
                SaveData(_lastUsedAssessment);
            }
            return success;
        }

        public void Completed()
        {
            _lastUsedAssessment = null;
            _lastUsedAssessmentMethod = null;
        }

        //keys for the key to page lookup

        public bool HasPageKey(string dataType)
        {
            if (_keyToPage == null)
                _keyToPage = PoplateKeyPageList();
            return _keyToPage.ContainsKey(dataType);
        }

        private Dictionary<string, Dictionary<string, string>> _keyToPage;
        /// <summary>
        /// Keys each entry by its key text followed by its code text, so key q with code 12 gives
        /// q12; entries without a key child are skipped, and the first entry for a repeated
        /// combined key wins. An empty or missing XML string gives an empty lookup.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> PoplateKeyPageList()
        {
            Dictionary<string, Dictionary<string, string>> keyToPage = new Dictionary<string, Dictionary<string, string>>();
            var xml = DatabaseHelper.Instance.getHTMLData(ASSESSMENT_KEY_MATCH);
            if (!String.IsNullOrEmpty(xml))
            {
                //go thru all the keys and add them to the list
                foreach (var entry in GetKeyMatch(xml).Values)
                {
                    if (entry.ContainsKey("key"))
                    {
                        string key = entry["key"];
                        key += entry.ContainsKey("code") ? entry["code"] : "";

                        //add if it does not already exsist
                        if (!keyToPage.ContainsKey(key))
                            keyToPage.Add(key, entry);
                    }
                }
            }
            return keyToPage;
        }

        /// <summary>
        /// Turns each data element under the root into a dictionary of child name to text, numbered
        /// 0, 1, 2 in document order; a repeated child name keeps its first value. Any exception
        /// keeps the entries added before it and is not rethrown.
        /// </summary>
        private Dictionary<int, Dictionary<string, string>> GetKeyMatch(string xml)
        { 
        Dictionary<int, Dictionary<string, string>> Data = new Dictionary<int, Dictionary<string, string>>();

        try
        {        
            //<data><page><key><code><assessment>
            List<IEnumerable<XElement>> assessment = XDocument.Parse(xml).Root.Descendants("data").Select(r => r.Elements()).ToList();

            Dictionary<string, string> item = new Dictionary<string, string>();
            //<data><page><key><code><assessment>
            foreach (IEnumerable<XElement> node in assessment)
            {
                item = new Dictionary<string, string>();

                foreach (XElement child in node)
                {
                    string nm = child.Name.ToString();
                    // Strips a namespace prefix: in {urn:x}page the last brace is at 6, so the 4
                    // characters from 7 give page; without a brace LastIndexOf returns -1 and the
                    // whole name is kept.
                    nm = nm.Substring(nm.LastIndexOf('}') + 1, (nm.Length) - (nm.LastIndexOf('}') + 1));
                    if (!item.ContainsKey(nm))
                    {
                        item.Add(nm, child.Value);
                    }
                }

                Data.Add(Data.Count, item);
            }
        }
        catch (Exception)
        {
        }

            return Data;
            }

        /// <summary>
        /// Pushes only when method parameters are pending and then clears them, so SaveMethodPrams
        /// must be called before each use of this overload.
        /// </summary>
        public void SaveData(int sectionIndex,string Page, string code, Dictionary<string, AssessmentSection> AssessmentData, Dictionary<string, string> myCode, int dropDownCount)
        {
            if (this._lastUsedAssessmentMethod != null)
            {
                SaveData(new AssessmentData
                {
                    ScetionIndex = sectionIndex,
                    Page = Page,
                    ControlerCode = code,
                    Data = AssessmentData,
                    MyCode = myCode,
                    MethodPrams = _lastUsedAssessmentMethod,
                    LastControlDropDownNumber = dropDownCount
                });

                _lastUsedAssessmentMethod = null;
            }
            else
            {
                new InvalidOperationException("Last Used Assessment Method is null");
            }
        }

        /// <summary>
        /// Fills a missing MethodPrams from the pending parameters without clearing them; when
        /// nothing is pending the snapshot is still pushed with null MethodPrams.
        /// </summary>
        public void SaveData(AssessmentData data)
        {
            if (data.MethodPrams == null)
            {
                if (_lastUsedAssessmentMethod == null)
                {
                    new InvalidOperationException("Last Used Assessment Method is null");
                }
                else
                {
                    data.MethodPrams = data.MethodPrams == null ? this._lastUsedAssessmentMethod : data.MethodPrams;
                }
            }

            _assessmentStack.Push(data);
        }

        /// <summary>
        /// Stack.Pop throws InvalidOperationException on an empty stack, so callers check
        /// HasAssessmentData first.
        /// </summary>
        public AssessmentData GetLastData()
        {
            _lastUsedAssessment = GetData();
            return _lastUsedAssessment;
        }

        private AssessmentData GetData()
        {
            return _assessmentStack.Pop();
        }

        public void SaveMethodPrams(AssessmentMethodPrams data)
        {
            _lastUsedAssessmentMethod = data;
        }

        /// <summary>
        /// Prefers the top snapshot's parameters, read by popping and pushing back, and falls back
        /// to the pending ones only when the stack is empty.
        /// </summary>
        public AssessmentMethodPrams GetLastMethodPrams()
        {
            AssessmentMethodPrams prams = null;
            if (HasAssessmentData)
            {
                AssessmentData data = GetData();
                prams = data.MethodPrams;
                SaveData(data);
            }
            else if (_lastUsedAssessmentMethod != null)
            {
                prams = _lastUsedAssessmentMethod;
            }

            return prams;
        }

        public string GetAssessmentPage()
        {

            // An empty string stands for no current page.
            if (_assessmentStack.Count < 1)
                return "";

            var D = GetData();
            string page = D.Page;
            SaveData(D);    //save it again, look but not pop, I might use it again

            return page; 
        }

        /// <summary>
        /// Also drops the lookup, so the next HasPageKey reloads it from the database.
        /// </summary>
        public void Clear()
        {
            this._keyToPage = null;
            this._assessmentStack = new Stack<AssessmentData>();
            this._lastUsedAssessment = null;
            this._lastUsedAssessmentMethod = null;
            this.QuestionCodeClicked = "";
        }

        private string GetMyCodeValue(string node)
        {
            string code = "";
            if (HasAssessmentData)
            {
                AssessmentData data = GetData();

                if (data.MyCode.ContainsKey(node))
                {
                    code = data.MyCode[node];
                }

                SaveData(data);
            }
            return code;
        }
    }
}
