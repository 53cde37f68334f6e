/*
 * Wraps a Xamarin view with its FormData, reading attribute strings from FormData.FirstLvlNodes to
 * report control type, visibility and scoring. ViewWrapper's Score combines the calculation mode,
 * the include flag and a fixed "score" attribute. When options have been registered through
 * AddOption, Score instead reads each option's score against the current state of the view.
 * AssessmentHotSpot is a tappable rectangle on an image: IsClicked maps a tap into original-image
 * coordinates and marks the spot, RectXY picks its colour from clicked and answered state, and
 * GetScore combines its questions by Sum or Highest. AssessmentItem derives name, code and score
 * from one option's raw attribute strings.
 */
using System;
using System.Collections.Generic;
using LandeTec.Ui.Controls;
using Xamarin.Forms;

namespace LandeTec.Application.FormFactory
{
    /// <summary>
    /// This is a class whose intent is to provide properties beyond the current views ability to provide. 
    /// An example of this is the adding score to a view after creation. In our current implementation a Text 
    /// view can be supplied an score however the score has to be immediately parsed and assigned an int value. 
    /// Leaving holes in the implementation whereby if an eso is attached to our xml we will not have access 
    /// to the score tag as no one was aware there was such a tag in the first place and a configuration level 
    /// parser is not given major focus.
    /// 
    /// As this is problematic this class was developing with the foresight to have individual settings for 
    /// views as they are developed so that views aren't constrained to the awarness of outside tags.
    /// </summary>
    public class ViewWrapper
    {
        /// <summary>
        /// This is the view in which we are wrapping
        /// </summary>
        public View View;
        /// <summary>
        /// Most getters return a default when FormData is null. ControlType and IncludeInScore
        /// instead rely on their catch blocks to absorb that case.
        /// </summary>
        public FormData FormData;

        public string ControlType
        {
            get
            {
                string controlType = "";
                // Any exception, such as a null FormData, leaves the result as "". When both keys
                // are present, "controlType" wins over "control".
                try
                {
                    if (FormData.FirstLvlNodes.ContainsKey("controlType") ||
                        FormData.FirstLvlNodes.ContainsKey("control")) {
                        controlType = (FormData.FirstLvlNodes.ContainsKey("controlType")) ?
                            FormData.FirstLvlNodes["controlType"] : FormData.FirstLvlNodes["control"];
                    }
                }
                catch
                {
                }

                return controlType;
            }
        }

        public bool IsVisible {
            get {
                if (View == null) return false; //not ment to happen but just in case
                return View.IsVisible;
            }
            // The label stack is hidden or shown together with the view so that a label does not
            // stay visible beside a hidden control. The getter reads only View.
            set {
                if(View != null)
                    View.IsVisible = value;
                if(LabelStack != null)
                    LabelStack.IsVisible = value;
            }
        }

        public string DefinitionOID
        {
            get {
                if (FormData == null)
                    return "";
                return FormData.DefinitionOID;
            }
        }

        public string SectionOID
        {
            get {
                if (FormData == null)
                    return "";
                return FormData.SectionOID;
            }
        }

        public string ViewCode
        {
            get {
                if (FormData == null)
                    return "";
                return FormData.Code;
            }
        }

        /// <summary>
        /// This starts as true. Either the legacy "hasScore" or the "includeInScore" attribute
        /// equal to "false", compared case-insensitively, turns it off, so "False" also excludes
        /// the control. An exception while reading yields false.
        /// </summary>
        public bool IncludeInScore {
            get {
                bool IncludeInScore = true;
                try {
                    if (FormData.FirstLvlNodes.ContainsKey("hasScore") && //legacy
                        string.Compare(FormData.FirstLvlNodes["hasScore"], "false", true) == 0)
                        IncludeInScore = false;

                    if (FormData.FirstLvlNodes.ContainsKey("includeInScore") &&
                        string.Compare(FormData.FirstLvlNodes["includeInScore"], "false", true) == 0)
                        IncludeInScore = false;
                }catch {
                    return false;
                }

                return IncludeInScore;
            }
        }

        /// <summary>
        /// These are public fields used as keys into FirstLvlNodes. Changing them changes which
        /// attributes Score and CalculatedBy read.
        /// </summary>
        public string ScoreNode = "score";
        public string ScoreCalculatedByNode = "scoreCalculatedBy";
        public Dictionary<string, int> ScoreItems = new Dictionary<string, int>();
        public Dictionary<string, AssessmentItem> OptionsList = new Dictionary<string, AssessmentItem>();

        /// <summary>
        /// Options are keyed by Code, falling back to Name (vOID). A later option with the same key
        /// replaces the earlier one, and options that have neither value all share the key "".
        /// </summary>
        public void AddOption(AssessmentItem Option) {
            string KeyValue = !string.IsNullOrEmpty(Option.Code) ? Option.Code : Option.Name;

            if (!OptionsList.ContainsKey(KeyValue))
                OptionsList.Add(KeyValue, Option);
            else
            {
                OptionsList[KeyValue] = Option;
            }
        }

        /// <summary>
        /// This returns Skip when FormData is null or the attribute is missing. Otherwise it leaves
        /// the parsing of the text to AssessmentQuestionScore.SetCalculatedBy.
        /// </summary>
        public ScoreCalculatedBy CalculatedBy {
            get {
                if (FormData == null)
                    return ScoreCalculatedBy.Skip;

                ScoreCalculatedBy howto = ScoreCalculatedBy.Skip;

                if (FormData.FirstLvlNodes.ContainsKey(ScoreCalculatedByNode))
                    howto = AssessmentQuestionScore.SetCalculatedBy(FormData.FirstLvlNodes[ScoreCalculatedByNode]);

                return howto;
            }
        }

        /// <summary>
        /// This is 0 when the mode is Skip or the control is excluded. A failed TryParse also
        /// leaves 0. When any option exists, GetScore replaces the attribute value entirely: with
        /// score="5" and two options, the result comes only from the options.
        /// </summary>
        public int Score
        {
            get {
                int score = 0;

                if (FormData == null || CalculatedBy == ScoreCalculatedBy.Skip)
                    return score;

                if (!IncludeInScore) 
                    return score;
                
                if (FormData.FirstLvlNodes.ContainsKey(ScoreNode))
                    int.TryParse(FormData.FirstLvlNodes[ScoreNode], out score);

                if(OptionsList.Count > 0) {
                    score = GetScore();                    
                }
                        
                return score; 
            }
        }

        /// <summary>
        /// The branch is chosen by exact runtime type, so a subclass of VC_CheckBox or VC_Picker
        /// matches neither. A checkbox scores only when it is checked and exactly one option
        /// exists. A picker takes the last option whose "description" matches its key value,
        /// ignoring case. A CTable walks checked option checkboxes: with scores 2 and 3 checked,
        /// Sum gives 5 and Highest gives 3. Other modes add nothing, and Highest never drops below
        /// the starting 0.
        /// </summary>
        private int GetScore() {
            int score = 0;

            if( View.GetType() == typeof(VC_CheckBox) ) {
                if((View as VC_CheckBox).Checked == true && OptionsList.Count == 1) {
                    foreach (AssessmentItem item in OptionsList.Values) {
                        score = item.Score;
                    }
                }
            } else if( View.GetType() == typeof(VC_Picker)) {        
                string GetKeyValue = (View as VC_Picker).GetKeyValue;

                foreach (AssessmentItem item in OptionsList.Values) {
                    if(item.data.ContainsKey("description") && string.Compare(item.data["description"], GetKeyValue, true) == 0) {
                        score = item.Score;
                    }
                }


            } else if(string.Compare(ControlType, "CTable", true) == 0 ) {
                foreach(AssessmentItem item in OptionsList.Values) {
                    if((item.view as VC_CheckBox).Checked == true) {
                        switch (CalculatedBy) {
                            case ScoreCalculatedBy.Sum: {                                    
                                    score += item.Score;
                                    break;
                                }
                            case ScoreCalculatedBy.Highest: {
                                    if (score < item.Score)
                                        score = item.Score;
                                    break;
                                }
                        }                            
                    }
                }
            }

            return score;
        }

        /// <summary>
        /// This sums every option's score whether or not it is selected, so it tells whether the
        /// control can score, not whether it has scored. Options worth +2 and -2 total 0 and report
        /// false. Without options it falls back to Score.
        /// </summary>
        public bool HasScore
        {
            get{
                int score = 0;
                if(CalculatedBy != ScoreCalculatedBy.Skip) {
                    if(OptionsList.Count > 0) {
                        foreach (string item in OptionsList.Keys) {
                            score += OptionsList[item].Score;
                        }
                    }else {
                        score = Score;
                    }
                }
                return score != 0;
            }
        }

        /// <summary>
        /// This is the lable Stack that the view created resides in
        /// </summary>
        public View LabelStack { get; internal set; }
    }


    public class AssessmentHotSpot
    {
        public string Tag;
        public Dictionary<string, string> RawData;
        public StackLayout Todisplay;
        /// <summary>
        /// The IsSelected setter also toggles Todisplay, so Todisplay must be assigned before
        /// IsSelected is set.
        /// </summary>
        bool _isSelected = false;
        public string Code;
        public string PictureSectionCode;

        /// <summary>
        /// Despite the field's name, this holds the combining mode that GetScore uses, not a score
        /// value.
        /// </summary>
        public ScoreCalculatedBy Score;

        public int Bottom {
            get;
            private set;
        }

        public int Right {
            get;
            private set;
        }

        public int Top {
            get;
            private set;
        }

        public int Left {
            get;
            private set;
        }

        /// <summary>
        /// IsClicked compares taps against this box in original-image coordinates.
        /// </summary>
        public Rectangle ClickBox {
            get;
            private set;
        }

        public Dictionary<string, AssessmentQuestion> AssessmentQuestions {
            get;
            set;
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                Todisplay.IsVisible = _isSelected;
            }
        }

        /// <summary>
        /// This single object is shared with RectXY; every read of RectXY rewrites its DisplayColor
        /// in place.
        /// </summary>
        public GarneLorMods.RectXY _rectXY
        {
            get; protected set;
        }

        public GarneLorMods.RectXY RectXY
        {
            get
            {
                return GetRectXY();
            }
        }

        public VC_Image image;
        public ImageSource ProccessedImage;
        public ImageSource ProccessedSubImage;

        public string _type = "";

        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public string AssessmentPicZoomCode = ""; // This is the vOID of the assessment we point back too.
        /// <summary>
        /// The comparison ignores case. When true, answer testing looks at sub hot spots and
        /// colouring uses the zoom colours.
        /// </summary>
        public bool IsAssessmentPicZoom
        {
            get
            {
                return String.Compare(Type, "AssessmentPicZoom", true) == 0;
            }
        }

        public string RawSubImage {
            get;internal set;
        }

        public Dictionary<string, AssessmentHotSpot> SubAssessmentHotSpot
        {
            get;
            internal set;
        }

        public StackLayout SubTodisplay;
        
        public bool HasAnswer
        {
            get {
                return TestForAnswer();
            }
        }

        public bool HasBeenClicked { get;set; }

        /// <summary>
        /// Question scores are combined by Highest or Sum; any other mode contributes nothing. With
        /// questions scoring 4 and 7, Highest gives 7 and Sum gives 11.
        /// </summary>
        public int GetScore()
        {
            int score = 0;

            foreach (AssessmentQuestion item in AssessmentQuestions.Values)
            {
                int CurrentScore = item.Score.GetScore();
                switch (Score)
                {
                    case ScoreCalculatedBy.Highest:
                        {
                            if (score < CurrentScore)
                            {
                                score = CurrentScore;
                            }
                            break;
                        }
                    case ScoreCalculatedBy.Sum:
                        {
                            score += CurrentScore;
                            break;
                        }
                }
            }

            return score;
        }

        /// <summary>
        /// A zoom spot counts as answered when any sub hot spot was clicked. Any other spot counts
        /// as answered when a question's Value is non-blank after trimming. A positive result also
        /// sets HasBeenClicked, and this method never clears it, so merely reading HasAnswer can
        /// mark the spot as clicked.
        /// </summary>
        private bool TestForAnswer()
        {

            if (IsAssessmentPicZoom)
            {
                foreach (var item in SubAssessmentHotSpot.Values)
                {
                    if (item.HasBeenClicked)
                    {
                        HasBeenClicked = true;
                        return HasBeenClicked;
                    }
                }
            }else {

                foreach (AssessmentQuestion item in AssessmentQuestions.Values)
                {
                    if (!String.IsNullOrEmpty(item.Value.Trim()))
                    {
                        HasBeenClicked = true;
                        return HasBeenClicked;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This is true unless RawData has includeInScore equal to "false", compared
        /// case-insensitively.
        /// </summary>
        public bool IncludeInScore {
            get {
                bool IncludeInScore = true;

                if (RawData.ContainsKey("includeInScore") &&
                    string.Compare(RawData["includeInScore"], "false", true) == 0)
                    IncludeInScore = false;

                return IncludeInScore;
            }
        }

        /// <summary>
        /// The colour is decided in order: zoom spots use the answered or plain zoom colour. Other
        /// spots use the default colours, and a checked spot then overrides them with the clicked
        /// colours. Because &amp;&amp; short-circuits, HasAnswer is not evaluated while
        /// HasBeenClicked is false, so in that case its side effect does not run.
        /// </summary>
        private GarneLorMods.RectXY GetRectXY()
        {

            if (IsAssessmentPicZoom) {
                _rectXY.DisplayColor = HasAnswer ? GarneLorMods.RectXY.ZoomImageColorWithAnswers : GarneLorMods.RectXY.ZoomImageColor;
            }
            else {
                _rectXY.DisplayColor = (HasBeenClicked && HasAnswer) ? GarneLorMods.RectXY.DefaultColorWithAnswers : GarneLorMods.RectXY.DefaultColor;
            }

            if (_rectXY.IsChecked && !IsAssessmentPicZoom)
                _rectXY.DisplayColor = (HasBeenClicked && HasAnswer) ? GarneLorMods.RectXY.ClickedColorWithAnswers : GarneLorMods.RectXY.ClickedColor;

            return _rectXY;
        }

        /// <summary>
        /// The tap is rescaled from displayed size to original size. For example, an image shown
        /// 200 wide with an original width of 800 maps x=50 to 200. Edges fail the strict
        /// comparisons. Every call overwrites IsChecked, so a tap elsewhere unchecks the spot,
        /// while HasBeenClicked is only ever set.
        /// </summary>
        public bool IsClicked(int clickX, int clickY) {
            //We want to compare them against out block not our actual x,y
            double displayX = clickX, displayY = clickY;

            if(image != null) {
                displayX = clickX / this.image.Width * this.image.original_width;
                displayY = clickY / this.image.Height * this.image.original_height;
            }
            
            _rectXY.IsChecked =
                (ClickBox.X < displayX && displayX < ClickBox.X + ClickBox.Width) &&
                (ClickBox.Y < displayY && displayY < ClickBox.Y + ClickBox.Height);

            if (_rectXY.IsChecked) {
                HasBeenClicked = true;
            }
            
                
            return _rectXY.IsChecked;
        }

        /// <summary>
        /// Sub hot spots whose Tag appears in the list are marked clicked. The match is exact and
        /// case-sensitive, and spots not in the list keep their current state.
        /// </summary>
        internal void UpdateSubHotStopsState(List<string> sectionsWithAwnssers)
        {
            foreach (string item in SubAssessmentHotSpot.Keys) {
                if(sectionsWithAwnssers.Contains(SubAssessmentHotSpot[item].Tag)) {
                    SubAssessmentHotSpot[item].HasBeenClicked = true;
                }
            }
        }
    }

    public class AssessmentItem
    {
        public Dictionary<string, string> data = new Dictionary<string, string>();
        public View view;

        /// <summary>
        /// This reads the "vOID" entry, or "" when it is missing. Name and Code serve as
        /// AddOption's fallback keys.
        /// </summary>
        public string Name {            
            get{
                if (!data.ContainsKey("vOID"))
                    return "";
                return data["vOID"];
            }
        }

        public string Code
        {
            get
            {
                if (!data.ContainsKey("code"))
                    return "";
                return data["code"];
            }
        }

        /// <summary>
        /// An option counts only if it has a "score" entry and is not marked
        /// includeInScore="false".
        /// </summary>
        public bool IncludeInScore {
            get {
                bool IncludeInScore = false;

                IncludeInScore = data.ContainsKey("score");

                if (data.ContainsKey("includeInScore") &&
                    string.Compare(data["includeInScore"], "false", true) == 0)
                    IncludeInScore = false;

                return IncludeInScore;
            }
        }

        /// <summary>
        /// This is 0 when the option is excluded or the text does not parse: "3" gives 3, and "abc"
        /// gives 0.
        /// </summary>
        public int Score {
            get {
                int score = 0;

                if (IncludeInScore)
                    int.TryParse(data["score"], out score);

                return score;
            }
        }
    }
}
