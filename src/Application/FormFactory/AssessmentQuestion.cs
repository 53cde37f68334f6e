/*
 * Models one assessment question built from parsed form data: its raw attributes, the control
 * views created for it, and the rules that decide whether it is shown.
 * setupDependencyTypeFromRawData stores the attribute map and picks the dependency kind. Setting
 * ChildQuestionNodes then extracts the parent question, the expected answer and any boolean
 * expressions. matchAnswerDependency combines these with the form's current answers to decide
 * visibility. Value reads and writes the control's state as text keyed by ControlType, and
 * FullValue gives a readable form of it. Score passes the answer items to AssessmentQuestionScore.
 * Getters read RawData and the ToDisplay setter reads the dependency dictionaries, so both setup
 * calls need to come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;


using LandeTec.Ui.Controls;
using LandeTec.Utilities;

using Xamarin.Forms;
using XLabs;

namespace LandeTec.Application.FormFactory
{
    /// <summary>
    /// Holds one question's attribute map, its control views and its dependency data; most getters
    /// read RawData without a null check, so it must be assigned before they are used.
    /// </summary>
    public class AssessmentQuestion
    {

        /// <summary>
        /// Dependency kinds kept in DependencyType. A raw '3' is not read directly: it falls to the
        /// default case and becomes DEPENDENCY_NONE. DEPENDENCY_MULTI_COMPLEX is chosen only from a
        /// '2' combined with bSingleExpression "false".
        /// </summary>
        public const char DEPENDENCY_NONE = '0';
        public const char DEPENDENCY_SINGLE = '1';
        public const char DEPENDENCY_MULTI = '2';
        public const char DEPENDENCY_MULTI_COMPLEX = '3';

        public bool isSubSections = false;
        /// <summary>
        /// When false, CheckedUpdated unchecks every other item as soon as one item becomes
        /// checked.
        /// </summary>
        public bool isMultiSelect = false;
        /// <summary>
        /// Maps a picker item's display text to the text that Value's getter emits; selected text
        /// that is not a key here gives an empty Value.
        /// </summary>
        public Dictionary<string, string> PickerData = null;
        public bool Mandatory = false;
        public string Tag;
        /// <summary>
        /// Chooses the branch in Value and FullValue after lower-casing. Value also accepts
        /// spelled-out forms such as "check box", and an unknown type gives an empty Value and
        /// leaves the setter doing nothing.
        /// </summary>
        public string ControlType = "";

        /// <summary>
        /// Attribute map of the question definition, assigned by setupDependencyTypeFromRawData and
        /// read by the title, code, score and help getters.
        /// </summary>
        public Dictionary<string, string> RawData;

        /// <summary>
        /// Read by matchAnswerDependency to choose between single-answer matching and the two
        /// expression folds; DEPENDENCY_NONE shows the question unconditionally.
        /// </summary>
        public char DependencyType = DEPENDENCY_NONE;

        public Xamarin.Forms.StackLayout toDisplay = null;

        // Help Text Related
        public VC_Label lb_UserHelpText = null;
        public string UserHelpURL = string.Empty;
        public StackLayout UserURLWebView = null;

        /// <summary>
        /// Optional pickers for date and time questions; Value and FullValue leave out the date or
        /// time part when the matching view is null.
        /// </summary>
        internal bool IsDateTime = false;
        internal DatePicker DateView = null;
        internal TimePicker TimeView = null;

        /// <summary>
        /// Its concrete type must match ControlType, because Value and FullValue cast it directly
        /// and a mismatched cast throws.
        /// </summary>
        public View ControlView = null;

        /// <summary>
        /// Assigning the layout hides it at once when the question has any kind of dependency, so a
        /// dependent question starts out invisible.
        /// </summary>
        public StackLayout ToDisplay
        {
            get
            {
                return toDisplay;
            }
            set
            {
                toDisplay = value;
                // Both Has properties read .Count on the dependency dictionaries, so
                // ChildQuestionNodes must have assigned them before this setter runs.
                if (HasMyDependentAnswer || HasMyDependentQuestion)
                {
                    toDisplay.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Answer items with their built views; CTable handling, single selection and scoring cast
        /// each item's view to VC_CheckBox, or VC_Picker when scoring.
        /// </summary>
        public List<AssessmentItem> AssessmentItems = null;
        Dictionary<string, int> _score = new Dictionary<string, int>();

        /// <summary>
        /// Fallback returned by QuestionCode when RawData has no "code" entry.
        /// </summary>
        public string Code;

        /// <summary>
        /// Stores the map, then derives DependencyType from the first character of hasDependency.
        /// For example, "2" with bSingleExpression "False" gives DEPENDENCY_MULTI_COMPLEX, and "2"
        /// without bSingleExpression gives DEPENDENCY_MULTI. An empty or unrecognised value gives
        /// DEPENDENCY_NONE. A missing hasDependency key leaves DependencyType at its current value.
        /// </summary>
        public void setupDependencyTypeFromRawData(Dictionary<string, string> cRawdata)
        {
            RawData = cRawdata;
            if (RawData.ContainsKey("hasDependency"))
            {
                var depencyType = RawData["hasDependency"];
                if (depencyType == "")
                {
                    this.DependencyType = AssessmentQuestion.DEPENDENCY_NONE;

                }
                else
                {
                    switch (depencyType[0])
                    {
                        case '0':
                            this.DependencyType = AssessmentQuestion.DEPENDENCY_NONE;
                            break;
                        case '1':
                            this.DependencyType = AssessmentQuestion.DEPENDENCY_SINGLE;
                            break;
                        case '2':
                            if (RawData.ContainsKey("bSingleExpression"))
                            {
                                // The text is lower-cased before comparing with "false", so only
                                // that word selects the non-short-circuit fold; any other text
                                // keeps DEPENDENCY_MULTI.
                                if (GarnelorXamarinApplication.strEq(RawData["bSingleExpression"].ToLower(),
                                    "false", true))
                                {
                                    this.DependencyType = AssessmentQuestion.DEPENDENCY_MULTI_COMPLEX;
                                }
                                else
                                {
                                    this.DependencyType = AssessmentQuestion.DEPENDENCY_MULTI;
                                }
                            }
                            else
                            {
                                this.DependencyType = AssessmentQuestion.DEPENDENCY_MULTI;
                            }

                            break;
                        default:
                            this.DependencyType = AssessmentQuestion.DEPENDENCY_NONE;
                            break;
                    }

                }
            }

        }

        /// <summary>
        /// A new score object is built on every read; it holds the AssessmentItems list and reads
        /// the item views only when its own methods run.
        /// </summary>
        public AssessmentQuestionScore Score
        {
            get
            {
                return new AssessmentQuestionScore(ScoreCalculatedBy, AssessmentItems);
            }
        }

        /// <summary>
        /// Included unless includeInScore equals "false" ignoring case; values such as "no" or "0"
        /// still count as included.
        /// </summary>
        public bool IncludeInScore
        {
            get
            {
                bool ret = true;
                if (RawData.ContainsKey("includeInScore"))
                {
                    if (string.Compare(RawData["includeInScore"], "false", true) == 0)
                    {
                        ret = false;
                    }
                }

                return ret;
            }
        }

        public string QuestionTitle
        {
             get
            {
                if (!RawData.ContainsKey("description"))
                {
                    return "Description Missing";
                }
                else
                {
                    return RawData["description"];
                }
            }
        }
        /// <summary>
        /// RawData's "code" takes precedence over the Code field.
        /// </summary>
        public string QuestionCode
        {
            get
            {
                if (!RawData.ContainsKey("code"))
                {
                    return Code;
                }
                else
                {
                    return RawData["code"];
                }
            }
        }
        /// <summary>
        /// Handed to AssessmentQuestionScore, where "Not Defined" or any unknown text selects the
        /// Skip mode.
        /// </summary>
        public string ScoreCalculatedBy
        {
            get
            {
                if (!RawData.ContainsKey("scoreCalculatedBy"))
                {
                    return "Not Defined";
                }
                else
                {
                    return RawData["scoreCalculatedBy"];
                }
            }
        }


        public string UserHelpText
        {
            get
            {
                if (!RawData.ContainsKey("userHelpText"))
                {
                    return "";
                }
                else
                {
                    return RawData["userHelpText"];
                }
            }

        }
        
        /// <summary>
        /// Attributes of the expected answer, taken from the myDependentAnswer node. Its
        /// vAnswerString is compared with the parent's value under DEPENDENCY_SINGLE.
        /// </summary>
        public Dictionary<string, string> MyDependentAnswer { get; protected set; }
        /// <summary>
        /// True when an expected-answer entry or at least one parsed expression exists; an empty
        /// dictionary with expressions still counts.
        /// </summary>
        public bool HasMyDependentAnswer
        {
            get
            {
                return (MyDependentAnswer.Count > 0 || allVCExpressions.Count > 0);
            }
        }

        /// <summary>
        /// Attributes of the parent question. Its vOID is the key passed to the form's GetValue,
        /// and its controlType switches on CTable matching.
        /// </summary>
        public Dictionary<string, string> MyDependentQuestion { get; protected set; }
        /// <summary>
        /// Child nodes found under myDependentAnswer/allAssessmentItemByCode. Their description
        /// fields are matched by MyDependentQuestionCTable, and the list is handed to each
        /// VCExpression.
        /// </summary>
        public List<QuestionNodes> AllAssessmentItemByCode { get; protected set; }

        public bool HasAssessmentItemByCode
        {
            get
            {
                return (AllAssessmentItemByCode.Count > 0);
            }
        }
            
        /// <summary>
        /// Same test as HasMyDependentAnswer but on the parent-question dictionary; ToDisplay hides
        /// the layout if either is true.
        /// </summary>
        public bool HasMyDependentQuestion
        {
            get
            {
                return (MyDependentQuestion.Count > 0 || allVCExpressions.Count > 0);
            }
        }

        public List<QuestionNodes> childQuestionNodes = null;
        /// <summary>
        /// Setting the parsed children fills the dependency members. A myDependentAnswer node gives
        /// MyDependentAnswer and AllAssessmentItemByCode. A myParentDependentQuestion node gives
        /// MyDependentQuestion. Each entry under allExpressions becomes a VCExpression. Nodes are
        /// handled in list order, so an expression gets the AllAssessmentItemByCode value current
        /// when it is built. Expressions are appended to allVCExpressions without clearing it
        /// first.
        /// </summary>
        public List<QuestionNodes> ChildQuestionNodes
        {
            get
            {
                return childQuestionNodes;
            }
            set
            {
                childQuestionNodes = value;
                foreach (QuestionNodes qd in childQuestionNodes)
                {
                    // check MyDependentAnswer
                    if (GarnelorXamarinApplication.strEq("myDependentAnswer", qd.nodName, true))
                    {
                        MyDependentAnswer = qd.node;
                        foreach (QuestionNodes cl in qd.childNode)
                        {
                            if (GarnelorXamarinApplication.strEq("allAssessmentItemByCode", cl.nodName, true))
                            {
                                AllAssessmentItemByCode = cl.childNode;
                            }
                        }
                    }
                    // check MyParentDependentQuestion
                    else if (GarnelorXamarinApplication.strEq("myParentDependentQuestion", qd.nodName, true))
                    {
                        MyDependentQuestion = qd.node;
                    }
                    // check All VC_Expressions
                    else if (GarnelorXamarinApplication.strEq("allExpressions", qd.nodName, true))
                    {
                        // Each entry needs a myQuestion and a myAnswer child plus a bOperator
                        // attribute on the entry itself; entries lacking any of these produce no
                        // expression.
                        foreach (QuestionNodes qdd in qd.childNode)
                        {
                            Dictionary<string, string> tmpmyQuestion = null;
                            Dictionary<string, string> tmpmyAnswer = null;
                            foreach (QuestionNodes qddc in qdd.childNode)
                            {
                                if (GarnelorXamarinApplication.strEq("myAnswer", qddc.nodName, true))
                                {
                                    tmpmyAnswer = qddc.node;
                                }
                                else if (GarnelorXamarinApplication.strEq("myQuestion", qddc.nodName, true))
                                {
                                    tmpmyQuestion = qddc.node;
                                }
                                // Checked after every child, so the expression is built as soon as
                                // both halves have been seen and the remaining children are
                                // skipped. If bOperator is missing, the entry is dropped at that
                                // same point.
                                if (tmpmyQuestion != null && tmpmyAnswer != null)
                                {
                                    if (!qdd.node.ContainsKey("bOperator"))
                                    {
                                        break;
                                    }

                                    VCExpression vce = new VCExpression(qdd.node["bOperator"], tmpmyQuestion, tmpmyAnswer, AllAssessmentItemByCode);
                                    allVCExpressions.Add(vce);
                                    break;
                                }

                            }

                        }

                    }
                }
            }
        }
        /// <summary>
        /// Returns whether the question should be shown given the answers currently held by oForm.
        /// DEPENDENCY_NONE, and any other value, returns true.
        /// </summary>
        public bool matchAnswerDependency(VC_FormFactory oForm)
        {
            bool shouldDisplayControlIfTrue = true;

            // An expected answer must equal the parent's value exactly, case-sensitively. Without
            // vAnswerString, the question shows only when the parent value is empty or "false". If
            // the parent has no vOID, the result stays true.
            if (DependencyType == DEPENDENCY_SINGLE)
            {
                string compareValue = "";
                string answerString = "";
                bool hasAnswerString = false;
                if (MyDependentAnswer != null)
                {
                    hasAnswerString = MyDependentAnswer.ContainsKey("vAnswerString");
                    answerString = hasAnswerString ? MyDependentAnswer["vAnswerString"] : "";
                }
                // The final comparison uses the parent question's value.
                if (MyDependentQuestion != null && MyDependentQuestion.ContainsKey("vOID"))
                {
                    compareValue = oForm.GetValue(MyDependentQuestion["vOID"]);
                    if (hasAnswerString)
                    {
                        // THis is need (shouldDisplayControlIfTrue) for the CTable (QuestionType) to work with dependency
                        shouldDisplayControlIfTrue = (string.Compare(answerString, compareValue, false) == 0);
                        if (!shouldDisplayControlIfTrue && MyDependentQuestion.ContainsKey("controlType"))
                        {
                            // CheckBox Table
                            if (string.Compare(MyDependentQuestion["controlType"], "CTable", true) == 0)
                            {
                                // Exact equality failed, so for a checkbox-table parent the piped
                                // list of selected entries is matched item by item instead.
                                shouldDisplayControlIfTrue = MyDependentQuestionCTable(answerString, compareValue);

                            }
                        }
                    }
                    else
                    {
                        shouldDisplayControlIfTrue = GarnelorXamarinApplication.strEq("false", compareValue, true) || compareValue.Length < 1;
                    }

                }
            }
            else if (DependencyType == AssessmentQuestion.DEPENDENCY_MULTI)
            {
                // Folds the expressions left to right, each with its own operator. An 'O' step
                // stops at the first true and an 'A' step at the first false. Example: O(false),
                // O(true), A(false) stops after the second step and gives true. Operators other
                // than 'O' and 'A' are skipped, and an empty list gives false.
                bool evalResult = false;
                bool bFirst = true;
                foreach (VCExpression vcE in allVCExpressions)
                {
                    if (vcE.cOperater == 'O')
                    {
                        if (bFirst)
                        {
                            evalResult = vcE.evaluateExpression(oForm);
                            bFirst = false;
                        }
                        else
                        {
                            evalResult = (vcE.evaluateExpression(oForm) || evalResult);
                        }
                        // Common OR mode
                        if (evalResult == true)
                        {
                            break;
                        }
                    }
                    else if (vcE.cOperater == 'A')
                    {
                        if (bFirst)
                        {
                            evalResult = vcE.evaluateExpression(oForm);
                            bFirst = false;
                        }
                        else
                        {
                            evalResult = (vcE.evaluateExpression(oForm) && evalResult);

                        }
                        // Common AND mode
                        if (evalResult == false)
                        {
                            break;
                        }

                    }

                }
                shouldDisplayControlIfTrue = evalResult;
            }
            else if (DependencyType == AssessmentQuestion.DEPENDENCY_MULTI_COMPLEX)
            {
                // Same fold without early exit, so every expression is evaluated and later ones
                // can override earlier ones. For example, O(true), A(false) gives false here,
                // while the short-circuit mode above stops at true.
                bool evalResult = false;
                bool bFirst = true;
                foreach (VCExpression vcE in allVCExpressions)
                {
                    if (vcE.cOperater == 'O')
                    {
                        if (bFirst)
                        {
                            evalResult = vcE.evaluateExpression(oForm);
                            bFirst = false;
                        }
                        else
                        {
                            evalResult = (vcE.evaluateExpression(oForm) || evalResult);
                        }

                    }
                    else if (vcE.cOperater == 'A')
                    {
                        if (bFirst)
                        {
                            evalResult = vcE.evaluateExpression(oForm);
                            bFirst = false;
                        }
                        else
                        {
                            evalResult = (vcE.evaluateExpression(oForm) && evalResult);

                        }
                    }

                }
                shouldDisplayControlIfTrue = evalResult;

            }
            return shouldDisplayControlIfTrue;
        }
        /// <summary>
        /// Splits the parent's value on '|' and returns true when any part equals,
        /// case-sensitively, the description of any node in AllAssessmentItemByCode. Example:
        /// "Red|Blue" matches if some node's description is "Blue"; a null value gives false.
        /// </summary>
        private bool MyDependentQuestionCTable(string answerString, string value, bool isAndOperation = false)
            
        {
            if (value == null)
            { 
                return false;
            }
            bool ret = false;
            string[] values = value.Split('|');
            foreach (string s in values)
            {
                foreach (QuestionNodes ns in AllAssessmentItemByCode)
                {
                    if (ns.node.ContainsKey("description"))
                    {
                        ret = (string.Compare(s, ns.node["description"]) == 0) ? true : ret;

                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Filled only by the ChildQuestionNodes setter; a non-empty list makes both Has properties
        /// true.
        /// </summary>
        List<VCExpression> allVCExpressions = new List<VCExpression>();


        /// <summary>
        /// Keeps the first score seen for each code. Score text that does not parse is stored as 0,
        /// and later calls for the same code are ignored.
        /// </summary>
        public void AddScore(string code, string score)
        {
            int scoreValue = 0;
            Int32.TryParse(score, out scoreValue);
            if (!_score.ContainsKey(code))
            {
                _score.Add(code, scoreValue);
            }
        }

        public Int32 GetScore()
        {
            return 0;
        }

        /// <summary>
        /// Handler for item checkbox changes. Senders whose exact type is not VC_CheckBox,
        /// subclasses included, are ignored. In single-select mode, when a box becomes checked,
        /// every item whose DefaultText differs is unchecked. Items sharing the same text therefore
        /// stay checked together. Every item view must be a VC_CheckBox or the cast throws.
        /// </summary>
        internal void CheckedUpdated(object sender, EventArgs<bool> e)
        {
            if (sender.GetType() != typeof(VC_CheckBox))
            {
                return;
            }
            string thisVoID = ((VC_CheckBox)sender).DefaultText;

            if (!this.isMultiSelect && e.Value == true)
            {
                foreach (AssessmentItem ai in AssessmentItems)
                {
                    VC_CheckBox aiC = (VC_CheckBox)ai.view;
                    if (string.Compare(thisVoID, aiC.DefaultText) != 0)
                    {
                        aiC.Checked = false;
                    }
                }
            }
        }
        /////     UserHelpText Related

        internal void ShowHideHelpText(View arg1, Object arg2)
        {
            // Toggles the help label; lb_UserHelpText must exist before this handler fires.
            lb_UserHelpText.IsVisible = !lb_UserHelpText.IsVisible;
        }


        /// <summary>
        /// Readable counterpart of Value. The picker gives its display text rather than
        /// PickerData's mapped value, and a checkbox gives Yes/No. CTable joins the descriptions of
        /// checked items with '|'. Dates are reformatted as day/month/year, and the remaining types
        /// fall through to Value with tags stripped.
        /// </summary>
        public string FullValue
        {
            get
            {
                string value = "";
                switch (ControlType.ToLower())
                {
                    case "ccombobox":
                        VC_Picker cb = (VC_Picker)ControlView;
                        int i = cb.SelectedIndex;
                        if (i > -1)
                        {
                            value = cb.Items[i];
                        }

                        break;
                    case "ccheckbox":

                        value = (((VC_CheckBox)ControlView).Checked) ? "Yes" : "No";

                        break;
                    case "ctable":   // a Table for check box only so far
                        string tempValues = "";
                        foreach (AssessmentItem thisAItem in this.AssessmentItems)
                        {
                            int thisIndex = 1;
                            if (((VC_CheckBox)thisAItem.view).Checked)
                            {
                                if (thisAItem.data.ContainsKey("description"))
                                {
                                    tempValues += thisAItem.data["description"] + "|";
                                }
                                else
                                {
                                    tempValues += (thisAItem.data.ContainsKey("code")) ? thisAItem.data["code"] + "|" : thisIndex + "|";
                                    thisIndex++;
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(tempValues))
                        {

                            // Drops the trailing '|' left by the loop, e.g. "A|B|" becomes "A|B".
                            value = tempValues.Substring(0, tempValues.Length - 1);

                        }
                        break;

                    case "option buttons":
                    case "coptionbutton":
                        value = (Value.Length > 0) ? Value : "";
                        break;
                    // Parses Value's unpadded year-month-day text and pads day and month to two
                    // digits, e.g. parts 3 and 7 become "07/03/...". A time part such as "9:5:0"
                    // becomes "09:05", and seconds are dropped. Nothing is produced when DateView
                    // is null.
                    case "cdatebox":
                        value = "";
                        if (DateView != null)
                        {
                            value = Value;
                            value = value.Replace("<value>", "");
                            value = value.Replace("</value>", "");
                            string[] thissplitedValue = value.Split(' ');
                            string[] datePart = thissplitedValue[0].Split('-');
                            datePart[2] = ((datePart[2].Trim().Length < 2) ? "0" + datePart[2] : datePart[2]);
                            datePart[1] = ((datePart[1].Trim().Length < 2) ? "0" + datePart[1] : datePart[1]);
                            value = datePart[2] + "/" + datePart[1] + "/" + datePart[0];
                            if (thissplitedValue.Length > 1)
                            {
                                // time below
                                if (thissplitedValue[1].Contains(":"))
                                {
                                    string[] timeSeg = thissplitedValue[1].Split(':');
                                    timeSeg[0] = ((timeSeg[0].Trim().Length < 2) ? "0" + timeSeg[0] : timeSeg[0]);
                                    timeSeg[1] = ((timeSeg[1].Trim().Length < 2) ? "0" + timeSeg[1] : timeSeg[1]);
                                    value += " " + timeSeg[0] + ":" + timeSeg[1];

                                }
                            }
                        }
                        break;
                    default:
                        value = Value;
                        break;
                }
                // Removes the tags for branches that copied Value directly; the other branches
                // already hold untagged text.
                value = value.Replace("<value>", "");
                value = value.Replace("</value>", "");

            return value;
            }
        }

        /// <summary>
        /// Serialises the control state as text wrapped in &lt;value&gt;…&lt;/value&gt;, or as an
        /// empty string when nothing is selected. A check box gives true/false, and a picker gives
        /// the PickerData value of the selected text. Text boxes give HTML-encoded text without
        /// emoji, and option buttons give the selected item's Value. The setter expects the same
        /// content without the tags.
        /// </summary>
        public string Value
        {
            get
            {
                string value = "";
                switch (ControlType.ToLower())
                {
                    case "check box":
                    case "ccheckbox":


                        if (((VC_CheckBox)ControlView).Checked)
                        {
                            value += "<value>true</value>";
                        }
                        else
                        {
                            value += "<value>false</value>";
                        }

                        break;
                    case "combo box":
                    case "ccombobox":
                        VC_Picker cb = (VC_Picker)ControlView;
                        int i = cb.SelectedIndex;
                        if (i > -1)
                        {
                            string sValue = cb.Items[i];

                            if (PickerData.ContainsKey(sValue))
                            {
                                value = "<value>" + PickerData[sValue] + "</value>";
                            }
                        }

                        break;
                    case "time box":
                    case "ctimebox":
                        if (TimeView != null)
                        {
                            // Fields are unpadded and begin with a space, e.g. 9 h 5 min gives
                            // "<value> 9:5:0</value>". The setter splits on ' ' and reads the
                            // second part, which matches this form. With no TimeView the result is
                            // "<value></value>".
                            value += " " + TimeView.Time.Hours + ":" + TimeView.Time.Minutes + ":" + TimeView.Time.Seconds;
                        }
                        value = "<value>" + value + "</value>";
                        break;
                    case "date box":
                    case "cdatebox":
                        if (DateView != null)
                        {
                            // Unpadded year-month-day, e.g. month 3 and day 7 give "-3-7" as the
                            // tail; FullValue and the setter both parse this order.
                            value = "" + DateView.Date.Year + "-" + DateView.Date.Month + "-" + DateView.Date.Day + "";
                        }
                        if (TimeView != null)
                        {
                            value += " " + TimeView.Time.Hours + ":" + TimeView.Time.Minutes + ":" + TimeView.Time.Seconds;
                        }
                        value = "<value>" + value + "</value>";

                        break;
                    case "text box":
                    case "ctextbox":

                        string tempValue = "";
                        // Exact type checks: other view types produce an empty but still tagged
                        // value.
                        if (ControlView.GetType() == typeof(VC_Entry))
                        {
                            tempValue = ((VC_Entry)ControlView).Text.RemoveEmoji();
                        }
                        else if (ControlView.GetType() == typeof(VC_Editor))
                        {
                            tempValue = ((VC_Editor)ControlView).Text.RemoveEmoji();
                        }

                        value = "<value>" + System.Net.WebUtility.HtmlEncode(tempValue) + "</value>";
                        break;

                    case "option buttons":
                    case "coptionbutton":
                        VC_RadioStackLayout rb = (VC_RadioStackLayout)ControlView;

                        if (rb.SelectedIndex > -1)
                        {
                            value = "<value>" + rb.Items[rb.SelectedIndex].Value + "</value>";
                        }
                        break;
                    case "ctable":   // a Table for check box only so far
                        // valueIndex advances for every item, checked or not, so an item without a
                        // code is written as its 1-based position. For example, checking the first
                        // and third code-less items gives "1|3". No checked items gives an empty
                        // string with no tags.
                        int valueIndex = 1;
                        string tempValues = "";
                        foreach (AssessmentItem thisAItem in this.AssessmentItems)
                        {
                            if (((VC_CheckBox)thisAItem.view).Checked)
                            {
                                tempValues += (thisAItem.data.ContainsKey("code")) ? thisAItem.data["code"] + "|" : valueIndex + "|";
                            }
                            valueIndex++;
                        }
                        if (tempValues.Length > 0)
                        {
                            tempValues = tempValues.Substring(0, tempValues.Length - 1);

                            value += "<value>" + System.Net.WebUtility.HtmlEncode(tempValues) + "</value>";

                        }

                        break;

                    default:
                        break;

                }

                return value;
            }
            set
            {
                switch (ControlType.ToLower())
                {
                    case "combo box":
                    case "ccombobox":
                        VC_Picker cb = (VC_Picker)ControlView;
                        int ix = -1;
                        int i = 0;
                        // Selects the position of the DataSet key equal to value,
                        // case-sensitively. When keys repeat, the last match wins. No match sets
                        // -1, which clears the selection. The position is counted in DataSet key
                        // order.
                        foreach (string cbItem in cb.DataSet.Keys)
                        {
                            if (string.Compare(cbItem, value) == 0)

                            {
                                ix = i;
                            }
                            i++;
                        }
                        cb.SelectedIndex = ix;

                        break;
                    case "check box":
                    case "ccheckbox":
                        VC_CheckBox chb = (VC_CheckBox)ControlView;

                        // Anything that does not match "true" unchecks the box, including empty
                        // text.
                        if (GarnelorXamarinApplication.strEq(value, "true", true))
                        {
                            chb.Checked = true;
                        }
                        else
                        {
                            chb.Checked = false;
                        }

                        break;

                    case "time box":
                    case "ctimebox":
                        // Expects "date time" text; the time part needs at least two ':'-separated
                        // fields, and missing seconds count as zero.
                        string[] tValues = value.Split(' ');
                        string[] tTimeValue = new string[0];
                        if (tValues.Length > 1)
                        {
                            tTimeValue = tValues[1].Split(':');
                        }
                        if (TimeView != null && tTimeValue.Length > 1)
                        {
                            // int.Parse throws on non-numeric fields, so the input must follow the
                            // getter's form.
                            TimeView.Time = new TimeSpan(int.Parse(tTimeValue[0]), int.Parse(tTimeValue[1]), tTimeValue.Length > 2 ? int.Parse(tTimeValue[2]) : 0);
                        }
                        break;
                    case "date box":
                    case "cdatebox":
                        // Accepts "y-m-d" or "y/m/d", year first in both, with an optional time
                        // after a space. Fewer than three date fields leave DateView unchanged.
                        string[] sValues = value.Split(' ');
                        string[] sDateValue = sValues[0].Split('-');
                        if (sValues[0] != null && sValues[0].Contains("/"))
                        {
                            sDateValue = sValues[0].Split('/');
                        }
                        string[] sTimeValue = new String[0];

                        if (sValues.Length > 1)
                        {
                            sTimeValue = sValues[1].Split(':');

                        }
                        if (DateView != null && sDateValue.Length > 2)
                        {
                            // int.Parse throws on non-numeric text, and DateTime throws on an
                            // out-of-range month or day.
                            DateView.Date = new DateTime(int.Parse(sDateValue[0].Trim()), int.Parse(sDateValue[1].Trim()), int.Parse(sDateValue[2].Trim()));
                        }

                        if (TimeView != null && sTimeValue.Length > 1)
                        {
                            TimeView.Time = new TimeSpan(int.Parse(sTimeValue[0]), int.Parse(sTimeValue[1]), sTimeValue.Length > 2 ? int.Parse(sTimeValue[2]) : 0);
                        }
                        break;

                    case "text box":
                    case "ctextbox":
                        // Only VC_Entry and VC_Editor views are written; the text is assigned
                        // exactly as passed in.
                        if (ControlView.GetType() == typeof(VC_Entry))
                        {
                            ((VC_Entry)ControlView).Text = value;
                        }
                        else if (ControlView.GetType() == typeof(VC_Editor))
                        {
                            ((VC_Editor)ControlView).Text = value;
                        }

                        break;
                    case "option buttons":
                    case "coptionbutton":
                        VC_RadioStackLayout rb = (VC_RadioStackLayout)ControlView;
                        // The running index starts at -1 so it matches each item's position.
                        int i0 = -1; 

                        foreach (Ui.Controls.RadioButton rbItem in rb.Items)
                        {
                            i0++;

                            // Every item whose Value matches is checked and enabled, not only the
                            // first.
                            if (GarnelorXamarinApplication.strEq(rbItem.Value, value, true))
                            {
                                rbItem.IsChecked = true;
                                rbItem.IsEnabled = true;
                                // The setter toggles, so an index already selected is left as it is.
                                if (rb.SelectedIndex != i0) rb.SelectedIndex = i0;
                            }
                        }
                        break;
                    case "ctable":   // a Table for check box only so far
                        // Splits on '|' into a set of trimmed entries. Each item whose code is in
                        // the set is then enabled and checked. Items not in the set are not
                        // unchecked, so ticks already present stay. Items without a code are not
                        // touched.
                        string[] values = value.Split('|');
                        Dictionary<string, string> uniqueList = new Dictionary<string, string>();
                        for (int ii = 0; ii < values.Length; ii++)
                        {
                            try
                            {
                                if (!uniqueList.ContainsKey(values[ii].Trim()))
                                {
                                    uniqueList.Add(values[ii].Trim(), values[ii].Trim());
                                }
                            }
                            catch (Exception ex)
                            {
                                GarneLorMods.Utilities.Log(ex.ToString());
                            }
                        }
                        foreach (AssessmentItem thisAItem in this.AssessmentItems)
                        {
                            if (thisAItem.data.ContainsKey("code"))
                            {
                                if (uniqueList.ContainsValue(thisAItem.data["code"]))
                                {
                                    VC_CheckBox thisChkBox = (VC_CheckBox)thisAItem.view;
                                    thisChkBox.IsEnabled = true;
                                    thisChkBox.Checked = true;
                                }
                            }
                            
                        }

                        break;

                    default:
                        break;

                }
            }
        }
    }
}
