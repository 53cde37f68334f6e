/*
 * Represents one assessment section: its raw attribute dictionary, its questions, its clickable
 * image hot spots and the rules that decide whether it is shown. Assigning RawData recomputes the
 * score calculation mode. setupDependencyTypeFromRawData and the ChildQuestionNodes setter turn
 * parsed nodes into a dependency type, dependent question and answer dictionaries, and a list of
 * VCExpression objects; matchAnswerDependency evaluates these against a VC_FormFactory. Taps go
 * through hotSpotHit, which either selects a top-level hot spot or opens a zoomed one (tracked in
 * _sectionCode) whose sub hot spots are then tested; MoveBack leaves the zoom, and both redraw
 * DisplayImage through UpdateDisplayImage. GetSectionScore and GetSectionCount aggregate scores,
 * and ReturnToAssessmentRepoplate copies answers and click state from another instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandeTec.Exceptions;
using LandeTec.Ui.Controls;
using LandeTec.Utilities;
using LandeTec.GarneLorMods;
using Xamarin.Forms;

namespace LandeTec.Application.FormFactory
{
    public class AssessmentSection
    {

        /// <summary>
        /// The four dependency kinds stored in DependencyType; setupDependencyTypeFromRawData picks
        /// one from the first character of the "hasDependency" attribute, and matchAnswerDependency
        /// branches on them.
        /// </summary>
        public const char DEPENDENCY_NONE = (char)48;
        public const char DEPENDENCY_SINGLE = (char)49;
        public const char DEPENDENCY_MULTI = (char)50;
        public const char DEPENDENCY_MULTI_COMPLEX = (char)51;

        /// <summary>
        /// Attribute dictionary of the section; the setter runs UpdateValues, so assigning null
        /// throws there and every scoring member assumes a non-null value.
        /// </summary>
        private Dictionary<string, string> _rawData = null;
        public   Dictionary<string, string> RawData
        {
            get { return _rawData; }
            set
            {
                _rawData = value;
                UpdateValues();
            }
        }

        public   Dictionary<string, AssessmentQuestion> AssessmentQuestions { get; set; }

        /// <summary>
        /// Enables tap handling in hotSpotHit; when false, taps only redraw the image.
        /// </summary>
        public  bool isHotStop = false;
        public StackLayout TestStack;
        public VC_Image DisplayImage;
        public string RawImag;
        /// <summary>
        /// Top-level hot spots keyed by code; each may hold its own SubAssessmentHotSpot dictionary
        /// used while that hot spot is zoomed.
        /// </summary>
        public Dictionary<string, AssessmentHotSpot> AssessmentHotStop { get; } = new Dictionary<string, AssessmentHotSpot>();
        public StackLayout OnClickview;
        private StackLayout _section;

        public string Tag;
        public VC_9pLabel DiscriptLabel;
        private int _sectionNumber;
        public string Code;

        /// <summary>
        /// Setting a new image keeps the previous one in _oldImage, so only one earlier image is
        /// retained.
        /// </summary>
        public ImageSource Image
        {
            get { return _currentImage; }
            set
            {
                _oldImage = _currentImage;
                _currentImage = value;
            }
        }

        private ImageSource _oldImage { get; set; }
        private ImageSource _currentImage { get; set; }

        public int SectionNumber
        {
            get { return _sectionNumber; }
            set { _sectionNumber = value; }
        }
        public char DependencyType;
        public ScoreCalculatedBy CalculatedBy { get; protected set; }

        /// <summary>
        /// False only when "hasScore" is present and equals "false" ignoring case; a missing key
        /// counts as included.
        /// </summary>
        public  bool IncludeInScore
        {
            get
            {
                var IncludeInScore = true;
                if (RawData.ContainsKey(FormConstants.HAS_SCORE))
                    if (string.Compare(RawData[FormConstants.HAS_SCORE], "false", true) == 0)//hasScore/>false
                        IncludeInScore = false;
                return IncludeInScore;
            }
        }
        public VC_Button BackButton;
        internal bool IsVisible;

        /// <summary>
        /// Returns a value indicating whether the current section is enabled.
        /// </summary>
        /// <returns>Returns true if enabled otherwise false.</returns>
        public bool IsEnabled => this.OnClickview.IsVisible;

        /// <summary>
        /// Removes from the top-level dictionary every entry whose key equals the Tag of some sub
        /// hot spot, so a view that also appears as a sub hot spot is not scored or drawn twice.
        /// Tags are gathered first because removing while enumerating AssessmentHotStop.Values
        /// would invalidate the enumerator.
        /// </summary>
        public void RemoveSubViewHotSpots()
        {
            List<string> hotSpotsToDelete = new List<string>();
            foreach (AssessmentHotSpot assessmentHotSpot in AssessmentHotStop.Values)
            {
                foreach (string key in assessmentHotSpot.SubAssessmentHotSpot.Keys)
                {
                    hotSpotsToDelete.Add(assessmentHotSpot.SubAssessmentHotSpot[key].Tag);
                }
            }
            foreach (string s in hotSpotsToDelete)
            {
                if (AssessmentHotStop.ContainsKey(s)) AssessmentHotStop.Remove(s);
            }

        }

        /// <summary>
        /// Leaves the zoomed view: hides BackButton, deselects every top-level hot spot, redraws
        /// the main image with all top-level rectangles and hides each hot spot's Todisplay.
        /// </summary>
        public void MoveBack()
        {
            BackButton.IsVisible = false;
            foreach (string key in this.AssessmentHotStop.Keys)
            {
                // Each hot spot is passed (-1, -1) to IsClicked before being deselected.
                AssessmentHotStop[key].IsClicked(-1, -1);
                AssessmentHotStop[key].IsSelected = false;
            }

            UpdateDisplayImage(RawImag, AssessmentHotStop);
            // Clearing the code makes the next hotSpotHit test top-level hot spots again; null and
            // "" are treated alike by IsNullOrEmpty.
            _sectionCode = "";

            foreach (string key in AssessmentHotStop.Keys)
            {
                AssessmentHotStop[key].Todisplay.IsVisible = false;

            }
        }

        /// <summary>
        /// Event-handler signature around MoveBack.
        /// </summary>
        private void rt(object s2, EventArgs e2)
        {
            MoveBack();
        }

        /// <summary>
        /// The getter returns the wrapping StackLayout built by the setter, not the view that was
        /// assigned, so callers must not compare it with the original value.
        /// </summary>
        public StackLayout Section
        {
            get { return _section; }
            set
            {
                var testHot = new StackLayout()
                                                {
                                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                              };

                testHot.Children.Add(value);

                    _section = testHot;
            }
        }

        /// <summary>
        /// Key of the currently zoomed hot spot; null or empty means no zoom is open.
        /// </summary>
        private String _sectionCode;

        /// <summary>
        /// Tap coordinates are truncated to int before testing. When no zoom is open, a hit on a
        /// zoom-type hot spot opens it, a hit on any other selects it, and misses deselect; if
        /// several zoom hot spots are hit, the last enumerated one wins.
        /// </summary>
        public void hotSpotHit(float xEvent, float yEvent)
        {
            if (isHotStop && IsVisible &&string.IsNullOrEmpty(_sectionCode))
            {
                foreach (var key in this.AssessmentHotStop.Keys)
                {
                    if (AssessmentHotStop[key].IsClicked((int)xEvent, (int)yEvent))
                    {
                        // Opening a zoom clears the hot spot's display area and shows BackButton;
                        // the same tap then falls into the zoom branch below and is tested against
                        // the sub hot spots.
                        if (AssessmentHotStop[key].IsAssessmentPicZoom)
                        {
                            AssessmentHotStop[key].Todisplay.Children.Clear();
                            BackButton.IsVisible = true;
                            _sectionCode = key;
                        }
                        else
                        {
                            AssessmentHotStop[key].IsSelected = true;
                        }
                    }
                    else
                    {
                        AssessmentHotStop[key].IsSelected = false;

                    }
                }
            }
            // Runs both for a zoom opened by this tap and for one opened earlier; it ends the
            // method so the main image is not redrawn over the zoomed one.
            if (!string.IsNullOrEmpty(_sectionCode))
            {
                bool reload = false;
                // A hit sub hot spot replaces the parent's display content with its own
                // SubTodisplay; with several hits, the last one's content stays shown.
                foreach (var key in AssessmentHotStop[_sectionCode].SubAssessmentHotSpot.Keys)
                {
                    AssessmentHotSpot subHotSpot = AssessmentHotStop[_sectionCode].SubAssessmentHotSpot[key];
                    if (subHotSpot.IsClicked((int)xEvent, (int)yEvent))
                    {
                        subHotSpot.IsSelected = reload = true;
                        AssessmentHotStop[_sectionCode].Todisplay.Children.Clear();
                        AssessmentHotStop[_sectionCode].Todisplay.Children.Add(subHotSpot.SubTodisplay);

                    }
                    else
                    {
                        subHotSpot.IsSelected = false;
                    }
                }
                // Redraws using the parent's sub image and the sub hot spot rectangles.
                UpdateDisplayImage(AssessmentHotStop[_sectionCode].RawSubImage, AssessmentHotStop[_sectionCode].SubAssessmentHotSpot);
                // The parent stays selected only if this tap hit at least one sub hot spot.
                AssessmentHotStop[_sectionCode].IsSelected = reload;
                return;
            }
            // Outside zoom, the main image is redrawn only when RawImag is set.
            if (!String.IsNullOrEmpty(RawImag))
                UpdateDisplayImage(RawImag, AssessmentHotStop);

        }


        /// <summary>
        /// Collects the rectangle of each given hot spot and draws them as squares on the image,
        /// sized twice VC_FormFactory.DefaultWidth in both dimensions, then stores the image's
        /// original height and width on DisplayImage. DisplayImage must be set, and getHeightWidth
        /// must return "Height" and "Width" keys or the lookups throw.
        /// </summary>
        public void UpdateDisplayImage(string image, Dictionary<string, AssessmentHotSpot> subAssessmentHotSpot)
        {
            var rects = new List<RectXY>();
            foreach (string key in subAssessmentHotSpot.Keys)
            {
                rects.Add(subAssessmentHotSpot[key].RectXY);
            }
            Dictionary<string, float> HW_dict = new Dictionary<string, float>();
            if (this.TestStack != null)
            {
                // The display height follows TestStack only when TestStack is set.
                this.DisplayImage.HeightRequest = this.TestStack.Height;
            }
            HW_dict = LandeTec.Droid.Ui.Utilities.ImageEdit.getHeightWidth(image);
            // Going through the Image setter keeps the previous image in _oldImage.
            this.Image = LandeTec.Utilities.ImageTransform.GetImageSource(LandeTec.Droid.Ui.Utilities.ImageEdit.AddSquares(image, rects, VC_FormFactory.DefaultWidth * 2, VC_FormFactory.DefaultWidth * 2));
            this.DisplayImage.Source = Image ;
            DisplayImage.original_height = HW_dict["Height"];
            DisplayImage.original_width = HW_dict["Width"];

        }

        /// <summary>
        /// Assigning RawData here also recomputes CalculatedBy. If "hasDependency" is absent,
        /// DependencyType keeps whatever value it already had.
        /// </summary>
        public void setupDependencyTypeFromRawData( Dictionary<string, string> cRawdata)
        {
            RawData = cRawdata;
            if (RawData.ContainsKey("hasDependency"))
            {
                string depend = RawData["hasDependency"];
                // An empty attribute gives DEPENDENCY_NONE instead of indexing an empty string.
                if (depend == "")
                    this.DependencyType = AssessmentSection.DEPENDENCY_NONE;
                else
                {
                    // Only the first character counts: "12" selects the '1' case and
                    // DEPENDENCY_SINGLE, and any unlisted character falls to DEPENDENCY_NONE.
                    char dependChar = depend[0];

                    switch (dependChar)
                    {

                        case '0':
                            this.DependencyType = AssessmentSection.DEPENDENCY_NONE;
                            break;
                        case '1':
                            this.DependencyType = AssessmentSection.DEPENDENCY_SINGLE;
                            break;
                        // For '2', a "bSingleExpression" value of "false" (lower-cased first)
                        // selects the non-short-circuiting evaluation; any other value, or no key,
                        // selects DEPENDENCY_MULTI.
                        case '2':
                            if (RawData.ContainsKey("bSingleExpression"))
                            {
                                if (GarnelorXamarinApplication.strEq(this.RawData["bSingleExpression"].ToLower(), "false", true))
                                {
                                    this.DependencyType = AssessmentSection.DEPENDENCY_MULTI_COMPLEX;
                                }
                                else
                                {
                                    this.DependencyType = AssessmentSection.DEPENDENCY_MULTI;
                                }
                            }
                            else
                            {
                                this.DependencyType = AssessmentSection.DEPENDENCY_MULTI;
                            }
                            break;
                        default:
                            this.DependencyType = AssessmentSection.DEPENDENCY_NONE;
                            break;
                    }
                }

            }

        }

        public Dictionary<string, string> MyDependentAnswer { get; protected set; }
        /// <summary>
        /// True also when any expressions exist, even if the dictionary has no "vOID".
        /// </summary>
        public bool HasMyDependentAnswer => MyDependentAnswer.Count > 0 || allVCExpressions.Count > 0;
        public Dictionary<string, string> MyDependentQuestion { get; protected set; }
        public bool HasMyDependentQuestion => MyDependentQuestion.Count > 0 || allVCExpressions.Count > 0;

        public List<QuestionNodes> AllAssessmentItemByCode { get; protected set; }
        public bool HasAssessmentItemByCode => AllAssessmentItemByCode.Count > 0;

        public List<QuestionNodes> childQuestionNodes;
        /// <summary>
        /// Must be assigned before ChildQuestionNodes is set, because that setter appends to it;
        /// the Has... properties also read its Count.
        /// </summary>
        public List<VCExpression> allVCExpressions;

        public List<QuestionNodes> ChildQuestionNodes
        {
            get { return childQuestionNodes; }
            // Scans the nodes by name. "myDependentAnswer" supplies MyDependentAnswer and, from
            // its children, AllAssessmentItemByCode; "myDependentQuestion" supplies
            // MyDependentQuestion; "allExpressions" yields one VCExpression per child. Repeated
            // names overwrite earlier matches.
            set
            {
                childQuestionNodes = value;
                foreach (QuestionNodes theNode in childQuestionNodes)
                {
                    if (GarnelorXamarinApplication.strEq("myDependentAnswer", theNode.nodName, true))
                    {
                        MyDependentAnswer = theNode.node;
                        foreach (QuestionNodes theChildNode in theNode.childNode)
                        {
                            if (GarnelorXamarinApplication.strEq("allAssessmentItemByCode", theChildNode.nodName, true))
                            {
                                AllAssessmentItemByCode = theChildNode.childNode;
                            }
                        }
                    }
                    else if (GarnelorXamarinApplication.strEq("myDependentQuestion", theNode.nodName, true))
                    {
                        MyDependentQuestion = theNode.node;
                    }
                    else if (GarnelorXamarinApplication.strEq("allExpressions", theNode.nodName, true))
                    {
                        // Each expression child is scanned until both its "myAnswer" and
                        // "myQuestion" nodes are found; an expression that lacks either one, or
                        // has no "bOperator" attribute, adds nothing.
                        foreach (var express in theNode.childNode) //find all expressions
                        {
                            Dictionary<string, string> myQuestion = null;
                            Dictionary<string, string> myAnswer = null;
                            List<QuestionNodes> myDependentAnswerCode = new List<QuestionNodes>();
                            foreach (QuestionNodes innerNode in express.childNode)
                            {
                                if (GarnelorXamarinApplication.strEq("myAnswer", innerNode.nodName, true))
                                {
                                    myAnswer = innerNode.node;
                                }
                                else if (GarnelorXamarinApplication.strEq("myQuestion", innerNode.nodName, true))
                                {
                                    myQuestion = innerNode.node;
                                }

                                // The check runs after every inner node, so scanning stops as soon
                                // as both are known. The expression gets a new, empty list as its
                                // dependent answer codes.
                                if (myQuestion != null && myAnswer != null)
                                {
                                    if (!express.node.ContainsKey("bOperator")) break;
                                    VCExpression theExpression = new VCExpression(express.node["bOperator"], myQuestion,
                                        myAnswer, myDependentAnswerCode);
                                    this.allVCExpressions.Add(theExpression);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputed on every read.
        /// </summary>
        public int SectionScore => GetSectionScore();

        /// <summary>
        /// Returns whether the section should be shown for the current answers in oForm.
        /// DEPENDENCY_NONE, or any other unhandled type, leaves the default true.
        /// </summary>
        public bool matchAnswerDependency(VC_FormFactory oForm)
        {    
            bool Iseen = true;
            if (DependencyType == AssessmentSection.DEPENDENCY_SINGLE) //There is one tag to be evaluated
            {
                //model.MyDependentAnswer will have a single valued dictionary where the tag name is the Key, and the tag value is the value.
                string answer = "", answerString = "";
                bool hasAnswerString = false;
                if (MyDependentAnswer != null)
                {
                    hasAnswerString = MyDependentAnswer.ContainsKey("vAnswerString");
                    answerString = hasAnswerString ? MyDependentAnswer["vAnswerString"] : "";

                }
                // Without a "vOID" the SINGLE case stays visible. With one, a "vAnswerString" must
                // match the form value exactly under a culture-sensitive, case-sensitive compare:
                // "Yes" matches "Yes" but not "yes".
                if (MyDependentQuestion != null && MyDependentQuestion.ContainsKey("vOID"))
                {
                    answer = oForm.GetValue((MyDependentQuestion["vOID"]));
                    if (hasAnswerString)
                    {
                        Iseen = ((string.Compare(answerString, answer)) == 0);
                    }
                    else
                    {
                        // With no expected answer string, the section shows when the referenced
                        // answer is "false" or empty.
                        Iseen = GarnelorXamarinApplication.strEq("false", answer, true) || answer.Length < 1;
                    }

                }

            }
            else if (DependencyType == AssessmentSection.DEPENDENCY_MULTI)  //There is multiple different tags being passed now_display
            {
                // Expressions are folded left to right; the first 'O' or 'A' expression seeds the
                // result, and expressions with any other operator are skipped. An empty list
                // leaves false.
                bool bOrOperratorResult = false;
                bool firstPass = true;
                foreach (VCExpression express in this.allVCExpressions)
                {
                    if (express.cOperater == 'O')
                    {
                        if (firstPass)
                        {
                            bOrOperratorResult = express.evaluateExpression(oForm);
                            firstPass = false;

                        }
                        else
                        {
                            bOrOperratorResult = express.evaluateExpression(oForm) || bOrOperratorResult;
                        }
                        // Short-circuits: a true OR result or a false AND result ends the loop.
                        // For [O true, A false] this branch returns true after one step, while
                        // DEPENDENCY_MULTI_COMPLEX returns false.
                        if (bOrOperratorResult)
                        {
                            break;
                        }
                    }
                    else if (express.cOperater == 'A')
                    {
                        if (firstPass)
                        {
                            bOrOperratorResult = express.evaluateExpression(oForm);
                            firstPass = false;

                        }
                        else
                        {
                            bOrOperratorResult = express.evaluateExpression(oForm) && bOrOperratorResult;
                        }
                        if (!bOrOperratorResult)
                        {
                            break;
                        }
                    }
                }

                Iseen = bOrOperratorResult;
            }
            else if (DependencyType == AssessmentSection.DEPENDENCY_MULTI_COMPLEX)  //There is multiple different tags being passed now_display
            {
                // Same fold as DEPENDENCY_MULTI but without early exit, so every expression is
                // evaluated strictly left to right: [O false, A true, O true] gives ((false &&
                // true) || true) = true.
                bool results = false;
                bool needFirst = true;
                foreach (VCExpression express in this.allVCExpressions)
                {
                    if (express.cOperater == 'O')
                    {
                        if (needFirst)
                        {
                            results = express.evaluateExpression(oForm);
                            needFirst = false;

                        }
                        else
                        {
                            results = express.evaluateExpression(oForm) || results;
                        }
                    }
                    else if (express.cOperater == 'A')
                    {
                        if (needFirst)
                        {
                            results = express.evaluateExpression(oForm);
                            needFirst = false;

                        }
                        else
                        {
                            results = express.evaluateExpression(oForm) && results;
                        }
                    }
                }

                Iseen = results;
            }


            return Iseen;

        }

        /// <summary>
        /// Sets CalculatedBy from "scoreCalculatedBy" ("Not Set" when absent), then forces Skip
        /// when "hasScore" is missing or "false"; unlike IncludeInScore, a missing "hasScore"
        /// therefore counts as no score here.
        /// </summary>
        private void UpdateValues()
        {
            var scoreCalcBy = RawData.ContainsKey(FormConstants.SCORE_CALCULATED_BY) ? RawData[FormConstants.SCORE_CALCULATED_BY] : "Not Set";

            CalculatedBy = AssessmentQuestionScore.SetCalculatedBy(scoreCalcBy);
            var hasScore = RawData.ContainsKey(FormConstants.HAS_SCORE) ? RawData[FormConstants.HAS_SCORE] : "false";

            if (string.Compare(hasScore, "false", true) == 0)
            {
                CalculatedBy = ScoreCalculatedBy.Skip;
            }

        }

        /// <summary>
        /// Event-handler signature that asks the current page's form to refresh its score label.
        /// </summary>
        public void UpdateScore(object sender, EventArgs e)
        {
            GarnelorXamarinApplication.Instance.getCurrentPage().form.UpdatePageScoreLabel();

        }

        /// <summary>
        /// Reads the mode again from RawData instead of CalculatedBy, so a missing "hasScore" does
        /// not force Skip here; exclusion comes from IncludeInScore instead.
        /// </summary>
        public int GetSectionScore()
        {
            int score = 0;
            var calculatedBy = AssessmentQuestionScore.SetCalculatedBy(RawData.ContainsKey(FormConstants.SCORE_CALCULATED_BY) ? RawData[FormConstants.SCORE_CALCULATED_BY] : "Not Set"); ;

            if (calculatedBy == ScoreCalculatedBy.Skip || !IncludeInScore)
                return score;


            // Only questions with IncludeInScore contribute. Highest keeps the maximum and Sum
            // adds; score starts at 0, so under Highest, negative scores never lower it, and any
            // other mode returns 0.
            foreach (AssessmentQuestion question in AssessmentQuestions.Values)
            {
                if (question.IncludeInScore)
                {
                    var newScore = question.Score.GetScore();

                    switch (calculatedBy)
                    {
                        case ScoreCalculatedBy.Highest:
                            if (score < newScore)
                                score = newScore;
                            break;
                        case ScoreCalculatedBy.Sum:
                            score += newScore;
                            break;
                    }
                }
            }
            // Each hot spot contributes its own score plus all of its sub hot spot scores as one
            // value. For questions 2 and 5 and a hot spot 1 with sub 3 (total 4), Highest gives 5
            // and Sum gives 11.
            foreach (var hotSpot in AssessmentHotStop.Values)
            {
                var newScore = hotSpot.GetScore();
                foreach (var subHotSpot in hotSpot.SubAssessmentHotSpot.Values)
                {
                    newScore += subHotSpot.GetScore();
                }
                switch (calculatedBy)
                {
                    case ScoreCalculatedBy.Highest:
                        if (score < newScore)
                            score = newScore;
                        break;
                    case ScoreCalculatedBy.Sum:
                        score += newScore;
                        break;
                }
            }

            return score;
        }
        public Dictionary<string, int> GetSectionCount()
        {
            var result = new Dictionary<string, int>();

            // Uses the stored CalculatedBy, so a section without "hasScore" returns an empty
            // dictionary here even though GetSectionScore may score it.
            if (CalculatedBy == ScoreCalculatedBy.Skip)
                return result;

            foreach (AssessmentQuestion question in AssessmentQuestions.Values)
            {
                // Per-key counts are added across all questions regardless of their
                // IncludeInScore; hot spots are not counted. {"A":1} and {"A":2,"B":1} merge to
                // {"A":3,"B":1}.
                var object1 = question.Score.GetCount();
                foreach (var key in object1.Keys)
                {
                    if (result.ContainsKey(key))
                        result[key] += object1[key];
                    else result.Add(key, object1[key]);
                }
            }



            return result;
        }


        /// <summary>
        /// Copies click state and answers from another section into this one, matching hot spots by
        /// key; hot spots present only in the other section are ignored.
        /// </summary>
        public void ReturnToAssessmentRepoplate(AssessmentSection assessmentSection)
        {
            foreach (var key in assessmentSection.AssessmentHotStop.Keys)
            {
                if (this.AssessmentHotStop.ContainsKey(key))
                {
                    this.AssessmentHotStop[key].HasBeenClicked = assessmentSection.AssessmentHotStop[key].HasBeenClicked;
                    this.UpdateAwnssers(this.AssessmentHotStop[key].AssessmentQuestions, assessmentSection.AssessmentHotStop[key].AssessmentQuestions);
                    // Sub hot spots are enumerated from this section's own dictionary and then
                    // looked up by the same key in the other section's matching hot spot.
                    foreach (var key2 in this.AssessmentHotStop[key].SubAssessmentHotSpot.Keys)
                    {
                        if (this.AssessmentHotStop[key].SubAssessmentHotSpot.ContainsKey(key2))
                        {
                            this.AssessmentHotStop[key].SubAssessmentHotSpot[key2].HasBeenClicked = assessmentSection.AssessmentHotStop[key].SubAssessmentHotSpot[key2].HasBeenClicked;
                            this.UpdateAwnssers(this.AssessmentHotStop[key].SubAssessmentHotSpot[key2].AssessmentQuestions, assessmentSection.AssessmentHotStop[key].SubAssessmentHotSpot[key2].AssessmentQuestions);

                        }
                    }

                }
            }

            // Section-level questions are restored last.
            this.UpdateAwnssers(this.AssessmentQuestions, assessmentSection.AssessmentQuestions);

        }

        /// <summary>
        /// For each key present in both dictionaries, the other answer's Value has literal
        /// "&lt;value&gt;" and "&lt;/value&gt;" tags removed and is trimmed: "&lt;value&gt; 3
        /// &lt;/value&gt;" becomes "3".
        /// </summary>
        private void UpdateAwnssers(Dictionary<string, AssessmentQuestion> toUpdate, Dictionary<string, AssessmentQuestion> updateWith)
        {

            foreach (string key in toUpdate.Keys)
            {
                if (updateWith.ContainsKey(key))
                {
                    string value = updateWith[key].Value;
                    value = value.Replace("<value>", "");
                    value = value.Replace("</value>", "");
                    // If the setter throws, that key keeps its old value and the loop continues
                    // with the next key.
                    try
                    {
                        toUpdate[key].Value = value.Trim();
                    }
                    catch (Exception ex)
                    {
                        string errorDetails = "value:" + value + ", key:" + key + ", assessmentSection.AssessmentQuestions[key]:" + toUpdate[key].ControlType;

                    }
                }
            }
        }

    }
}
